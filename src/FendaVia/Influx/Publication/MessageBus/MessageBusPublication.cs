/*
 * Configuration entity for publishing to a message bus. It holds switches for all scalar series,
 * alarms and rain events, the provider settings, and chosen lists of scalar time series and event
 * types. The two lists are serialized and persisted through private EntityCollection properties
 * and exposed publicly as lists of their contents. Validation adds a warning for each selected
 * series that has no mnemonic.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Publication.MessageBus
{
	[DataContract(Namespace = Consts.DataContractNamespace)]
	[LocalizableDisplayName(typeof(PublicationMessageBusResouces), nameof(PublicationMessageBusResouces.MessageBusPublication))]
	public class MessageBusPublication : InfluxEntity
	{
		[DataMember]
		[LocalizableDisplayName(typeof(PublicationMessageBusResouces), nameof(PublicationMessageBusResouces.PublishAllScalarTimeSeries))]
		[ConfigurationPersistable]
		public bool PublishAllScalarTimeSeries { get; set; }

		[DataMember]
		[LocalizableDisplayName(typeof(PublicationMessageBusResouces), nameof(PublicationMessageBusResouces.PublishAlarms))]
		[ConfigurationPersistable]
		public bool PublishAlarms { get; set; }

		[DataMember]
		[LocalizableDisplayName(typeof(PublicationMessageBusResouces), nameof(PublicationMessageBusResouces.PublishRainEvents))]
		[ConfigurationPersistable]
		public bool PublishRainEvents { get; set; }

		/// <summary>
		/// Defaults to RabbitMQ settings, so a new publication already has a provider before one is
		/// chosen.
		/// </summary>
		[DataMember]
		[Required]
		[LocalizableDisplayName(typeof(PublicationMessageBusResouces), nameof(PublicationMessageBusResouces.Provider))]
		[ConfigurationPersistable]
		public MessageBusProviderConfiguration Provider { get; set; } = new RabbitMQProviderConfiguration();

		/// <summary>
		/// The data member is given the public property's name, so the serialized element is called
		/// ScalarTimeSeries even though the persisted property is private.
		/// </summary>
		[DataMember(Name = nameof(ScalarTimeSeries))]
		[LocalizableDisplayName(typeof(PublicationMessageBusResouces), nameof(PublicationMessageBusResouces.ScalarTimeSeries))]
		[ConfigurationPersistable]
		private EntityCollection<ScalarTimeSeries> ScalarTimeSeriesCollection { get; set; } = new EntityCollection<ScalarTimeSeries>();

		public IList<ScalarTimeSeries> ScalarTimeSeries => ScalarTimeSeriesCollection.Collection;

		/// <summary>
		/// Same pattern as the series collection: the element is named after the public EventTypes
		/// list.
		/// </summary>
		[DataMember(Name = nameof(EventTypes))]
		[LocalizableDisplayName(typeof(PublicationMessageBusResouces), nameof(PublicationMessageBusResouces.EventTypes))]
		[ConfigurationPersistable]
		private EntityCollection<EventType> EventTypesCollection { get; set; } = new EntityCollection<EventType>();
		public IList<EventType> EventTypes => EventTypesCollection.Collection;

		protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
		{
			base.OnValidate(context);

			if (this.ScalarTimeSeries is not null)
			{
				// Each series with a null or empty mnemonic yields one warning naming that series.
				foreach (var timeSeries in this.ScalarTimeSeries.Where(t => string.IsNullOrEmpty(t?.Mnemonic)))
				{
					context.AddWarning(StringHelper.FormatCurrentCulture(PublicationMessageBusResouces.TimeSeriesDoesntHaveMnemonic, timeSeries.GetInfluxFullName()));
				}
			}
		}
	}
}
