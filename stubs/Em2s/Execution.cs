// Stand-in for the platform (FendaVia.Em2s.Execution and FendaVia.Em2s.Runtime): the module
// runtime. It registers the modules' entity-store services in a container beside the platform's
// in-memory services, starts the modules' custom services and stops them at shutdown.
using FendaVia.Em2s.Alarms;
using FendaVia.Influx.Em2sExtensions.Lifecycle;
using FendaVia.Influx.Events;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.SpecializedRepositories;
using Lordetro.Em2s.Application.Configurator;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime
{
  public class RuntimeFeatures
  {
    public ConfiguratorOptions ConfiguratorOptions { get; } = new();

    public void Configurator(Action<ConfiguratorOptions> configure) => configure(ConfiguratorOptions);
  }

  public class RuntimeInitializationContext
  {
    public RuntimeInitializationContext(RuntimeFeatures features) => Features = features;

    public RuntimeFeatures Features { get; }
  }
}

namespace FendaVia.Em2s.Execution
{
  using FendaVia.Em2s.Runtime;

  public interface IService
  {
    void Start();
    void Stop();
  }

  public interface IEntityStoreServiceRegistration
  {
    void RegisterEntityStoreService<TService, TImplementation>()
      where TService : class
      where TImplementation : class, TService;
  }

  public interface IExecutionApplicationModuleStartingContext
  {
    T GetService<T>();
  }

  public interface ICustomServicesManager
  {
    void RegisterCustomService<T>() where T : IService;
  }

  public class ExecutionApplicationModuleSetup : IEntityStoreServiceRegistration
  {
    public IServiceCollection Services { get; } = new ServiceCollection();

    public void RegisterEntityStoreService<TService, TImplementation>()
      where TService : class
      where TImplementation : class, TService
      => Services.AddSingleton<TService, TImplementation>();
  }

  /// <summary>
  /// Loads a module as the platform does (Setup, Starting, initialization), then Start and Stop
  /// run its custom services. The entity store is this runtime: its Entities and its container.
  /// </summary>
  public class ModuleRuntime : ExecutionApplicationModuleSetup, IEntityStore, IExecutionApplicationModuleStartingContext, ICustomServicesManager
  {
    private readonly List<Type> customServiceTypes = [];
    private List<IService> customServices = [];
    private ServiceProvider provider;

    public ModuleRuntime()
    {
      Alarms = new AlarmManager(() => provider.GetServices<IAlarmListener>());
      Services.AddSingleton<IEntityStore>(this).AddSingleton<ICustomServicesManager>(this)
        .AddSingleton<IAlarmManager>(Alarms).AddSingleton<IEventManager>(Events).AddSingleton<IEventChangeListenerService>(Events)
        .AddSingleton<IRainEventChangeListenerService>(RainEvents).AddSingleton<ITimeSeriesTrackerManager>(Tracker)
        .AddSingleton<IHierarchyService>(Hierarchy);
    }

    public List<EntityBase> Entities { get; } = [];
    IEnumerable<EntityBase> IEntityStore.Entities => Entities;
    public AlarmManager Alarms { get; }
    public EventManager Events { get; } = new();
    public RainEventChangeListenerService RainEvents { get; } = new();
    public TimeSeriesTrackerManager Tracker { get; } = new();
    public HierarchyService Hierarchy { get; } = new();
    public RuntimeFeatures Features { get; } = new();

    public T GetService<T>() => provider.GetRequiredService<T>();

    public void RegisterCustomService<T>() where T : IService => customServiceTypes.Add(typeof(T));

    public void Load(InfluxModule module)
    {
      module.Setup(this);
      provider = Services.BuildServiceProvider();
      module.Starting(this);
      module.Initialize(new RuntimeInitializationContext(Features));
    }

    public void Start()
    {
      customServices = customServiceTypes.Select(t => (IService)ActivatorUtilities.CreateInstance(provider, t)).ToList();
      foreach (var service in customServices)
        service.Start();
    }

    public void Stop()
    {
      foreach (var service in customServices)
        service.Stop();
      provider.Dispose();
    }
  }
}
