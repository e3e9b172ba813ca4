// Stand-in for the platform (FendaVia.Influx.Hierarchies): hierarchy nodes and an in-memory
// hierarchy service keeping each entity's node view in the default hierarchy.
namespace FendaVia.Influx.Hierarchies;

public static class StandardHierarchies
{
  public static readonly Guid Default = Guid.Parse("d3f1c0de-0000-4000-8000-000000000001");
}

public class HierarchyNode
{
  public Guid Id { get; } = Guid.NewGuid();
}

public record HierarchyPathNode(HierarchyNode Node, bool Selectable);

/// <summary>
/// One path from the top of the hierarchy down to the node.
/// </summary>
public record HierarchyPath(params IReadOnlyList<HierarchyPathNode> Nodes);

public class HierarchyNodeView
{
  private readonly IReadOnlyList<HierarchyPath> paths;

  public HierarchyNodeView(params IReadOnlyList<HierarchyPath> paths) => this.paths = paths;

  public IReadOnlyList<HierarchyPath> GetAncestors() => paths;
}

public interface IHierarchyService
{
  HierarchyNodeView GetNode(Guid hierarchy, Guid entityId);
}

public class HierarchyService : IHierarchyService
{
  /// <summary>
  /// The node view of each entity attached to the default hierarchy, by entity id.
  /// </summary>
  public Dictionary<Guid, HierarchyNodeView> Nodes { get; } = [];

  public HierarchyNodeView GetNode(Guid hierarchy, Guid entityId) =>
    hierarchy == StandardHierarchies.Default ? Nodes.GetValueOrDefault(entityId) : null;

  /// <summary>
  /// Gives the entity a selectable node of its own at the top of the default hierarchy.
  /// </summary>
  public HierarchyNode Attach(Guid entityId)
  {
    var node = new HierarchyNode();
    Nodes[entityId] = new HierarchyNodeView(new HierarchyPath(new HierarchyPathNode(node, true)));
    return node;
  }
}
