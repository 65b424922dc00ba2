// Stand-in for the GWallet plug-in's subscription call: there is no wallet service to subscribe with; written to the log.
using UnityEngine;

public static class GWallet
{
	public static void Subscribe(string ordersJson, string userId)
	{
		Debug.Log("GWallet: subscription not available");
	}
}
