/*
 * Declares subscriber registration by Guid, pushing of alarms, and a per-subscriber call that
 * returns alarms and clears a queue.
 */
using FendaVia.Em2s.Alarms;

namespace FendaVia.Influx.Publication.MessageBus;

public interface IAlarmCacheService
{
  void RegisterSubscriber(Guid subscriberId);
  void UnregisterSubscriber(Guid subscriberId);
  void Push(IAlarm alarm);
  IEnumerable<IAlarm> GetAlarmsAndClearQueue(Guid subscriberId);
}
