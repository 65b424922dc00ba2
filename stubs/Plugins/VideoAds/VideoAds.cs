// Stand-in for the VideoAds plug-in (rewarded video networks): there is no video network here, so no video plays and
// VideoAdsAwarded is never raised.
using System;
using UnityEngine;

public static class VideoAds
{
#pragma warning disable 67
	public static event EventHandler<VideoAdsAwardEventArgs> VideoAdsAwarded;
#pragma warning restore 67

	public static void Init(GameObject receiver)
	{
	}
}
