/*
 * Forwards each alarm it is told about, whether raised, ended or acknowledged, to the alarm cache
 * service, which adds it to every registered subscriber's queue; the acknowledging user name is
 * not passed on.
 */
using FendaVia.Em2s.Alarms;

namespace FendaVia.Influx.Publication.MessageBus
{
	public sealed class AlarmListener : IAlarmListener
	{
		private readonly IAlarmCacheService alarmCacheService;

		public AlarmListener(IAlarmCacheService alarmCacheService)
		{
			this.alarmCacheService = alarmCacheService;
		}

		public void Acknowledge(AlarmSample sample, string userName)
		{
			this.Push(sample.Alarm);
		}

		public void End(IAlarm alarm)
		{
			this.PushNotification(alarm);
		}

		public void Raise(IAlarm alarm)
		{
			this.PushNotification(alarm);
		}

		private void PushNotification(IAlarm alarm)
		{
			this.Push(alarm);
		}

		private void Push(IAlarm alarm)
		{
			this.alarmCacheService.Push(alarm);
		}
	}
}
