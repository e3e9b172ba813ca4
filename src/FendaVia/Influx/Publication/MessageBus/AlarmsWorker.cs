/*
 * Turns alarms queued in the alarm cache into bus Alarm events for one publication. Process drains
 * this publication's queue, asks the alarm manager for samples of those alarms and maps each
 * sample to an event. Load must run before Process, because the cache service throws for an id
 * that is not registered.
 */
using Fendarex.Public.Bus.Events;
using Fendarex.Public.Bus.Events.v1;
using FendaVia.Em2s.Alarms;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Publication.MessageBus
{
	/// <summary>
	/// Registers the publication id as subscriber on load and unregisters it on unload, so one loaded
	/// worker per publication id is allowed.
	/// </summary>
	public class AlarmsWorker : WorkerBase
	{
		public AlarmsWorker(WorkerContext context) : base(context)
		{
		}

		public override void Load()
		{
			this.Context.AlarmCacheService.RegisterSubscriber(this.Context.Publication.Id);
		}

		public override void Unload()
		{
			this.Context.AlarmCacheService.UnregisterSubscriber(this.Context.Publication.Id);
		}

		/// <summary>
		/// Process is an iterator, so the queue is read and cleared only when the caller starts
		/// enumerating, not when Process is called.
		/// </summary>
		public override IEnumerable<BusEventBase> Process()
		{
			// The queue is emptied before the lookup, so alarms pushed while this runs wait for
			// the next pass.
			var alarms = this.Context.AlarmCacheService.GetAlarmsAndClearQueue(this.Context.Publication.Id).ToList();

			var query = new AlarmSampleQuery();
			foreach (var alarm in alarms)
			{
				query.Alarms.Add(alarm);
			}
			var values = this.Context.AlarmManager.Get(query);

			foreach (var value in values)
			{
				// A sample without an entity gets a null HierarchyId and a null Entity.
				Hierarchies.HierarchyNode hierarchyNode = null;
				if (value.Entity is not null)
				{
					hierarchyNode = this.Context.HierarchyServiceLookup.GetAttachedNode(value.Entity);
				}

				yield return new Alarm
				{
					HierarchyId = hierarchyNode?.Id,
					Tag = value.Alarm.Mnemonic,
					Name = value.Alarm.Name,
					StartTime = value.StartTime,
					EndTime = value.EndTime,
					Entity = value.Entity?.GetInfluxFullName(),
					AcknowledgeTime = value.AcknowledgeTime,
					AcknowledgeUserName = value.AcknowledgeUserName
				};
			}
		}
	}
}
