// Stand-in for the older store interface Zenmetor.Plugins.AInAppPurchase.IAP: there is no store here; products are
// never validated and no transaction is processed.
using UnityEngine;

namespace Zenmetor.Plugins.AInAppPurchase
{
	public static class IAP
	{
		public static void ValidateProducts(string[] productIds)
		{
			Debug.Log("IAP: no store to validate products");
		}

		public static void StartProcessing()
		{
		}

		public static void FinalizeTransaction(string productId)
		{
		}
	}
}
