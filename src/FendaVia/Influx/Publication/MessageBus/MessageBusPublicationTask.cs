/*
 * Drives one publication. The constructor picks workers from the publication's settings.
 * Initialize loads the provider and then the workers. Each Process call gathers every worker's
 * events into one batch, and Uninitialize unloads in the reverse order.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Publication.MessageBus;

public class MessageBusPublicationTask
{
  private readonly WorkerContext context;
  private readonly MessageBusProvider messageBusProvider;
  private readonly List<WorkerBase> workers = [];

  public MessageBusPublicationTask(WorkerContext context)
  {
    ValidationHelper.IsNotNull(context);
    this.context = context;
    
    var publication = this.context.Publication;
    messageBusProvider = publication.Provider.CreateProvider();

    // A worker is added only for content that is enabled; a publication with nothing enabled has
    // no workers, and its Process never sends.
    if (publication.PublishAllScalarTimeSeries || publication.ScalarTimeSeries.Count > 0)
      workers.Add(new ScalarTimeSeriesWorker(this.context));
    
    if ( publication.EventTypes.Count > 0)
      workers.Add(new EventsWorker(this.context));
    
    if (publication.PublishAlarms)
      workers.Add(new AlarmsWorker(this.context));
    
    if(publication.PublishRainEvents)
      workers.Add(new RainEventsWorker(this.context));
  }
  
  public void Initialize()
  {
    messageBusProvider.Load();
    
    foreach(var worker in workers)
      worker.Load();
  }
  
  public void Uninitialize()
  {
    foreach(var worker in workers)
      worker.Unload();
    
    messageBusProvider.Unload();
  }
  
  public void Process()
  {
    var events = new List<Fendarex.Public.Bus.Events.BusEventBase>();
    // AddRange enumerates each worker's sequence fully, and that is what drains lazily yielding
    // workers such as RainEventsWorker.
    foreach (var worker in workers)
      events.AddRange(worker.Process());

    if(events.Count>0)
      messageBusProvider.SendEvents(events);
  }
}
