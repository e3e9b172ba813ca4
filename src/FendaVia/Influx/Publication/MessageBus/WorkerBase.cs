/*
 * Base for publication workers: each gets a non-null context, subscribes on Load, unsubscribes on
 * Unload, and returns pending bus events from Process.
 */
using Fendarex.Public.Bus.Events;
using FendaVia.Em2s;

namespace FendaVia.Influx.Publication.MessageBus;

public abstract class WorkerBase
{
  protected WorkerContext Context { get; }
  protected MessageBusPublication Publication => Context.Publication;
  
  public WorkerBase(WorkerContext context)
  {
    ValidationHelper.IsNotNull(context);
    Context = context;
  }

  public abstract void Load();
  public abstract void Unload();
  public abstract IEnumerable<BusEventBase> Process();
}
