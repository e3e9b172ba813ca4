/*
 * RabbitMQ connection settings for a message bus publication: host, virtual host, user name and
 * password, all serialized and persisted with the publication. Host and VirtualHost are required.
 * CreateProvider hands this settings object to a new RabbitMQProvider.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Publication.MessageBus
{
	[DataContract(Name = "RabbitMQProviderConfiguration", Namespace = Consts.DataContractNamespace)]
	[LocalizableDisplayName(typeof(PublicationMessageBusResouces), nameof(PublicationMessageBusResouces.RabbitMQProvider))]
	public class RabbitMQProviderConfiguration : MessageBusProviderConfiguration
	{
		/// <summary>
		/// Defaults point at a broker on the local machine, with the root virtual host and
		/// RabbitMQ's built-in guest account. Data contract deserialization does not run
		/// constructors, so these defaults apply only to objects created with new.
		/// </summary>
		public RabbitMQProviderConfiguration()
		{
			this.Host = "localhost";
			this.VirtualHost = "/";
			this.UserName = "guest";
			this.Password = "guest";
		}

		[DataMember]
		[LocalizableDisplayName(typeof(PublicationMessageBusResouces), nameof(PublicationMessageBusResouces.Host))]
		[ConfigurationPersistable]
		[Required]
		public string Host { get; set; }

		[DataMember]
		[LocalizableDisplayName(typeof(PublicationMessageBusResouces), nameof(PublicationMessageBusResouces.VirtualHost))]
		[ConfigurationPersistable]
		[Required]
		public string VirtualHost { get; set; }

		[DataMember]
		[LocalizableDisplayName(typeof(PublicationMessageBusResouces), nameof(PublicationMessageBusResouces.UserName))]
		[ConfigurationPersistable]
		public string UserName { get; set; }

		[DataMember]
		[LocalizableDisplayName(typeof(PublicationMessageBusResouces), nameof(PublicationMessageBusResouces.Password))]
		[ConfigurationPersistable]
		public string Password { get; set; }

		public override MessageBusProvider CreateProvider()
		{
			return new RabbitMQProvider(this);
		}
	}
}
