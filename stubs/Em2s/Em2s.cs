// Stand-in for the platform (FendaVia.Em2s): its base types and helpers, with only the members
// the module calls.
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;

namespace FendaVia.Em2s;

public static class ValidationHelper
{
  public static void IsNotNull(object value, string name = null)
  {
    if (value is null)
      throw new ArgumentNullException(name);
  }
}

public class EntityBase
{
  public Guid Id { get; set; } = Guid.NewGuid();
  public string Name { get; set; }
  public EntityBase Parent { get; set; }

  public EntityBase GetRoot() => Parent is null ? this : Parent.GetRoot();

  public string GetFullName() => Parent is null ? Name : Parent.GetFullName() + "." + Name;
}

public interface IEntityStore
{
  IEnumerable<EntityBase> Entities { get; }
  T GetService<T>();
}

/// <summary>
/// A display name read from a resource class's static property.
/// </summary>
public class LocalizableDisplayNameAttribute : DisplayNameAttribute
{
  private readonly Type resourceType;
  private readonly string resourceName;

  public LocalizableDisplayNameAttribute(Type resourceType, string resourceName)
  {
    this.resourceType = resourceType;
    this.resourceName = resourceName;
  }

  public override string DisplayName =>
    (string)resourceType.GetProperty(resourceName, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(null);
}

public class LocalizableString
{
  private readonly Func<string> resource;

  private LocalizableString(Func<string> resource) => this.resource = resource;

  public static LocalizableString FromResource(Func<string> resource) => new(resource);

  public override string ToString() => resource();
}

public static class StringHelper
{
  public static string FormatCurrentCulture(string format, params object[] args) => string.Format(CultureInfo.CurrentCulture, format, args);
}

/// <summary>
/// Trace sources named after their namespace; warnings and errors go to standard error.
/// </summary>
public static class TraceExtensions
{
  public static TraceSource Create(this string name) => new(name, SourceLevels.Warning) { Listeners = { new ConsoleTraceListener(true) } };

  public static void TraceVerbose(this TraceSource source, string message) => source.TraceEvent(TraceEventType.Verbose, 0, message);

  public static void TraceException(this TraceSource source, Exception exception) => source.TraceEvent(TraceEventType.Error, 0, exception.ToString());
}
