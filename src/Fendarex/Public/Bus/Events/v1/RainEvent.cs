/*
 * Rain event sent on the bus, with start time, optional end time, return period, accumulation,
 * intensity and the dry period before it.
 */
using System;

namespace Fendarex.Public.Bus.Events.v1
{
	public class RainEvent : BusEventBase
	{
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

		public string ReturnPeriod
		{
			get;
			set;
		}

		public double? Accumulation
		{
			get;
			set;
		}

		public double? Intensity
		{
			get;
			set;
		}

		public TimeSpan? DryPeriodBeforeRainEvent
		{
			get;
			set;
		}
	}
}
