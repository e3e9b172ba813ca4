/*
 * Holds the XML namespace shared by the data contracts of this publication. It also builds a trace
 * source from the name of this code's namespace.
 */
using FendaVia.Em2s;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Publication.MessageBus
{
	[ExcludeFromCodeCoverage]
	internal static class Consts
	{
		public const string DataContractNamespace = "http://schemas.fendavia.com/influx/1.0.0/messagebus";

		public static TraceSource CreateTraceSource()
		{
			return typeof(Consts).Namespace.Create();
		}
	}
}
