/*
 * Checks the rules under the publishing jobs without a broker. A recording provider keeps each
 * batch it is sent. LoadTask builds a publication task on that provider and initializes it, so a
 * test can call Process directly and count the batches. Other tests drive the alarm cache, the
 * background service across a stop and restart, and the hierarchy lookup on their own.
 */
using Fendarex.Public.Bus.Events;
using Fendarex.Public.Bus.Events.v1;
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Events;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.SpecializedRepositories;
using RainEvent = FendaVia.Influx.SpecializedRepositories.RainEvent;
using Xunit;

namespace FendaVia.Influx.Publication.MessageBus.Tests;

/// <summary>
/// The rules the publishing jobs rest on, driven pass by pass with a provider that records batches.
/// </summary>
public class RuleTests
{
  private static readonly DateTime Time = new(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);
  private readonly ModuleRuntime runtime = new();
  private readonly EntityBase site = new() { Name = "Site" };
  /// <summary>
  /// xUnit creates a new instance for each test, so every test starts with an empty list of
  /// batches.
  /// </summary>
  private readonly RecordingProviderConfiguration recorder = new();

  /// <summary>
  /// CreateProvider hands each provider the same Batches list, so the test reads back whatever any
  /// provider was sent. Load and Unload do nothing.
  /// </summary>
  private class RecordingProviderConfiguration : MessageBusProviderConfiguration
  {
    public List<IReadOnlyList<BusEventBase>> Batches { get; } = [];

    public override MessageBusProvider CreateProvider() => new RecordingProvider(Batches);

    private class RecordingProvider(List<IReadOnlyList<BusEventBase>> batches) : MessageBusProvider
    {
      public override void Load() { }
      public override void Unload() { }
      public override void SendEvents(IReadOnlyList<BusEventBase> events) => batches.Add(events);
    }
  }

  /// <summary>
  /// The worker context is built from the runtime's own services after the module is loaded, and
  /// Initialize runs before any Process call.
  /// </summary>
  private MessageBusPublicationTask LoadTask(Action<MessageBusPublication> select)
  {
    var publication = new MessageBusPublication { Provider = recorder };
    select(publication);
    runtime.Load(new PublicationMessageBusModule());
    var task = new MessageBusPublicationTask(new WorkerContext(publication, runtime, runtime.Tracker, runtime.Events, runtime.RainEvents,
      runtime.Alarms, runtime.GetService<IAlarmCacheService>(), runtime.GetService<IHierarchyServiceLookup>(), runtime.Events));
    task.Initialize();
    return task;
  }

  [Fact]
  public void AlarmCacheQueuesEachRegisteredSubscriberOnce()
  {
    var cache = new AlarmCacheService();
    var (first, second) = (Guid.NewGuid(), Guid.NewGuid());
    var early = new AlarmDefinition();
    var alarm = new AlarmDefinition();

    // The first subscriber registers before the early alarm is pushed and the second after it, so
    // only the first queue holds both alarms.
    cache.RegisterSubscriber(first);
    cache.Push(early);
    cache.RegisterSubscriber(second);
    cache.Push(alarm);

    // Registering an id that is already registered throws.
    Assert.Throws<InvalidOperationException>(() => cache.RegisterSubscriber(first));
    // Reading a queue returns its alarms in push order and empties it, so the next read returns
    // nothing.
    Assert.Equal([early, alarm], cache.GetAlarmsAndClearQueue(first));
    Assert.Empty(cache.GetAlarmsAndClearQueue(first));
    Assert.Equal([alarm], cache.GetAlarmsAndClearQueue(second));
    // Reading with an id that was never registered throws.
    Assert.Throws<InvalidOperationException>(() => cache.GetAlarmsAndClearQueue(Guid.NewGuid()));
  }

  [Fact]
  public void AlarmsRaisedWhileStoppedAreDroppedAndLaterOnesPublishedAfterRestart()
  {
    var (stopped, restarted) = (new AlarmDefinition { Parent = site }, new AlarmDefinition { Parent = site });
    // The publication is added before the module loads and the service is built, with alarms
    // enabled.
    runtime.Entities.Add(new MessageBusPublication { Provider = recorder, PublishAlarms = true });
    runtime.Load(new PublicationMessageBusModule());
    var service = new MessageBusBackgroundService(runtime, runtime.Tracker, runtime.Events, runtime.RainEvents,
      runtime.GetService<IAlarmCacheService>(), runtime.GetService<IHierarchyServiceLookup>(), runtime.Events);

    service.Start();
    service.Stop();
    // This alarm is raised between Stop and the next Start. The one batch holding a single Alarm
    // shows that it was dropped, not sent after the restart.
    runtime.Alarms.Raise(stopped, Time);
    service.Start();
    runtime.Alarms.Raise(restarted, Time);
    Thread.Sleep(2500);
    service.Stop();

    Assert.IsType<Alarm>(Assert.Single(Assert.Single(recorder.Batches)));
  }

  [Fact]
  public void EventStatusesAreMappedAndOthersOrMissingEventsSkipped()
  {
    var type = new EventType { Mnemonic = "OVF" };
    var task = LoadTask(p => p.EventTypes.Add(type));
    // Five standard statuses and a custom "Pending" are stored as events with ids 0 to 5.
    var statuses = new[] { EventStatus.New, EventStatus.Confirmed, EventStatus.Rejected, EventStatus.Closed, EventStatus.Over, new EventStatus("Pending") };
    foreach (var (status, id) in statuses.Select((s, i) => (s, (long)i)))
      runtime.Events.Store(new Event { Id = id, Entity = site, Status = status, Definition = new EventDefinition { EventType = type, StandardEventType = StandardEventType.Flooding } });
    // Event 9 is removed again before Process, so it must not appear in the batch.
    runtime.Events.Store(new Event { Id = 9, Entity = site, Status = EventStatus.New, Definition = new EventDefinition { EventType = type } });
    runtime.Events.Remove(9);

    task.Process();

    var events = Assert.Single(recorder.Batches).Cast<BusinessEvent>().ToList();
    // The five standard statuses map to their contract values and names in storage order, while
    // Pending is skipped.
    Assert.Equal([BusinessEventStatus.New, BusinessEventStatus.Confirmed, BusinessEventStatus.Rejected, BusinessEventStatus.Closed, BusinessEventStatus.Over], events.Select(e => e.Status));
    Assert.Equal(["New", "Confirmed", "Rejected", "Closed", "Over"], events.Select(e => e.StatusName));
    // The definitions carry the standard type Flooding as well as the mnemonic OVF, and eventType
    // is expected to be "Flooding".
    Assert.All(events, e => Assert.Equal("Flooding", e.EventType));
  }

  [Fact]
  public void HierarchyLookupTakesTheLastSelectableNodeOfTheFirstPath()
  {
    var hierarchy = new HierarchyService();
    var lookup = new HierarchyServiceLookup(hierarchy);
    var (top, middle, bottom, other) = (new HierarchyNode(), new HierarchyNode(), new HierarchyNode(), new HierarchyNode());
    // The site has two paths. In the first, top and middle are selectable and bottom is not, so
    // the lookup returns middle and ignores the second path.
    hierarchy.Nodes[site.Id] = new HierarchyNodeView(
      new HierarchyPath(new HierarchyPathNode(top, true), new HierarchyPathNode(middle, true), new HierarchyPathNode(bottom, false)),
      new HierarchyPath(new HierarchyPathNode(other, true)));
    // This series' parent has no entry in the hierarchy, so its lookup returns null.
    var unattached = new ScalarTimeSeries { Parent = new EntityBase() };

    Assert.Same(middle, lookup.GetAttachedNode(new ScalarTimeSeries { Parent = site }));
    Assert.Null(lookup.GetAttachedNode(unattached));
  }

  [Fact]
  public void TaskRunsOnlyEnabledWorkersAndSendsNoEmptyBatch()
  {
    var series = new ScalarTimeSeries { Parent = site };
    var alarm = new AlarmDefinition { Parent = site };
    // Only alarms are enabled. The series sample and the rain event are fed as well but must not
    // be published.
    var task = LoadTask(p => p.PublishAlarms = true);

    runtime.Tracker.Store(new TimeSeriesChangeArg { TimeSeries = series, Time = Time });
    runtime.RainEvents.Store(new RainEvent { EntityId = site.Id, StartTime = Time });
    runtime.Alarms.Raise(alarm, Time);
    task.Process();
    // The second pass finds nothing new, and the single batch shows that no empty batch is sent
    // for it.
    task.Process();

    Assert.IsType<Alarm>(Assert.Single(Assert.Single(recorder.Batches)));
  }
}
