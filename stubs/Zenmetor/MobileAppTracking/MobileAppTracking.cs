// Stand-in for the Zenmetor framework's Zenmetor.MobileAppTracking.MobileAppTracking: purchases are written to the log.
using UnityEngine;

namespace Zenmetor.MobileAppTracking
{
	public static class MobileAppTracking
	{
		public static void TrackSuccessfulPurchase(string productId, string transactionId, string receipt)
		{
			Debug.Log("MobileAppTracking: purchase " + productId + " " + transactionId);
		}
	}
}
