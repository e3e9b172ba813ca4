/*
 * MassTransit-based provider. On Load it creates and starts a RabbitMQ bus from the configured
 * host, virtual host and credentials. It publishes a batch one event at a time and stops the bus
 * on Unload.
 */
using System.Diagnostics;
using MassTransit;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using Fendarex.Public.Bus.Events;

namespace FendaVia.Influx.Publication.MessageBus;

public class RabbitMQProvider: MessageBusProvider
{
  private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
  private readonly RabbitMQProviderConfiguration configuration;
  private IBusControl busControl;

  public RabbitMQProvider(RabbitMQProviderConfiguration configuration)
  {
    ValidationHelper.IsNotNull(configuration);
    this.configuration = configuration;
  }

  public override void Load()
  {
    TraceSource.TraceVerbose("Connecting to Rabbit MQ bus on " + configuration.Host + configuration.VirtualHost + "...");
    
    // Load must run before SendEvents or Unload, because both use the bus created here.
    busControl = Bus.Factory.CreateUsingRabbitMq((config =>
    {
      config.Host(configuration.Host, configuration.VirtualHost, h =>
      {
        h.Username(configuration.UserName);
        h.Password(configuration.Password);
      });
      
      config.SetupBusSerialization(true);
    }));
    
    busControl.Start();
    
    TraceSource.TraceInformation("Connection succeeded to Rabbit MQ.");
  }

  public override void Unload()
  {
    busControl.Stop();
  }

  public override void SendEvents(IReadOnlyList<BusEventBase> events)
  {
    ValidationHelper.IsNotNull(events);
    
    TraceSource.TraceVerbose($"Sending {events.Count} messages to RabbitMQ bus {configuration.Host}{configuration.VirtualHost}");
    
    // Publishing as object makes MassTransit use each event's runtime type rather than
    // BusEventBase; blocking on each publish sends the batch in order and lets a failure propagate
    // to the caller.
    foreach(var evt in events) 
      busControl.Publish((object)evt).GetAwaiter().GetResult();
  }
}
