// Stand-in for the AInAppPurchase plug-in's Zenmetor.Plugins.AInAppPurchase.PurchasePendingEventArgs: a purchase has
// gone to the store, and who asked for it.
using System;

namespace Zenmetor.Plugins.AInAppPurchase
{
	public class PurchasePendingEventArgs : EventArgs
	{
		public PurchasePendingEventArgs(ResponseOrigin origin)
		{
			ResponseOrigin = origin;
		}

		public ResponseOrigin ResponseOrigin { get; private set; }
	}
}
