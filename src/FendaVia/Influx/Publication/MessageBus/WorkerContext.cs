/*
 * Bundles the publication and the services a worker needs into one object, so each worker takes a
 * single constructor argument. MessageBusBackgroundService builds one context per publication, and
 * all workers of that publication's task share it. The service instances inside are the same
 * across contexts, except the alarm manager, which is fetched from the entity store for each
 * context.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Events;
using FendaVia.Influx.Execution;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Publication.MessageBus;

public class WorkerContext
{
  public MessageBusPublication Publication { get; }
  public IEntityStore EntityStore { get; }
  public ITimeSeriesTrackerManager TimeSeriesTracker { get; }
  public IEventManager EventManager { get; }
  public IAlarmManager AlarmManager { get; }
  public IRainEventChangeListenerService RainEventChangeListenerService { get; }
  public IAlarmCacheService AlarmCacheService { get; }
  public IHierarchyServiceLookup HierarchyServiceLookup { get; }
  public IEventChangeListenerService EventChangeListenerService { get; }

  /// <summary>
  /// The parameter order differs from the property order: alarmManager comes after the rain event
  /// listener, and positional callers must match it. Each argument is checked with
  /// ValidationHelper.IsNotNull before any property is assigned.
  /// </summary>
  public WorkerContext(MessageBusPublication publication, IEntityStore entityStore, 
    ITimeSeriesTrackerManager timeSeriesTracker, IEventManager eventManager, IRainEventChangeListenerService rainEventChangeListenerService,
    IAlarmManager alarmManager,  IAlarmCacheService alarmCacheService, IHierarchyServiceLookup hierarchyServiceLookup, 
    IEventChangeListenerService eventChangeListenerService)
  {
    ValidationHelper.IsNotNull(publication);
    ValidationHelper.IsNotNull(entityStore);
    ValidationHelper.IsNotNull(timeSeriesTracker);
    ValidationHelper.IsNotNull(eventManager);
    ValidationHelper.IsNotNull(rainEventChangeListenerService);
    ValidationHelper.IsNotNull(alarmManager);
    ValidationHelper.IsNotNull(alarmCacheService);
    ValidationHelper.IsNotNull(hierarchyServiceLookup);
    ValidationHelper.IsNotNull(eventChangeListenerService);
    
    Publication = publication;
    EntityStore = entityStore;
    TimeSeriesTracker = timeSeriesTracker;
    EventManager = eventManager;
    AlarmManager = alarmManager;
    RainEventChangeListenerService = rainEventChangeListenerService;
    AlarmCacheService = alarmCacheService;
    HierarchyServiceLookup = hierarchyServiceLookup;
    EventChangeListenerService = eventChangeListenerService;
  }
}
