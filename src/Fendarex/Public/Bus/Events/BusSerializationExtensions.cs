using MassTransit;

namespace Fendarex.Public.Bus.Events
{
	/// <summary>
	/// The shared bus format: events travel as plain JSON bodies.
	/// </summary>
	public static class BusSerializationExtensions
	{
		public static void SetupBusSerialization(this IBusFactoryConfigurator configurator, bool isDefault)
		{
			configurator.UseRawJsonSerializer(isDefault: isDefault);
		}
	}
}
