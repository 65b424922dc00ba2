// Stand-in for the AStats plug-in (Flurry, Kontagent, Nanigans and MobileAppTracking analytics): every event is
// written to the log, nothing is sent.
using UnityEngine;

public static class AStats
{
	static void Write(string service, string text, string[] data)
	{
		Debug.Log("AStats." + service + ": " + text + (data != null && data.Length > 0 ? " [" + string.Join(", ", data) + "]" : string.Empty));
	}

	public static void Init()
	{
	}

	public static class Flurry
	{
		public static void StartSession()
		{
			Write("Flurry", "session start", null);
		}

		public static void EndSession()
		{
			Write("Flurry", "session end", null);
		}

		public static void LogEvent(string name, string[] data)
		{
			Write("Flurry", name, data);
		}
	}

	public static class Kontagent
	{
		public static void LogEvent(string name)
		{
			Write("Kontagent", name, null);
		}

		public static void LogEvent(string name, string[] data)
		{
			Write("Kontagent", name, data);
		}
	}

	public static class Nanigans
	{
		public static void Init(string appId)
		{
		}

		public static void LogEvent(string name, string data)
		{
			Write("Nanigans", name, string.IsNullOrEmpty(data) ? null : new[] { data });
		}

		public static void TrackRevenue(string productId, double price)
		{
			Write("Nanigans", "revenue " + productId + " " + price, null);
		}
	}

	public static class MobileAppTracking
	{
		public static void Init()
		{
		}

		public static void TrackAction(string name)
		{
			Write("MobileAppTracking", name, null);
		}
	}
}
