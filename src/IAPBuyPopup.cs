/*
 * Shows a "Please wait..." popup while a consumable purchase runs, and closes it when the purchase
 * ends. The popup subscribes to the purchase events when it activates and unsubscribes when it
 * deactivates. Init then either starts the purchase directly or first asks for confirmation in a
 * native alert, which answers through InGameConfirmationResult. Each handler compares the event
 * SKU with the item's trimmed, lowercased product id. Only a matching event closes the popup,
 * while failure and cancel analytics are logged for every event.
 */
using UnityEngine;
using System;
using Zenmetor.Localization;
using Zenmetor.Plugins.AInAppPurchase;
using Zenmetor.SoundManager;

/// <summary>
/// Dummy popup for transitioning between the shop and the actual
/// IAP purchase dialog.
/// </summary>
public class IAPBuyPopup : NUIPopup
{

	/// <summary>
	/// Set by Init and read by every handler and the confirmation callback, so Init must be called
	/// before any purchase event or alert answer reaches this popup.
	/// </summary>
	IAPShopItem _item;

	public static IAPBuyPopup Open()
	{
		return Open<IAPBuyPopup>();
	}

	protected override void OnActivate ()
	{
		// These are static events, so they are removed in OnDeactivate to stop a closed popup from
		// reacting to later purchases.
		AInAppPurchase.ReceiptReceived += OnTransactionCompleted;
		AInAppPurchase.PurchaseFailed += OnTransactionFailed;
		AInAppPurchase.PurchaseCancelled +=OnTransactionCancelled;
		
		UILabel title = AttachLabel(80);
		title.text = Strings.GetString("Please wait...");
		LayoutAbsolute(title, UIAnchorCustom.Side.Center, 0f, 0f, null);
		SetZOrder(title, -1);
		
		base.OnActivate ();
	}
	
	protected override void OnDeactivate()
	{
		AInAppPurchase.ReceiptReceived -= OnTransactionCompleted;
		AInAppPurchase.PurchaseFailed -= OnTransactionFailed;
		AInAppPurchase.PurchaseCancelled -=OnTransactionCancelled;
	}
	
	/// <summary>
	/// Init this popup with specified item. Once transition is completed
	/// puchase process will start.
	/// </summary>
	/// <param name="item">Item.</param>
	public void Init(IAPShopItem item)
	{
		_item = item;
		
		// On this build the alert sends its answer as a message to the method named
		// "InGameConfirmationResult" on the game object named gameObject.name. The localized
		// template is filled with the item's amount and price text.
		if(AJavaTools.Properties.IsBuildTStore()) 
		{
			// T Store requires a confirmation popup...
			
			AJavaTools.UI.ShowAlert(gameObject.name,
			                        "InGameConfirmationResult",
			                        string.Empty,
			                        string.Format(Strings.GetString("PURCHASE_CONFIRM"), _item.amount, _item.GetPriceAsString()),
			                        Strings.GetString("OK"),
			                        Strings.GetString("Cancel"), string.Empty
			                        );
		}
		else
		{		
			// Trimming and lowercasing here and in each handler make " Gems_10 " request the same
			// SKU that "gems_10" would be compared against.
			AInAppPurchase.RequestPurchase(_item.productId.Trim().ToLower(), ItemType.Consumable);
		}
	}
	
	public void InGameConfirmationResult(string info) 
	{
		// The alert answer arrives as a string: -1 starts the purchase and -2 cancels and closes.
		// Any other number is ignored and leaves the popup open.
		int result = Convert.ToInt32(info);
		if(result == -1) 
		{
			// okay
			AInAppPurchase.RequestPurchase(_item.productId.Trim().ToLower(), ItemType.Consumable);
		}
		else if(result == -2) 
		{
			// cancel			
			_item.OnPurchaseCanceled();
			Close();
		}
	}
		                        
	void OnTransactionCompleted(object sender, ReceiptReceivedEventArgs e)
	{		
		Receipt receipt = e.Receipt;
		string sku = receipt.SKU;
		
		// Receipts for other SKUs are ignored, so they neither close this popup nor count as its
		// result.
		if(_item.productId.Trim().ToLower().Equals(sku))
		{			
			Close();
		}
	}
	
	void OnTransactionFailed(object sender, ReceiptReceivedEventArgs e)
	{					
		string sku = e.Sku;
		string reason = e.Error.ToString();
		
		if(_item.productId.Trim().ToLower().Equals(sku))
		{			
			Singleton.nui.ShowIAPFailedPopup();
			_item.OnPurchaseFailed();
			Close();
		}
		// Runs even when the SKU did not match. The price is sent in hundredths, so a defaultPrice
		// of 1.5 is logged as 150.
		GameAnalytics.LogIAPPurchaseFailed(sku, (int)(_item.defaultPrice * 100), reason, sku, _item.currency);
	}

	void OnTransactionCancelled(object sender, ReceiptReceivedEventArgs e)
	{					
		string sku = e.Sku;
		
		if (_item.productId.Trim().ToLower().Equals(sku))
		{			
			Singleton.nui.ShowIAPCanceledPopup();
			_item.OnPurchaseCanceled();
			Close();
		}	
		// As with failures, this is logged for every cancel event, matched or not, with the price
		// in hundredths.
		GameAnalytics.LogIAPCancelClicked(sku, (int)(_item.defaultPrice * 100), sku, _item.currency);
	}
}
