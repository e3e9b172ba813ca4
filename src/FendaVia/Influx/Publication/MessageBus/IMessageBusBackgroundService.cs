namespace FendaVia.Influx.Publication.MessageBus;

/// <summary>
/// The publication background service as registered in the entity store.
/// </summary>
public interface IMessageBusBackgroundService
{
}
