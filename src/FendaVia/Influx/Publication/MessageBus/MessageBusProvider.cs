/*
 * Abstract transport that a publication task loads once, sends event batches through, and then
 * unloads.
 */
using Fendarex.Public.Bus.Events;

namespace FendaVia.Influx.Publication.MessageBus;

public abstract class MessageBusProvider
{
  public abstract void Load();
  public abstract void Unload();
  public abstract void SendEvents(IReadOnlyList<BusEventBase> events);
}
