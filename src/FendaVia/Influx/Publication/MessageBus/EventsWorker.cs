/*
 * Publishes bus events for changed business events. Load subscribes to the event change listener,
 * and every change is queued. Process is an iterator. When enumerated, it dequeues each item,
 * reloads the event by id and yields a BusinessEvent only if the event is found and its status
 * maps to a bus status. Unload removes the handler.
 */
using System.Collections.Concurrent;
using FendaVia.Influx.Events;
using System.Collections.Generic;
using System.Linq;
using Fendarex.Public.Bus.Events.v1;
using Fendarex.Public.Bus.Events;

namespace FendaVia.Influx.Publication.MessageBus
{
	public class EventsWorker : WorkerBase
	{
		/// <summary>
		/// A concurrent queue lets the change handler enqueue and Process dequeue without a lock.
		/// It keeps duplicates, so an event changed twice is reloaded and published twice, each
		/// time with its current state.
		/// </summary>
		private readonly ConcurrentQueue<IEventPersistenceInfo> queue = new ConcurrentQueue<IEventPersistenceInfo>();

		public EventsWorker(WorkerContext context) : base(context)
		{
		}

		public override void Load()
		{
			this.Context.EventChangeListenerService.EventChanged += this.EventChangeListenerService_EventChanged;
		}

		public override void Unload()
		{
			this.Context.EventChangeListenerService.EventChanged -= this.EventChangeListenerService_EventChanged;
		}

		public override IEnumerable<BusEventBase> Process()
		{
			// Items enqueued while this loop runs are drained in the same pass.
			while (this.queue.TryDequeue(out var eventInfo))
			{
				// Reloading by id publishes the event's state at processing time rather than at
				// change time. An id the manager no longer returns is skipped.
				var evt = this.Context.EventManager.Get(new EventQuery { Id = eventInfo.Id }).FirstOrDefault();
				if (evt is not null)
				{
					// Standard types are tagged with the enum value's name, and other types with
					// the event type's mnemonic.
					var tag = evt.Definition.StandardEventType.HasValue ? evt.Definition.StandardEventType.ToString() : evt.Definition.EventType.Mnemonic;

					var entity = evt.Entity;

					var hierarchyNode = this.Context.HierarchyServiceLookup.GetAttachedNode(entity);

					// An event whose status is not one of the five mapped ones is not published.
					var status = this.ConvertStatus(evt.Status);
					if (status.HasValue)
					{
						yield return new BusinessEvent
						{
							HierarchyId = hierarchyNode?.Id,
							EventType = tag,
							EventTypeName = evt.Definition.EventType.Name,
							EventCategory = evt.Definition.Category.ToString(),
							EventName = evt.Definition.Name,
							EntityName = entity.GetFullName(),
							Severity = evt.Severity.ToString(),
							Status = status.Value,
							StatusName = evt.Status.Name,
							DetectedTime = evt.DetectedTime,
							StartTime = evt.StartTime,
							EndTime = evt.EndTime,
							Quantification = evt.Quantification,
							QuantificationUnit = evt.Definition.QuantificationUnit?.ToString(),
						};
					}
				}
			}
		}

		private void EventChangeListenerService_EventChanged(object sender, EventChangeArg e)
		{
			this.queue.Enqueue(e.Event);
		}

		private BusinessEventStatus? ConvertStatus(EventStatus status)
		{
			if (status == EventStatus.New)
			{
				return BusinessEventStatus.New;
			}
			if (status == EventStatus.Confirmed)
			{
				return BusinessEventStatus.Confirmed;
			}
			if (status == EventStatus.Rejected)
			{
				return BusinessEventStatus.Rejected;
			}
			if (status == EventStatus.Closed)
			{
				return BusinessEventStatus.Closed;
			}
			if (status == EventStatus.Over)
			{
				return BusinessEventStatus.Over;
			}

			// For BusinessEventStatus? the default is null, not the enum's zero value, so Process
			// drops any status that reaches this line.
			return default;
		}
	}
}
