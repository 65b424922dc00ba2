// Stand-in for the AInAppPurchase plug-in's outcome of a store query.
namespace Zenmetor.Plugins.AInAppPurchase
{
	public enum ResponseStatus
	{
		Successful,
		Failed,
	}
}
