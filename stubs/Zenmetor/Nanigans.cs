// Stand-in for the Zenmetor framework's Zenmetor.Nanigans ad-attribution tracker: calls are written to the log.
using UnityEngine;

namespace Zenmetor
{
	public static class Nanigans
	{
		public static void Init(string appId)
		{
			Debug.Log("Nanigans: init");
		}

		public static void TrackPurchase(string productId, uint amountInCents)
		{
			Debug.Log("Nanigans: purchase " + productId + " " + amountInCents);
		}
	}
}
