/*
 * Wires message bus publication into the application. Setup registers the alarm listener, the
 * background service, the hierarchy lookup and the alarm cache with the entity store. Starting
 * registers the background service as a custom service. OnInitialize makes the publication and
 * RabbitMQ configuration objects, along with their form and tree builders, known to the
 * configurator.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.Em2sExtensions.Lifecycle;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Configurator;

namespace FendaVia.Influx.Publication.MessageBus;

[ModuleDependency(typeof(InfluxCoreModule))]
[ExcludeFromCodeCoverage]
public class PublicationMessageBusModule: InfluxModule
{
  public override void Setup(ExecutionApplicationModuleSetup setup)
  {
    base.Setup(setup);
	      
    // The alarm cache and hierarchy lookup registered here back two of the interfaces that
    // MessageBusBackgroundService's constructor requires.
    setup.RegisterEntityStoreService<Em2s.Alarms.IAlarmListener, AlarmListener>();
    setup.RegisterEntityStoreService<IMessageBusBackgroundService, MessageBusBackgroundService>();
    setup.RegisterEntityStoreService<IHierarchyServiceLookup, HierarchyServiceLookup>();
    setup.RegisterEntityStoreService<IAlarmCacheService, AlarmCacheService>();
  }

  public override void Starting(IExecutionApplicationModuleStartingContext context)
  {
    base.Starting(context);
    // Registered by concrete type, separately from the interface registration in Setup.
    context.GetService<ICustomServicesManager>().RegisterCustomService<MessageBusBackgroundService>();
  }
  
  protected override void OnInitialize(RuntimeInitializationContext context)
  {
    base.OnInitialize(context);

    context.Features.Configurator(options =>
    {
      options.RegisterObject<MessageBusPublication>();
      options.RegisterObject<RabbitMQProviderConfiguration>();
      options.RegisterConfiguratorFormMetadataBuilder<ConfigurationFormBuilder>();
      options.RegisterConfiguratorTreeBuilder<ConfigurationTreeBuilder>();
    });
  }
}
