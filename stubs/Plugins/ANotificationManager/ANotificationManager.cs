// Stand-in for the ANotificationManager plug-in (Android local notifications): there is no device to notify, so
// scheduling only writes the notification to the log.
using UnityEngine;

public static class ANotificationManager
{
	static bool enabled = true;

	public static void Init(string senderId)
	{
	}

	public static void SetEnabled(bool value)
	{
		enabled = value;
	}

	public static void ScheduleNotificationSecFromNow(int seconds, string message, string sound)
	{
		if (enabled)
			Debug.Log("ANotificationManager: not scheduled (no device): " + message + " in " + seconds + " s");
	}

	public static void ClearActiveNotifications()
	{
	}

	public static void ClearScheduledNotifications()
	{
	}
}
