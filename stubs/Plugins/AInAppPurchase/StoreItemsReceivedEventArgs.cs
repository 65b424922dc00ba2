// Stand-in for the AInAppPurchase plug-in's Zenmetor.Plugins.AInAppPurchase.StoreItemsReceivedEventArgs: the store's
// answer to a query of its items.
using System;
using System.Collections.Generic;

namespace Zenmetor.Plugins.AInAppPurchase
{
	public class StoreItemsReceivedEventArgs : EventArgs
	{
		public StoreItemsReceivedEventArgs(ResponseStatus status, IList<ItemDescription> items)
		{
			Status = status;
			Items = items;
		}

		public ResponseStatus Status { get; private set; }
		public IList<ItemDescription> Items { get; private set; }
	}
}
