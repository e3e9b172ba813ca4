/*
 * Alarm event sent on the bus. It carries tag and name, start time, optional end and acknowledge
 * times, the acknowledging user and the entity's name.
 */
using System;

namespace Fendarex.Public.Bus.Events.v1
{
	public class Alarm : BusEventBase
	{
		public string Tag
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public DateTime StartTime
		{
			get;
			set;
		}

		public DateTime? EndTime
		{
			get;
			set;
		}

		public string Entity
		{
			get;
			set;
		}

		public DateTime? AcknowledgeTime
		{
			get;
			set;
		}

		public string AcknowledgeUserName
		{
			get;
			set;
		}
	}
}
