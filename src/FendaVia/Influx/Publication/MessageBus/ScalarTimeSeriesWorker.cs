/*
 * Buffers the scalar time series changes that the tracker raises while the worker is loaded,
 * keeping only those the publication selects, and turns them into DataSampleValue bus events each
 * time Process is enumerated.
 */
using System.Collections.Concurrent;
using Fendarex.Public.Bus.Events;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Publication.MessageBus;

/// <summary>
/// Buffers the changes of the published scalar time series and turns them into bus DataSampleValue
/// messages on each pass.
/// </summary>
public class ScalarTimeSeriesWorker : WorkerBase
{
  /// <summary>
  /// The event handler fills this queue and Process drains it. The concurrent queue lets both do so
  /// at the same time.
  /// </summary>
  private readonly ConcurrentQueue<TimeSeriesChangeArg> queue = new();

  public ScalarTimeSeriesWorker(WorkerContext context)
    : base(context)
  {
  }

  public override void Load()
  {
    Context.TimeSeriesTracker.TimeSeriesChanged += TimeSeriesTracker_TimeSeriesChanged;
  }

  public override void Unload()
  {
    Context.TimeSeriesTracker.TimeSeriesChanged -= TimeSeriesTracker_TimeSeriesChanged;
  }

  public override IEnumerable<BusEventBase> Process()
  {
    // Nothing is dequeued until the caller enumerates the result. A change that arrives after the
    // queue is found empty waits for the next pass.
    while (queue.TryDequeue(out var change))
    {
      yield return new Fendarex.Public.Bus.Events.v1.DataSampleValue()
      {
        HierarchyId = Context.HierarchyServiceLookup.GetAttachedNode(change.TimeSeries)?.Id,
        MeasureTag = change.TimeSeries.Mnemonic,
        MeasureName = change.TimeSeries.Name,
        Time = change.Time,
        Value = change.Value,
        IsValid = change.IsValid
      };
    }
  }

  private void TimeSeriesTracker_TimeSeriesChanged(object sender, TimeSeriesChangeArg e)
  {
    if (Publication.PublishAllScalarTimeSeries || Publication.ScalarTimeSeries.Contains(e.TimeSeries))
      queue.Enqueue(e);
  }
}
