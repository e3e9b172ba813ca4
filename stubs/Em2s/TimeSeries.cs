// Stand-in for the platform (FendaVia.Em2s.TimeSeries and FendaVia.Influx.Execution): scalar time
// series and the tracker that raises a change for each stored sample.
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.TimeSeries
{
  public class ScalarTimeSeries : EntityBase
  {
    public string Mnemonic { get; set; }
  }
}

namespace FendaVia.Influx.Execution
{
  public class TimeSeriesChangeArg : EventArgs
  {
    public ScalarTimeSeries TimeSeries { get; init; }
    public DateTime Time { get; init; }
    public double Value { get; init; }
    public bool IsValid { get; init; }
  }

  public interface ITimeSeriesTrackerManager
  {
    event EventHandler<TimeSeriesChangeArg> TimeSeriesChanged;
  }

  public class TimeSeriesTrackerManager : ITimeSeriesTrackerManager
  {
    public event EventHandler<TimeSeriesChangeArg> TimeSeriesChanged;

    public void Store(TimeSeriesChangeArg sample) => TimeSeriesChanged?.Invoke(this, sample);
  }
}
