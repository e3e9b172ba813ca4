/*
 * Runs each publishing contract end to end against a broker reached with a default
 * ConnectionFactory. A test registers entities in the runtime and adds a publication through
 * AddPublication. It then hands Publish the contract name and a callback that feeds data through
 * the runtime's services. Publish binds a fresh queue to that contract's exchange before the
 * module loads, runs the module around the feed, and returns every message left in the queue
 * parsed as JSON.
 */
using System.Text.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Events;
using FendaVia.Influx.Execution;
using FendaVia.Influx.SpecializedRepositories;
using RabbitMQ.Client;
using Xunit;

namespace FendaVia.Influx.Publication.MessageBus.Tests;

/// <summary>
/// Each publishing job as the platform runs it: the module loaded and started by the runtime, fed
/// through the platform's services, read back from a queue on the local RabbitMQ.
/// </summary>
public class PublishingTests
{
  /// <summary>
  /// A fixed UTC instant, so the times read back from the JSON compare exactly with what was fed.
  /// </summary>
  private static readonly DateTime Time = new(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);
  private readonly ModuleRuntime runtime = new();
  private readonly EntityBase site = new() { Name = "Site" };
  /// <summary>
  /// Id of the hierarchy node the site is attached to; every test expects it as the hierarchyId of
  /// the published message.
  /// </summary>
  private readonly Guid siteNodeId;

  public PublishingTests()
  {
    runtime.Entities.Add(site);
    siteNodeId = runtime.Hierarchy.Attach(site.Id).Id;
  }

  /// <summary>
  /// The select callback configures the publication before it is added to the runtime's entities,
  /// so the selection is already in place when Publish loads the module.
  /// </summary>
  private MessageBusPublication AddPublication(Action<MessageBusPublication> select)
  {
    var publication = new MessageBusPublication { Name = "Publication" };
    select(publication);
    runtime.Entities.Add(publication);
    return publication;
  }

  private async Task<List<JsonElement>> Publish(string contract, Action feed)
  {
    using var connection = await new ConnectionFactory().CreateConnectionAsync();
    using var channel = await connection.CreateChannelAsync();
    // The exchange name is this fixed prefix followed by the contract name, for example
    // "...Events.v1:Alarm" for the alarm test.
    var exchange = "Fendarex.Public.Bus.Events.v1:" + contract;
    await channel.ExchangeDeclareAsync(exchange, ExchangeType.Fanout, durable: true);
    // QueueDeclareAsync with no arguments asks the broker for a server-named, exclusive,
    // auto-deleting queue. It is bound before the module starts, so no message sent during the
    // feed is missed. A fanout exchange ignores the routing key, hence the empty string.
    var queue = (await channel.QueueDeclareAsync()).QueueName;
    await channel.QueueBindAsync(queue, exchange, "");

    runtime.Load(new PublicationMessageBusModule());
    runtime.Start();
    feed();
    // A fixed wait gives the running module time to send what the feed produced before Stop is
    // called.
    Thread.Sleep(2500);
    runtime.Stop();

    var messages = new List<JsonElement>();
    // BasicGetAsync returns null once the queue is empty, which ends the loop; autoAck takes each
    // message off the queue as it is read.
    while (await channel.BasicGetAsync(queue, autoAck: true) is { } message)
      messages.Add(JsonDocument.Parse(message.Body).RootElement);
    return messages;
  }

  [Fact]
  public async Task SamplesOfTheSelectedSeriesArePublished()
  {
    var level = new ScalarTimeSeries { Name = "Level", Mnemonic = "LVL", Parent = site };
    var flow = new ScalarTimeSeries { Name = "Flow", Mnemonic = "FLW", Parent = site };
    runtime.Entities.AddRange([level, flow]);
    // Only Level is selected; Flow is stored as well, and Assert.Single below shows that its
    // sample is not published.
    AddPublication(p => p.ScalarTimeSeries.Add(level));

    var messages = await Publish("DataSampleValue", () =>
    {
      // Value 1.5 with IsValid false checks that both fields reach the message as fed and are not
      // replaced by defaults.
      runtime.Tracker.Store(new TimeSeriesChangeArg { TimeSeries = level, Time = Time, Value = 1.5, IsValid = false });
      runtime.Tracker.Store(new TimeSeriesChangeArg { TimeSeries = flow, Time = Time, Value = 2, IsValid = true });
    });

    var sample = Assert.Single(messages);
    Assert.Equal("LVL", sample.GetProperty("measureTag").GetString());
    Assert.Equal("Level", sample.GetProperty("measureName").GetString());
    Assert.Equal(Time, sample.GetProperty("time").GetDateTime());
    Assert.Equal(1.5, sample.GetProperty("value").GetDouble());
    Assert.False(sample.GetProperty("isValid").GetBoolean());
    Assert.Equal(siteNodeId, sample.GetProperty("hierarchyId").GetGuid());
  }

  [Fact]
  public async Task StoredEventsArePublished()
  {
    // The type is selected by instance; its mnemonic is expected as eventType and its name as
    // eventTypeName.
    var type = new EventType { Name = "Overflow", Mnemonic = "OVF" };
    AddPublication(p => p.EventTypes.Add(type));

    var messages = await Publish("BusinessEvent", () => runtime.Events.Store(new Event
    {
      Id = 1, Entity = site, Severity = EventSeverity.High, Status = EventStatus.Confirmed, DetectedTime = Time, StartTime = Time, EndTime = Time.AddHours(1), Quantification = 2.5,
      Definition = new EventDefinition { EventType = type, Category = EventCategory.Hydraulic, Name = "Overflow at Site", QuantificationUnit = "m3" }
    }));

    var evt = Assert.Single(messages);
    Assert.Equal("OVF", evt.GetProperty("eventType").GetString());
    Assert.Equal("Overflow", evt.GetProperty("eventTypeName").GetString());
    Assert.Equal("Hydraulic", evt.GetProperty("eventCategory").GetString());
    Assert.Equal("Overflow at Site", evt.GetProperty("eventName").GetString());
    Assert.Equal("Site", evt.GetProperty("entityName").GetString());
    // The status is sent twice: as the integer of the contract's enum, and as the name checked on
    // the next line.
    Assert.Equal((int)Fendarex.Public.Bus.Events.v1.BusinessEventStatus.Confirmed, evt.GetProperty("status").GetInt32());
    Assert.Equal("Confirmed", evt.GetProperty("statusName").GetString());
    Assert.Equal(Time.AddHours(1), evt.GetProperty("endTime").GetDateTime());
    Assert.Equal("m3", evt.GetProperty("quantificationUnit").GetString());
    Assert.Equal(siteNodeId, evt.GetProperty("hierarchyId").GetGuid());
  }

  [Fact]
  public async Task EachPublicationPublishesEveryAlarmChangeOnce()
  {
    var alarm = new AlarmDefinition { Name = "High level", Mnemonic = "HI", Parent = site };
    runtime.Entities.Add(alarm);
    // Two publications both enable alarms, so each alarm change is expected once per publication.
    AddPublication(p => p.PublishAlarms = true);
    AddPublication(p => p.PublishAlarms = true);

    var messages = await Publish("Alarm", () =>
    {
      // A raise and an acknowledgement make two changes; with two publications that gives the four
      // messages asserted below.
      runtime.Alarms.Raise(alarm, Time);
      runtime.Alarms.Acknowledge(alarm, "bob", Time.AddMinutes(1));
    });

    Assert.Equal(4, messages.Count);
    Assert.All(messages, m =>
    {
      Assert.Equal("HI", m.GetProperty("tag").GetString());
      Assert.Equal("High level", m.GetProperty("name").GetString());
      Assert.Equal(Time, m.GetProperty("startTime").GetDateTime());
      // This is asserted for all four messages, including the two from the raise, so each of them
      // carries the acknowledgement made a minute later.
      Assert.Equal(Time.AddMinutes(1), m.GetProperty("acknowledgeTime").GetDateTime());
      Assert.Equal("bob", m.GetProperty("acknowledgeUserName").GetString());
      Assert.Equal("Site", m.GetProperty("entity").GetString());
      Assert.Equal(siteNodeId, m.GetProperty("hierarchyId").GetGuid());
    });
  }

  [Fact]
  public async Task RainEventsArePublishedWithTheSiteNode()
  {
    // Rain events need only this flag; the event is tied to the site through EntityId alone, and
    // the site's node is still expected as hierarchyId.
    AddPublication(p => p.PublishRainEvents = true);

    var messages = await Publish("RainEvent", () => runtime.RainEvents.Store(new RainEvent
    {
      EntityId = site.Id, StartTime = Time, Accumulation = 12.5, DryPeriod = TimeSpan.FromHours(6), ReturnPeriod = new ReturnPeriod { Label = "10y" }
    }));

    var rain = Assert.Single(messages);
    Assert.Equal(siteNodeId, rain.GetProperty("hierarchyId").GetGuid());
    Assert.Equal(Time, rain.GetProperty("startTime").GetDateTime());
    // No EndTime is set on the stored event, so endTime must come out as JSON null, not be left
    // out.
    Assert.Equal(JsonValueKind.Null, rain.GetProperty("endTime").ValueKind);
    Assert.Equal(12.5, rain.GetProperty("accumulation").GetDouble());
    // A six-hour DryPeriod is expected in the TimeSpan form "06:00:00".
    Assert.Equal("06:00:00", rain.GetProperty("dryPeriodBeforeRainEvent").GetString());
    Assert.Equal("10y", rain.GetProperty("returnPeriod").GetString());
  }
}
