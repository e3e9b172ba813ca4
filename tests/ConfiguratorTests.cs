/*
 * Checks that loading the publication module registers the expected configurator forms and tree,
 * and that validating a publication warns once for each selected time series that lacks a
 * mnemonic.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using Xunit;

namespace FendaVia.Influx.Publication.MessageBus.Tests;

public class ConfiguratorTests
{
  [Fact]
  public void FormAndTreeComeOutAsTheBuildersDeclare()
  {
    var runtime = new ModuleRuntime();
    runtime.Load(new PublicationMessageBusModule());

    // Describe yields one line per form, field or tree entry, indented two spaces per level, so
    // this list fixes both the order and the nesting the module declares.
    Assert.Equal(
      [
        "Form: Message bus publication", "  Provider", "  Publish all scalar time series", "  Scalar time series", "  Event types",
        "  Publish rain events", "  Publish alarms",
        "Form: RabbitMQ provider", "  Host", "  Virtual host", "  User name", "  Password",
        "Tree:", "  Reports and publication", "    Bus publication"
      ],
      runtime.Features.ConfiguratorOptions.Describe());
  }

  [Fact]
  public void ValidationWarnsForEachSelectedSeriesWithoutMnemonic()
  {
    var site = new EntityBase { Name = "Site" };
    var publication = new MessageBusPublication();
    publication.ScalarTimeSeries.Add(new ScalarTimeSeries { Name = "Level", Parent = site });
    publication.ScalarTimeSeries.Add(new ScalarTimeSeries { Name = "Flow", Mnemonic = "FLW", Parent = site });
    // Level has no mnemonic and Rain has an empty one, while Flow has "FLW"; only Level and Rain
    // are expected in the warnings, so an empty mnemonic counts as missing and each warning names
    // the series as parent name, dot, series name.
    publication.ScalarTimeSeries.Add(new ScalarTimeSeries { Name = "Rain", Mnemonic = "", Parent = site });
    var validation = new ConfigurationVersionObjectValidationContext();

    publication.Validate(validation);

    Assert.Equal(["The time series Site.Level has no mnemonic.", "The time series Site.Rain has no mnemonic."], validation.Warnings);
  }
}
