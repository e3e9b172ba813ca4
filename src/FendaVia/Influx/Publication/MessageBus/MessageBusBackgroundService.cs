/*
 * Runs every message bus publication on a background loop. Start builds one
 * MessageBusPublicationTask per MessageBusPublication entity, each with its own WorkerContext but
 * the same shared service instances, and initializes them all. It then starts a loop that
 * processes every task about once per second. Stop cancels the loop, waits for it to end, and only
 * then uninitializes the tasks.
 */
using System.Diagnostics;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Events;
using FendaVia.Influx.Execution;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Publication.MessageBus;

public class MessageBusBackgroundService: IMessageBusBackgroundService, IService
{
  private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
  private readonly IEntityStore entityStore;
  private readonly ITimeSeriesTrackerManager timeSeriesTracker;
  private readonly IEventManager eventManager;
  private readonly IRainEventChangeListenerService rainEventChangeListenerService;
  private readonly IAlarmCacheService alarmCacheService;
  private readonly IHierarchyServiceLookup hierarchyServiceLookup;
  private readonly IEventChangeListenerService eventChangeListenerService;
  private Task backgroundTask;
  /// <summary>
  /// Starts empty so the list exists before Start runs; Start replaces it with one task per
  /// publication.
  /// </summary>
  private List<MessageBusPublicationTask> tasks = [];
  private CancellationTokenSource cancellationTokenSource;
  /// <summary>
  /// Milliseconds between processing passes, so about one pass per second; WaitOne returns as soon
  /// as cancellation is signalled, so this value does not delay Stop.
  /// </summary>
  private readonly int taskLoopDelay = 1000;

  public MessageBusBackgroundService(IEntityStore entityStore, ITimeSeriesTrackerManager timeSeriesTracker,
    IEventManager eventManager, IRainEventChangeListenerService rainEventChangeListenerService,
    IAlarmCacheService alarmCacheService, IHierarchyServiceLookup hierarchyServiceLookup,
    IEventChangeListenerService eventChangeListenerService)
  {
    ValidationHelper.IsNotNull(entityStore);
    ValidationHelper.IsNotNull(timeSeriesTracker);
    ValidationHelper.IsNotNull(eventManager);
    ValidationHelper.IsNotNull(rainEventChangeListenerService);
    ValidationHelper.IsNotNull(alarmCacheService);
    ValidationHelper.IsNotNull(hierarchyServiceLookup);
    ValidationHelper.IsNotNull(eventChangeListenerService);

    this.entityStore = entityStore;
    this.timeSeriesTracker = timeSeriesTracker;
    this.eventManager = eventManager;
    this.rainEventChangeListenerService = rainEventChangeListenerService;
    this.alarmCacheService = alarmCacheService;
    this.hierarchyServiceLookup = hierarchyServiceLookup;
    this.eventChangeListenerService = eventChangeListenerService;
  }

  public void Start()
  {
    cancellationTokenSource = new();
    // Publications are read from the entity store only here; entities added later get no task
    // until Start runs again.
    tasks = entityStore.Entities.OfType<MessageBusPublication>().Select(publication=>
      new MessageBusPublicationTask(new WorkerContext(publication, entityStore, timeSeriesTracker, eventManager,
        rainEventChangeListenerService, entityStore.GetService<Em2s.Alarms.IAlarmManager>(), alarmCacheService, 
        hierarchyServiceLookup, eventChangeListenerService))).ToList();
    
    // Each task loads its provider and subscribes its workers before the loop starts, so no pass
    // processes a task that is not loaded.
    foreach(var task in tasks)
      task.Initialize();
    
    backgroundTask=Task.Factory.StartNew(() =>
    {
      // WaitOne returns true once cancellation is signalled, which ends the loop; otherwise it
      // times out after taskLoopDelay and a pass runs.
      while (!cancellationTokenSource.Token.WaitHandle.WaitOne(taskLoopDelay))
      {
        try
        {
          // One try covers all tasks, so an exception from one task skips the remaining tasks for
          // that pass; it is traced and the loop tries again on the next pass.
          foreach (var task in tasks)
            task.Process();
        }
        catch (Exception ex)
        {
          TraceSource.TraceException(ex);
        }
      }
    });
  }

  public void Stop()
  {
    // Cancelling and then waiting lets the current pass finish before workers and providers are
    // unloaded; Start must have run first, since it creates the token source and the task used
    // here.
    cancellationTokenSource.Cancel();
    backgroundTask.Wait();
    
    foreach (var task in tasks) 
      task.Uninitialize();
  }
}
