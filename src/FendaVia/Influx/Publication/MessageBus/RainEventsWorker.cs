/*
 * Buffers rain events raised by the rain event listener between Load and Unload. On each Process
 * it turns every queued event into a version 1 bus rain event tagged with the hierarchy node of
 * its entity.
 */
using System.Collections.Concurrent;
using Fendarex.Public.Bus.Events;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Publication.MessageBus;

public class RainEventsWorker : WorkerBase
{
  /// <summary>
  /// A concurrent queue, so the change handler can enqueue while the background loop dequeues.
  /// </summary>
  private readonly ConcurrentQueue<RainEvent> queue=new ();

  public RainEventsWorker(WorkerContext context)
    : base(context)
  {
  }

  public override void Load()
  {
    Context.RainEventChangeListenerService.RainEventChanged += RainEventChangeListenerService_RainEventChanged;
  }

  public override void Unload()
  {
     Context.RainEventChangeListenerService.RainEventChanged -= RainEventChangeListenerService_RainEventChanged;
  }

  public override IEnumerable<BusEventBase> Process()
  {
    // The queue drains only while the caller enumerates. An event whose entity is not in the
    // store, or whose entity has no attached node, is still sent with a null HierarchyId.
    while (queue.TryDequeue(out var rainEvt))
    {
      var entity = Context.EntityStore.Entities.FirstOrDefault(e => e.Id == rainEvt.EntityId);
      var hierarchyNodeId = entity is null ? null : Context.HierarchyServiceLookup.GetAttachedNode(entity)?.Id;
      
      yield return new Fendarex.Public.Bus.Events.v1.RainEvent()
      {
        HierarchyId = hierarchyNodeId,
        StartTime = rainEvt.StartTime,
        EndTime = rainEvt.EndTime,
        ReturnPeriod = rainEvt.ReturnPeriod?.Label,
        Accumulation = rainEvt.Accumulation,
        DryPeriodBeforeRainEvent = rainEvt.DryPeriod,
        Intensity = rainEvt.Intensity
      };
    }
  }

  private void RainEventChangeListenerService_RainEventChanged(object sender, RainEventChangeArg e)
  {
    queue.Enqueue(e.Event);
  }
}
