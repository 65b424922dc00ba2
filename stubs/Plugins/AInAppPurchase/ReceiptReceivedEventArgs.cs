// Stand-in for the AInAppPurchase plug-in's Zenmetor.Plugins.AInAppPurchase.ReceiptReceivedEventArgs: how a purchase
// request ended: its item, the receipt if paid, or the error.
using System;

namespace Zenmetor.Plugins.AInAppPurchase
{
	public class ReceiptReceivedEventArgs : EventArgs
	{
		public ReceiptReceivedEventArgs(string sku, Receipt receipt, string error)
		{
			Sku = sku;
			Receipt = receipt;
			Error = error;
		}

		public string Sku { get; private set; }
		public Receipt Receipt { get; private set; }
		public string Error { get; private set; }

		/// <summary>Whether this answers a query of owned items rather than a purchase request.</summary>
		public bool IsQueried { get; private set; }
	}
}
