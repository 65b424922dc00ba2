// Stand-in for the AInAppPurchase plug-in's Zenmetor.Plugins.AInAppPurchase.ItemDescription: an item the store sells.
namespace Zenmetor.Plugins.AInAppPurchase
{
	public class ItemDescription
	{
		public string SKU { get; set; }
	}
}
