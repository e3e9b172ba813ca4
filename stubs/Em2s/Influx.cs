// Stand-in for the platform (FendaVia.Influx and its Lifecycle namespace): Influx entities and the
// module base class.
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;

namespace FendaVia.Influx
{
  public class InfluxEntity : EntityBase
  {
    /// <summary>
    /// The configurator's validation of the entity, run when it is saved.
    /// </summary>
    public void Validate(IConfigurationVersionObjectValidationContext context) => OnValidate(context);

    protected virtual void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
    }
  }

  public class EventType : InfluxEntity
  {
    public string Mnemonic { get; set; }
  }

  public static class InfluxEntityExtensions
  {
    public static string GetInfluxFullName(this EntityBase entity) => entity?.GetFullName();
  }
}

namespace FendaVia.Influx.Em2sExtensions.Lifecycle
{
  public abstract class InfluxModule
  {
    public virtual void Setup(ExecutionApplicationModuleSetup setup)
    {
    }

    public virtual void Starting(IExecutionApplicationModuleStartingContext context)
    {
    }

    public void Initialize(RuntimeInitializationContext context) => OnInitialize(context);

    protected virtual void OnInitialize(RuntimeInitializationContext context)
    {
    }
  }

  public class InfluxCoreModule : InfluxModule
  {
  }
}
