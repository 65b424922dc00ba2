// Stand-in for the AInAppPurchase plug-in's Zenmetor.Plugins.AInAppPurchase.AInAppPurchase (the store's billing):
// there is no store here and nothing is ever paid. A purchase request ends failed (PurchaseFailed, "BillingUnavailable")
// on the next frame, a store items query answers Failed with no items, and nothing is owned.
// AnswerPaidForTests is for a test's own call only: the game and the start never set it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Plugins.AInAppPurchase
{
	public static class AInAppPurchase
	{
		public static event EventHandler<PurchasePendingEventArgs> PurchasePending;
		public static event EventHandler<ReceiptReceivedEventArgs> ReceiptReceived;
		public static event EventHandler<ReceiptReceivedEventArgs> PurchaseFailed;
#pragma warning disable 67 // a purchase here ends failed, never cancelled
		public static event EventHandler<ReceiptReceivedEventArgs> PurchaseCancelled;
#pragma warning restore 67
		public static event EventHandler<StoreItemsReceivedEventArgs> StoreItemsReceived;

		/// <summary>Only a test sets this: while it is true a purchase request is answered as paid (a receipt).
		/// False by default; nothing in the game or the start sets it.</summary>
		public static bool AnswerPaidForTests;

		/// <summary>The store's id of the player: nobody is signed in to a store here.</summary>
		public static string UserID { get { return string.Empty; } }

		public static void Init(InAppPurchaseProperties properties)
		{
		}

		public static void QueryStoreItems(List<string> skus)
		{
			StoreAnswer.Later(() => Raise(StoreItemsReceived, new StoreItemsReceivedEventArgs(ResponseStatus.Failed, new ItemDescription[0])));
		}

		/// <summary>Asks for the items the player owns: nothing is owned, so no receipt comes.</summary>
		public static void QueryOwnedItems()
		{
		}

		public static void RequestPurchase(string sku, ItemType type)
		{
			Debug.Log("AInAppPurchase: purchase requested: " + sku);
			bool paid = AnswerPaidForTests;
			StoreAnswer.Later(() =>
			{
				Raise(PurchasePending, new PurchasePendingEventArgs(ResponseOrigin.Manual));
				if (paid)
					Raise(ReceiptReceived, new ReceiptReceivedEventArgs(sku, new Receipt(sku, type), null));
				else
					Raise(PurchaseFailed, new ReceiptReceivedEventArgs(sku, null, "BillingUnavailable"));
			});
		}

		static void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
		{
			if (handler != null)
				handler(null, args);
		}
	}
}
