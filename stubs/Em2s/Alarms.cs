// Stand-in for the platform (FendaVia.Em2s.Alarms): alarms and an in-memory alarm manager that
// keeps each alarm's current sample and tells every registered IAlarmListener of each change.
namespace FendaVia.Em2s.Alarms;

public interface IAlarm
{
  string Mnemonic { get; }
  string Name { get; }
}

/// <summary>
/// An alarm defined on an entity (its Parent).
/// </summary>
public class AlarmDefinition : EntityBase, IAlarm
{
  public string Mnemonic { get; set; }
}

public interface IAlarmListener
{
  void Raise(IAlarm alarm);
  void End(IAlarm alarm);
  void Acknowledge(AlarmSample sample, string userName);
}

public class AlarmSample
{
  public IAlarm Alarm { get; init; }
  public EntityBase Entity { get; init; }
  public DateTime StartTime { get; set; }
  public DateTime? EndTime { get; set; }
  public DateTime? AcknowledgeTime { get; set; }
  public string AcknowledgeUserName { get; set; }
}

public class AlarmSampleQuery
{
  public IList<IAlarm> Alarms { get; } = new List<IAlarm>();
}

public interface IAlarmManager
{
  IEnumerable<AlarmSample> Get(AlarmSampleQuery query);
}

public class AlarmManager : IAlarmManager
{
  private readonly Dictionary<IAlarm, AlarmSample> samples = [];
  private readonly Func<IEnumerable<IAlarmListener>> listeners;

  public AlarmManager(Func<IEnumerable<IAlarmListener>> listeners) => this.listeners = listeners;

  /// <summary>
  /// The current sample of each alarm asked for that has one.
  /// </summary>
  public IEnumerable<AlarmSample> Get(AlarmSampleQuery query)
  {
    lock (samples)
      return query.Alarms.Where(samples.ContainsKey).Select(a => samples[a]).ToList();
  }

  public void Raise(AlarmDefinition alarm, DateTime time)
  {
    lock (samples)
      samples[alarm] = new AlarmSample { Alarm = alarm, Entity = alarm.Parent, StartTime = time };
    foreach (var listener in listeners())
      listener.Raise(alarm);
  }

  public void Acknowledge(AlarmDefinition alarm, string userName, DateTime time)
  {
    AlarmSample sample;
    lock (samples)
    {
      sample = samples[alarm];
      (sample.AcknowledgeTime, sample.AcknowledgeUserName) = (time, userName);
    }
    foreach (var listener in listeners())
      listener.Acknowledge(sample, userName);
  }

  public void End(AlarmDefinition alarm, DateTime time)
  {
    lock (samples)
      samples[alarm].EndTime = time;
    foreach (var listener in listeners())
      listener.End(alarm);
  }
}
