// Stand-in for the platform (FendaVia.Influx.Events and FendaVia.Influx.SpecializedRepositories):
// events, rain events and in-memory services that store them and raise a change for each.
using FendaVia.Em2s;

namespace FendaVia.Influx.Events
{
  public enum StandardEventType
  {
    Overflow,
    Flooding,
    Blockage
  }

  public enum EventCategory
  {
    Hydraulic,
    Process,
    Maintenance
  }

  public enum EventSeverity
  {
    Low,
    Medium,
    High
  }

  public class EventStatus
  {
    public static readonly EventStatus New = new("New");
    public static readonly EventStatus Confirmed = new("Confirmed");
    public static readonly EventStatus Rejected = new("Rejected");
    public static readonly EventStatus Closed = new("Closed");
    public static readonly EventStatus Over = new("Over");

    public EventStatus(string name) => Name = name;

    public string Name { get; }
  }

  public class EventDefinition
  {
    public StandardEventType? StandardEventType { get; init; }
    public EventType EventType { get; init; }
    public EventCategory Category { get; init; }
    public string Name { get; init; }
    public string QuantificationUnit { get; init; }
  }

  public interface IEventPersistenceInfo
  {
    long Id { get; }
  }

  public class Event : IEventPersistenceInfo
  {
    public long Id { get; init; }
    public EventDefinition Definition { get; init; }
    public EntityBase Entity { get; init; }
    public EventSeverity Severity { get; init; }
    public EventStatus Status { get; init; }
    public DateTime DetectedTime { get; init; }
    public DateTime StartTime { get; init; }
    public DateTime EndTime { get; init; }
    public double Quantification { get; init; }
  }

  public class EventQuery
  {
    public long Id { get; init; }
  }

  public class EventChangeArg : EventArgs
  {
    public IEventPersistenceInfo Event { get; init; }
  }

  public interface IEventManager
  {
    IEnumerable<Event> Get(EventQuery query);
  }

  public interface IEventChangeListenerService
  {
    event EventHandler<EventChangeArg> EventChanged;
  }

  public class EventManager : IEventManager, IEventChangeListenerService
  {
    private readonly Dictionary<long, Event> events = [];

    public event EventHandler<EventChangeArg> EventChanged;

    public IEnumerable<Event> Get(EventQuery query)
    {
      lock (events)
        return events.TryGetValue(query.Id, out var evt) ? [evt] : [];
    }

    /// <summary>
    /// Stores the event, or replaces the one of the same Id, then raises EventChanged.
    /// </summary>
    public void Store(Event evt)
    {
      lock (events)
        events[evt.Id] = evt;
      EventChanged?.Invoke(this, new EventChangeArg { Event = evt });
    }

    public void Remove(long id)
    {
      lock (events)
        events.Remove(id);
    }
  }
}

namespace FendaVia.Influx.SpecializedRepositories
{
  public class ReturnPeriod
  {
    public string Label { get; init; }
  }

  public class RainEvent
  {
    public Guid EntityId { get; init; }
    public DateTime StartTime { get; init; }
    public DateTime? EndTime { get; init; }
    public ReturnPeriod ReturnPeriod { get; init; }
    public double? Accumulation { get; init; }
    public TimeSpan? DryPeriod { get; init; }
    public double? Intensity { get; init; }
  }

  public class RainEventChangeArg : EventArgs
  {
    public RainEvent Event { get; init; }
  }

  public interface IRainEventChangeListenerService
  {
    event EventHandler<RainEventChangeArg> RainEventChanged;
  }

  public class RainEventChangeListenerService : IRainEventChangeListenerService
  {
    public event EventHandler<RainEventChangeArg> RainEventChanged;

    public void Store(RainEvent rainEvent) => RainEventChanged?.Invoke(this, new RainEventChangeArg { Event = rainEvent });
  }
}
