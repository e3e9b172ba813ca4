using FendaVia.Em2s.Alarms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Publication.MessageBus
{
	/// <summary>
	/// Each subscriber gets its own queue of alarms; one push is copied to every registered queue.
	/// </summary>
	public class AlarmCacheService : IAlarmCacheService
	{
		private class CacheItem
		{
			public List<IAlarm> Alarms { get; } = new List<IAlarm>();
		}

		private readonly Dictionary<Guid, CacheItem> cache = new Dictionary<Guid, CacheItem>();

		/// <summary>
		/// Throws when the id is already registered, so each subscriber must register once until it
		/// unregisters.
		/// </summary>
		public void RegisterSubscriber(Guid subscriberId)
		{
			lock (this.cache)
			{
				if (this.cache.ContainsKey(subscriberId))
				{
					throw new InvalidOperationException($"Subscriber {subscriberId} already registered.");
				}
				this.cache.Add(subscriberId, new CacheItem());
			}
		}

		/// <summary>
		/// Drops the subscriber's queue, so alarms pushed after it are not kept for it.
		/// </summary>
		public void UnregisterSubscriber(Guid subscriberId)
		{
			lock (this.cache)
			{
				this.cache.Remove(subscriberId);
			}
		}

		/// <summary>
		/// Alarms pushed before any subscriber registers are dropped.
		/// </summary>
		public void Push(IAlarm alarm)
		{
			lock (this.cache)
			{
				foreach (var c in this.cache)
				{
					c.Value.Alarms.Add(alarm);
				}
			}
		}

		/// <summary>
		/// Returns a snapshot and empties the queue under the same lock, so no alarm is lost or
		/// returned twice.
		/// </summary>
		public IEnumerable<IAlarm> GetAlarmsAndClearQueue(Guid subscriberId)
		{
			lock (this.cache)
			{
				if (!this.cache.TryGetValue(subscriberId, out var item))
				{
					throw new InvalidOperationException($"Invalid subscriber {subscriberId}");
				}

				var alarms = item.Alarms.ToList();
				item.Alarms.Clear();

				return alarms;
			}
		}
	}
}
