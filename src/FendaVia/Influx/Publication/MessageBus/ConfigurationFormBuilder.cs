/*
 * Chooses which properties the configuration form shows for a message bus publication and for its
 * RabbitMQ provider. Each Show call adds one property. The publication form offers the provider,
 * the series and event types to publish, and the rain event and alarm switches.
 */
using FendaVia.Em2s;
using Lordetro.Em2s.Configuration.Services;

namespace FendaVia.Influx.Publication.MessageBus
{
	public class ConfigurationFormBuilder : IFormMetadataBuilder
	{
		public void Configure(IFormMetadataService metadataService)
		{
			ValidationHelper.IsNotNull(metadataService);
			metadataService
				.ForType<MessageBusPublication>()
				.Show(e => e.Provider)
				.Show(e => e.PublishAllScalarTimeSeries)
				.Show(e => e.ScalarTimeSeries)
				.Show(e => e.EventTypes)
				.Show(e => e.PublishRainEvents)
				.Show(e => e.PublishAlarms);
			metadataService
				.ForType<RabbitMQProviderConfiguration>()
				.Show(e => e.Host)
				.Show(e => e.VirtualHost)
				.Show(e => e.UserName)
				.Show(e => e.Password);
		}
	}
}
