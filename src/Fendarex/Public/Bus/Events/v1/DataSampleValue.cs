/*
 * One measured value sent on the bus: measure tag and name, timestamp, value and a validity flag.
 */
using System;

namespace Fendarex.Public.Bus.Events.v1
{
	public class DataSampleValue : BusEventBase
	{
		public string MeasureTag
		{
			get;
			set;
		}

		public string MeasureName
		{
			get;
			set;
		}

		public DateTime Time
		{
			get;
			set;
		}

		public double Value
		{
			get;
			set;
		}

		public bool IsValid
		{
			get;
			set;
		}
	}
}
