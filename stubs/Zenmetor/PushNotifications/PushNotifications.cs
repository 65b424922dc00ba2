// Stand-in for the Zenmetor framework's Zenmetor.PushNotifications.PushNotifications: local notifications to
// schedule. There is no device to show them: scheduling only writes the notification to the log.
using System;
using UnityEngine;

namespace Zenmetor.PushNotifications
{
	public class PushNotifications
	{
		public interface ILocalNotification
		{
			string alertBody { get; set; }
			DateTime fireDate { get; set; }
			int applicationIconBadgeNumber { get; set; }
		}

		static readonly PushNotifications instance = new PushNotifications();

		public static PushNotifications GetInstance()
		{
			return instance;
		}

		public void ScheduleLocalNotification(ILocalNotification notification)
		{
			Debug.Log("PushNotifications: not scheduled (no device): " + notification.alertBody + " at " + notification.fireDate);
		}
	}
}
