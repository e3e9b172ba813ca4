// Stand-in for the platform's host program: it reads one action per line on standard input, a word
// then key=value pairs, loads the module through the stand-in runtime at "start" and feeds the
// platform's in-memory services with what follows.
using System.Globalization;
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Events;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Publication.MessageBus;
using FendaVia.Influx.SpecializedRepositories;

var runtime = new ModuleRuntime();
var sites = new Dictionary<string, EntityBase>();
var started = false;
T Find<T>(Func<T, bool> match) where T : EntityBase => runtime.Entities.OfType<T>().First(match);

string line;
while ((line = Console.ReadLine()) is not null)
{
  var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
  if (words.Length == 0 || words[0].StartsWith('#'))
    continue;
  try
  {
    var a = words.Skip(1).Select(w => w.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
    string Get(string key) => a.GetValueOrDefault(key);
    DateTime? Time(string key) => a.TryGetValue(key, out var v) ? DateTime.Parse(v, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) : null;
    double? Number(string key) => a.TryGetValue(key, out var v) ? double.Parse(v, CultureInfo.InvariantCulture) : null;
    string[] List(string key) => Get(key)?.Split(',') ?? [];
    AlarmDefinition Alarm() => Find<AlarmDefinition>(e => e.Mnemonic == a["alarm"]);
    switch (words[0])
    {
      case "site":
        var site = sites[a["name"]] = new EntityBase { Name = a["name"] };
        runtime.Entities.Add(site);
        runtime.Hierarchy.Attach(site.Id);
        break;
      case "series":
        runtime.Entities.Add(new ScalarTimeSeries { Name = a["name"], Mnemonic = Get("mnemonic"), Parent = sites[a["site"]] });
        break;
      case "alarm":
        runtime.Entities.Add(new AlarmDefinition { Mnemonic = a["mnemonic"], Name = a["name"], Parent = sites[a["site"]] });
        break;
      case "eventtype":
        runtime.Entities.Add(new EventType { Mnemonic = a["mnemonic"], Name = a["name"] });
        break;
      case "publication":
        var provider = new RabbitMQProviderConfiguration();
        provider.Host = Get("host") ?? provider.Host;
        provider.VirtualHost = Get("vhost") ?? provider.VirtualHost;
        provider.UserName = Get("user") ?? provider.UserName;
        provider.Password = Get("password") ?? provider.Password;
        var publication = new MessageBusPublication
        {
          Name = a["name"], Provider = provider, PublishAllScalarTimeSeries = Get("series") == "all",
          PublishAlarms = Get("alarms") == "true", PublishRainEvents = Get("rain") == "true"
        };
        foreach (var name in publication.PublishAllScalarTimeSeries ? [] : List("series"))
          publication.ScalarTimeSeries.Add(Find<ScalarTimeSeries>(e => e.Name == name));
        foreach (var mnemonic in List("events"))
          publication.EventTypes.Add(Find<EventType>(e => e.Mnemonic == mnemonic));
        runtime.Entities.Add(publication);
        break;
      case "start":
        runtime.Load(new PublicationMessageBusModule());
        foreach (var text in runtime.Features.ConfiguratorOptions.Describe())
          Console.WriteLine(text);
        foreach (var saved in runtime.Entities.OfType<MessageBusPublication>())
        {
          var validation = new ConfigurationVersionObjectValidationContext();
          saved.Validate(validation);
          validation.Warnings.ForEach(w => Console.WriteLine($"Warning ({saved.Name}): {w}"));
        }
        runtime.Start();
        started = true;
        break;
      case "sample":
        runtime.Tracker.Store(new TimeSeriesChangeArg
        {
          TimeSeries = Find<ScalarTimeSeries>(e => e.Name == a["series"]), Time = Time("time").Value,
          Value = Number("value").Value, IsValid = Get("valid") != "false"
        });
        break;
      case "raise":
        runtime.Alarms.Raise(Alarm(), Time("time").Value);
        break;
      case "ack":
        runtime.Alarms.Acknowledge(Alarm(), a["user"], Time("time").Value);
        break;
      case "end":
        runtime.Alarms.End(Alarm(), Time("time").Value);
        break;
      case "event":
        var type = Find<EventType>(e => e.Mnemonic == a["type"]);
        StandardEventType? standard = Get("standard") is null or "none" ? null : Enum.Parse<StandardEventType>(a["standard"]);
        runtime.Events.Store(new Event
        {
          Id = long.Parse(a["id"]), Entity = sites[a["site"]], Severity = Enum.Parse<EventSeverity>(a["severity"]),
          Definition = new EventDefinition { StandardEventType = standard, EventType = type, Category = Enum.Parse<EventCategory>(a["category"]), Name = Get("name") ?? type.Name, QuantificationUnit = Get("unit") },
          Status = new[] { EventStatus.New, EventStatus.Confirmed, EventStatus.Rejected, EventStatus.Closed, EventStatus.Over }.FirstOrDefault(s => s.Name == a["status"]) ?? new EventStatus(a["status"]),
          DetectedTime = Time("detected").Value, StartTime = Time("start").Value, EndTime = Time("end").Value, Quantification = Number("quantification") ?? 0
        });
        break;
      case "rain":
        runtime.RainEvents.Store(new RainEvent
        {
          EntityId = sites[a["site"]].Id, StartTime = Time("start").Value, EndTime = Time("end"), Accumulation = Number("accumulation"),
          Intensity = Number("intensity"), DryPeriod = Get("dry") is { } dry ? TimeSpan.Parse(dry, CultureInfo.InvariantCulture) : null,
          ReturnPeriod = Get("return") is { } label ? new ReturnPeriod { Label = label } : null
        });
        break;
      default:
        throw new FormatException("unknown action " + words[0]);
    }
  }
  catch (Exception ex) when (words[0] != "start")
  {
    Console.Error.WriteLine($"Skipped \"{line}\": {ex.Message}");
  }
}

if (started)
{
  // One more pass of the publication loop, which runs every second, then shutdown.
  Thread.Sleep(2000);
  runtime.Stop();
}
