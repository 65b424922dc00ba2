// Stand-in for the Zenmetor framework's Zenmetor.Kontagent.Kontagent analytics session: sessions and revenue are
// written to the log; there is no user id.
using UnityEngine;

namespace Zenmetor.Kontagent
{
	public static class Kontagent
	{
		public static void StartSession(string apiKey)
		{
			Debug.Log("Kontagent: session start");
		}

		public static void StopSession()
		{
			Debug.Log("Kontagent: session stop");
		}

		public static string GetUserID()
		{
			return string.Empty;
		}

		public static void RevenueTracking(int amountInCents)
		{
			Debug.Log("Kontagent: revenue " + amountInCents);
		}
	}
}
