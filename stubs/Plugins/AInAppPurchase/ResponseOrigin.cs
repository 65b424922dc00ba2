// Stand-in for the AInAppPurchase plug-in's origins of a store answer (here always the player's own request).
namespace Zenmetor.Plugins.AInAppPurchase
{
	public enum ResponseOrigin
	{
		Manual,
	}
}
