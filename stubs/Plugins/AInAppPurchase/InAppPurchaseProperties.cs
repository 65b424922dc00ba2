// Stand-in for the AInAppPurchase plug-in's settings given to Init.
namespace Zenmetor.Plugins.AInAppPurchase
{
	public class InAppPurchaseProperties
	{
		public bool MobileAppTrackingRevenueTracking { get; set; }
	}
}
