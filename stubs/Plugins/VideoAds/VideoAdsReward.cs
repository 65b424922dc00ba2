// Stand-in for the VideoAds plug-in's reward: which network granted how much of which currency.
public class VideoAdsReward
{
	public string Network { get; set; }
	public string Currency { get; set; }
	public int Amount { get; set; }
}
