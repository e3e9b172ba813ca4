/*
 * Resolves the hierarchy node an entity is attached to; callers here allow a null result.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx.Publication.MessageBus;

public interface IHierarchyServiceLookup
{
  HierarchyNode GetAttachedNode(EntityBase entity);
}
