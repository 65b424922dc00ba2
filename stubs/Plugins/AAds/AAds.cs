// Stand-in for the AAds plug-in's interstitial networks (PlayHaven, ChartBoost, Tapjoy): there is no ad network here,
// so nothing is shown, no offer wall opens and no points are ever earned; requests are written to the log.
using UnityEngine;

public static class AAds
{
	public static void Init(GameObject receiver)
	{
	}

	public static class PlayHaven
	{
		public static void Init(string receiverName)
		{
		}

		public static void Show(string placement)
		{
			Debug.Log("AAds.PlayHaven: nothing to show for " + placement);
		}
	}

	public static class ChartBoost
	{
		public static void Init()
		{
		}

		public static void Show(string location)
		{
			Debug.Log("AAds.ChartBoost: nothing to show for " + location);
		}
	}

	public static class Tapjoy
	{
		public static void Init(string receiverName, string bannerSize)
		{
		}

		/// <summary>Whether the Tapjoy offer wall is up: never.</summary>
		public static bool IsAvailable()
		{
			return false;
		}

		/// <summary>Asks for the points earned on the offer wall: there are none, so none are sent.</summary>
		public static void GetPoints()
		{
		}

		public static void ClearPoints()
		{
		}

		public static void ActionComplete(string actionId)
		{
			Debug.Log("AAds.Tapjoy: action " + actionId);
		}
	}
}
