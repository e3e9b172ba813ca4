/*
 * Abstract base for the provider settings stored with a publication. Each concrete subclass builds
 * its own MessageBusProvider through CreateProvider, as the RabbitMQ settings do.
 */
using FendaVia.Em2s;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Publication.MessageBus
{
	[DataContract(Name = "MessageBusProviderConfiguration", Namespace = Consts.DataContractNamespace)]
	[LocalizableDisplayName(typeof(PublicationMessageBusResouces), nameof(PublicationMessageBusResouces.Provider))]
	public abstract class MessageBusProviderConfiguration
	{
		public abstract MessageBusProvider CreateProvider();
	}
}
