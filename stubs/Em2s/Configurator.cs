// Stand-in for the platform's configurator (Lordetro.Em2s namespaces and
// FendaVia.Influx.Configuration): it keeps the registered objects and builders, runs the builders
// and describes the forms and the tree they declare.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;

namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity
{
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class ModuleDependencyAttribute(Type module) : Attribute
  {
    public Type Module { get; } = module;
  }
}

namespace Lordetro.Em2s.Configuration.Services.ConfigurationTree
{
  public class ConfigurationTreeNode
  {
    public Guid Id { get; init; } = Guid.NewGuid();
    public string Name { get; init; }
    public LocalizableString DisplayName { get; init; }
    public List<ConfigurationTreeNode> Children { get; } = [];
  }

  public class NodeContainerNode : ConfigurationTreeNode
  {
  }

  public class EntityContainerNode : ConfigurationTreeNode
  {
    public Type EntityType { get; init; }
    public bool IsHierarchical { get; init; }

    public static Builder Create<T>() => new() { EntityType = typeof(T) };

    public class Builder
    {
      internal Type EntityType;
      private bool isHierarchical;
      private LocalizableString displayName;
      private string name;

      public Builder WithEntityType(Type entityType) { EntityType = entityType; return this; }
      public Builder WithHierarchicalMode(bool isHierarchical) { this.isHierarchical = isHierarchical; return this; }
      public Builder WithDisplayName(LocalizableString displayName) { this.displayName = displayName; return this; }
      public Builder WithName(string name) { this.name = name; return this; }

      public EntityContainerNode Build() => new() { EntityType = EntityType, IsHierarchical = isHierarchical, DisplayName = displayName, Name = name };
    }
  }
}

namespace Lordetro.Em2s.Configuration.Services
{
  public interface IFormMetadataBuilder
  {
    void Configure(IFormMetadataService metadataService);
  }

  public interface IFormMetadataService
  {
    FormTypeMetadata<T> ForType<T>();
  }

  public class FormTypeMetadata<T>(List<string> members)
  {
    public FormTypeMetadata<T> Show(Expression<Func<T, object>> member)
    {
      var body = member.Body is UnaryExpression convert ? convert.Operand : member.Body;
      members.Add(((MemberExpression)body).Member.Name);
      return this;
    }
  }

  /// <summary>
  /// Keeps, for each type, the members its form shows, in order.
  /// </summary>
  public class FormMetadataService : IFormMetadataService
  {
    public Dictionary<Type, List<string>> Members { get; } = [];

    public FormTypeMetadata<T> ForType<T>()
    {
      if (!Members.TryGetValue(typeof(T), out var members))
        Members[typeof(T)] = members = [];
      return new FormTypeMetadata<T>(members);
    }
  }

  public interface IConfigurationTreeServiceBuilder
  {
    void Configure(IConfigurationTreeService treeService);
  }

  public interface IConfigurationTreeService
  {
    IReadOnlyList<ConfigurationTreeNode> Roots { get; }
    void AddNode(ConfigurationTreeNode node, Guid parentId);
  }

  /// <summary>
  /// The configurator's tree, holding the platform's "reports and publication" container.
  /// </summary>
  public class ConfigurationTreeService : IConfigurationTreeService
  {
    public const string ReportsAndPublicationNodeName = "ReportsAndPublication";

    public IReadOnlyList<ConfigurationTreeNode> Roots { get; } =
      [new NodeContainerNode { Name = ReportsAndPublicationNodeName, DisplayName = LocalizableString.FromResource(() => "Reports and publication") }];

    public void AddNode(ConfigurationTreeNode node, Guid parentId) => Find(Roots, parentId).Children.Add(node);

    private static ConfigurationTreeNode Find(IEnumerable<ConfigurationTreeNode> nodes, Guid id) =>
      nodes.Select(n => n.Id == id ? n : Find(n.Children, id)).FirstOrDefault(n => n is not null);
  }
}

namespace FendaVia.Influx.Configuration
{
  public static class ConfigurationTreeServiceExtensions
  {
    public static NodeContainerNode GetReportsAndPublicationNode(this IConfigurationTreeService treeService) =>
      treeService.Roots.OfType<NodeContainerNode>().First(n => n.Name == ConfigurationTreeService.ReportsAndPublicationNodeName);
  }
}

namespace Lordetro.Em2s.Application.Configurator
{
  public class ConfiguratorOptions
  {
    public List<Type> Objects { get; } = [];
    public List<Type> FormMetadataBuilders { get; } = [];
    public List<Type> TreeBuilders { get; } = [];

    public void RegisterObject<T>() => Objects.Add(typeof(T));
    public void RegisterConfiguratorFormMetadataBuilder<T>() where T : IFormMetadataBuilder, new() => FormMetadataBuilders.Add(typeof(T));
    public void RegisterConfiguratorTreeBuilder<T>() where T : IConfigurationTreeServiceBuilder, new() => TreeBuilders.Add(typeof(T));

    /// <summary>
    /// Runs every registered builder, then gives each registered object's form (its display name,
    /// then each shown member's, indented) and the tree (each node's display name, indented under
    /// its parent), one line each.
    /// </summary>
    public IEnumerable<string> Describe()
    {
      var forms = new FormMetadataService();
      var tree = new ConfigurationTreeService();
      foreach (var builder in FormMetadataBuilders)
        ((IFormMetadataBuilder)Activator.CreateInstance(builder)).Configure(forms);
      foreach (var builder in TreeBuilders)
        ((IConfigurationTreeServiceBuilder)Activator.CreateInstance(builder)).Configure(tree);

      foreach (var type in Objects)
      {
        yield return "Form: " + DisplayName(type);
        foreach (var member in forms.Members.GetValueOrDefault(type, []))
          yield return "  " + DisplayName(MemberOf(type, member));
      }
      yield return "Tree:";
      foreach (var line in Lines(tree.Roots, "  "))
        yield return line;
    }

    private static IEnumerable<string> Lines(IEnumerable<ConfigurationTreeNode> nodes, string indent) =>
      nodes.SelectMany(n => Lines(n.Children, indent + "  ").Prepend(indent + n.DisplayName));

    /// <summary>
    /// The property of that name, else the one serialized under it.
    /// </summary>
    private static MemberInfo MemberOf(Type type, string name) =>
      type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .OrderBy(p => p.Name != name)
        .First(p => p.GetCustomAttribute<DisplayNameAttribute>() is not null && (p.Name == name || p.GetCustomAttribute<DataMemberAttribute>()?.Name == name));

    private static string DisplayName(MemberInfo member) => member.GetCustomAttribute<DisplayNameAttribute>().DisplayName;
  }
}
