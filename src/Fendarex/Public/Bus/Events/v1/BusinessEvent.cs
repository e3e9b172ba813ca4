/*
 * Business event sent on the bus. EventType holds either a standard type's name or the type's
 * mnemonic. Status is the bus enum, while StatusName carries the source status name. Unlike Alarm,
 * EndTime here is not nullable.
 */
using System;

namespace Fendarex.Public.Bus.Events.v1
{
	public class BusinessEvent : BusEventBase
	{
		public string EventType
		{
			get;
			set;
		}

		public string EventTypeName
		{
			get;
			set;
		}

		public string EventCategory
		{
			get;
			set;
		}

		public string EventName
		{
			get;
			set;
		}

		public string EntityName
		{
			get;
			set;
		}

		public string Severity
		{
			get;
			set;
		}

		public BusinessEventStatus Status
		{
			get;
			set;
		}

		public string StatusName
		{
			get;
			set;
		}

		public DateTime DetectedTime
		{
			get;
			set;
		}

		public DateTime StartTime
		{
			get;
			set;
		}

		public DateTime EndTime
		{
			get;
			set;
		}

		public double Quantification
		{
			get;
			set;
		}

		public string QuantificationUnit
		{
			get;
			set;
		}
	}
}
