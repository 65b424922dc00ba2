// Stand-in for the PlayHaven plug-in's interface: there is no PlayHaven service here, so no content is shown and no
// purchase is ever initiated from it.
using System;
using UnityEngine;

public static class PlayHavenInterface
{
#pragma warning disable 67
	public static event Action<string> OnPurchaseInitiated;
#pragma warning restore 67

	public static void Init(string token, string secret)
	{
	}

	public static void StartPublisherContentRequestWithPreload(string placement, bool showsOverlayImmediately, bool preload)
	{
		Debug.Log("PlayHaven: no content for " + placement);
	}
}
