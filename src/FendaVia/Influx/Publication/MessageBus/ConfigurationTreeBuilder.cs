/*
 * Adds one node for message bus publications under the reports and publication node of the
 * configuration tree. The node holds MessageBusPublication entities in a flat list, not a
 * hierarchy. It takes both its display name and its name from the same resource entry.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Configuration;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;

namespace FendaVia.Influx.Publication.MessageBus
{
	public class ConfigurationTreeBuilder : IConfigurationTreeServiceBuilder
	{
		public void Configure(IConfigurationTreeService treeService)
		{
			ValidationHelper.IsNotNull(treeService);
			NodeContainerNode reportsAndPublicationNode = treeService.GetReportsAndPublicationNode();
			EntityContainerNode newBusPublicationNode = EntityContainerNode
				.Create<MessageBusPublication>()
				.WithEntityType(typeof(MessageBusPublication))
				.WithHierarchicalMode(isHierarchical: false)
				.WithDisplayName(LocalizableString.FromResource(() => PublicationMessageBusResouces.BusPublicationNode))
				.WithName(PublicationMessageBusResouces.BusPublicationNode)
				.Build();
			treeService.AddNode(newBusPublicationNode, reportsAndPublicationNode.Id);
		}
	}
}
