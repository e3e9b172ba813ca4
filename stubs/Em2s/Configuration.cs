// Stand-in for the platform (FendaVia.Em2s.Configuration): configuration attributes, collections
// and the validation context.
namespace FendaVia.Em2s.Configuration;

[AttributeUsage(AttributeTargets.Property)]
public class ConfigurationPersistableAttribute : Attribute
{
}

public class EntityCollection<T>
{
  public IList<T> Collection { get; } = new List<T>();
}

public interface IConfigurationVersionObjectValidationContext
{
  void AddWarning(string message);
}

/// <summary>
/// The configurator's validation of one saved object: it keeps the warnings.
/// </summary>
public class ConfigurationVersionObjectValidationContext : IConfigurationVersionObjectValidationContext
{
  public List<string> Warnings { get; } = [];

  public void AddWarning(string message) => Warnings.Add(message);
}
