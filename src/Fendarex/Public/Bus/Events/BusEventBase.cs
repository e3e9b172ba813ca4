/*
 * Base of the bus events, carrying an optional hierarchy node id.
 */
using System;

namespace Fendarex.Public.Bus.Events
{
	public class BusEventBase
	{
		public Guid? HierarchyId
		{
			get;
			set;
		}
	}
}
