// Stand-in for the AInAppPurchase plug-in's kinds of store item: a consumable is an inventory item that is used up.
using System;

namespace Zenmetor.Plugins.AInAppPurchase
{
	[Flags]
	public enum ItemType
	{
		Inventory = 1,
		Consumable = Inventory | 2,
		Subscription = 4,
	}
}
