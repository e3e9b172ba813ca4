/*
 * Finds the hierarchy node attached to an entity. The lookup starts with the entity returned by
 * GetRoot and then tries its parents until the default hierarchy has a node. From that node's
 * first ancestor path it returns the last selectable node. The result is null when nothing
 * matches.
 */
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx.Publication.MessageBus
{
	public class HierarchyServiceLookup : IHierarchyServiceLookup
	{
		private readonly IHierarchyService hierarchyService;

		public HierarchyServiceLookup(IHierarchyService hierarchyService)
		{
			ValidationHelper.IsNotNull(hierarchyService, nameof(hierarchyService));

			this.hierarchyService = hierarchyService;
		}

		public HierarchyNode GetAttachedNode(EntityBase entity)
		{
			ValidationHelper.IsNotNull(entity, nameof(entity));

			var root = this.FindFirstNode(entity.GetRoot());
			if (root is not null)
			{
				var firstPath = root.GetAncestors();

				if (firstPath.Count > 0)
				{
					// LastOrDefault picks the selectable node nearest the end of the path. If none
					// is selectable the result is null.
					return firstPath[0].Nodes.LastOrDefault(n => n.Selectable)?.Node;
				}
			}

			return null;
		}

		/// <summary>
		/// The recursion makes one service lookup per level. It stops at the first match or at an
		/// entity with no parent.
		/// </summary>
		private HierarchyNodeView FindFirstNode(EntityBase entity)
		{
			var node = this.hierarchyService.GetNode(StandardHierarchies.Default, entity.Id);
			if (node is not null)
			{
				return node;
			}

			if (entity.Parent is not null)
			{
				return this.FindFirstNode(entity.Parent);
			}

			return null;
		}
	}
}
