// Stand-in for the VideoAds plug-in's award notice: the rewards granted for watched videos and their sum.
using System;
using System.Collections.Generic;

public class VideoAdsAwardEventArgs : EventArgs
{
	public IList<VideoAdsReward> Rewards { get; private set; }
	public int Sum { get; private set; }
}
