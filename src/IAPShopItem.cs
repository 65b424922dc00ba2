using System;
using System.Globalization;
using System.Xml.Serialization;

//----------------------------------------------------------------------------
// A pack of currency bought with real money through the in-app purchase plug-in (IAPBuyPopup asks it,
// ShopData hands the receipt back to Deliver).

[XmlType("iapItem")]
public class IAPShopItem : BaseShopItem
{
	public enum State
	{
		Undefined,
		AvailableForPurchase,
		UnavailableForPurchase
	}

	[XmlAttribute("productId")]
	public string productId;

	[XmlAttribute("currency")]
	public string currency;

	[XmlIgnore]
	public int? _amount;

	[XmlIgnore]
	public float? _defaultPrice;

	[XmlIgnore]
	public int? _bonusPercent;

	[XmlIgnore]
	public int? _discountPercent;

	[XmlIgnore]
	public bool? _mostPopular;

	// end of the discount (UTC), no end if not set
	[XmlAttribute("saleEnd")]
	public string saleEnd;

	private bool _purchasing;

	#region XML
	[XmlAttribute("amount")]
	public string amountValue
	{
		get { return _amount.HasValue ? _amount.Value.ToString(CultureInfo.InvariantCulture) : null; }
		set { _amount = string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value, CultureInfo.InvariantCulture); }
	}

	[XmlAttribute("price")]
	public string defaultPriceValue
	{
		get { return _defaultPrice.HasValue ? _defaultPrice.Value.ToString(CultureInfo.InvariantCulture) : null; }
		set { _defaultPrice = string.IsNullOrEmpty(value) ? (float?)null : float.Parse(value, CultureInfo.InvariantCulture); }
	}

	[XmlAttribute("bonusPercent")]
	public string bonusPercentValue
	{
		get { return _bonusPercent.HasValue ? _bonusPercent.Value.ToString(CultureInfo.InvariantCulture) : null; }
		set { _bonusPercent = string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value, CultureInfo.InvariantCulture); }
	}

	[XmlAttribute("discountPercent")]
	public string discountPercentValue
	{
		get { return _discountPercent.HasValue ? _discountPercent.Value.ToString(CultureInfo.InvariantCulture) : null; }
		set { _discountPercent = string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value, CultureInfo.InvariantCulture); }
	}

	[XmlAttribute("mostPopular")]
	public string mostPopularValue
	{
		get { return _mostPopular.HasValue ? (_mostPopular.Value ? "true" : "false") : null; }
		set { _mostPopular = string.IsNullOrEmpty(value) ? (bool?)null : bool.Parse(value); }
	}
	#endregion

	public IAPShopItem()
	{
	}

	public override string GetShopPrefabPath()
	{
		return "IAPShopItemPlate";
	}

	public override ShopConfigItem Clone()
	{
		var item = new IAPShopItem();
		Override(item);

		return item;
	}

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);
		var o = other as IAPShopItem;

		OverrideValue(ref o.productId, productId);
		OverrideValue(ref o.currency, currency);
		OverrideValue(ref o._amount, _amount);
		OverrideValue(ref o._defaultPrice, _defaultPrice);
		OverrideValue(ref o._bonusPercent, _bonusPercent);
		OverrideValue(ref o._discountPercent, _discountPercent);
		OverrideValue(ref o._mostPopular, _mostPopular);
		OverrideValue(ref o.saleEnd, saleEnd);
	}

	public int amount
	{
		get { return _amount ?? 0; }
	}

	// the price in dollars
	public float defaultPrice
	{
		get { return _defaultPrice ?? 0f; }
	}

	public int bonusPercent
	{
		get { return _bonusPercent ?? 0; }
	}

	public int discountPercent
	{
		get { return _discountPercent ?? 0; }
	}

	public bool mostPopular
	{
		get { return _mostPopular ?? false; }
	}

	// loading while a purchase is going on or the store has not listed the product
	public State state
	{
		get
		{
			if (_purchasing)
				return State.Undefined;

			var received = Singleton.shopData.ItemsRecieved;
			if (received != null && productId != null && received.ContainsKey(productId.Trim().ToLower()))
				return State.AvailableForPurchase;

			return State.UnavailableForPurchase;
		}
	}

	public string GetPriceAsString()
	{
		return string.Format(CultureInfo.InvariantCulture, "${0:0.00}", defaultPrice);
	}

	#region SALE
	public TimeSpan overrideTimeLeft
	{
		get
		{
			DateTime end;
			if (string.IsNullOrEmpty(saleEnd) || !DateTime.TryParse(saleEnd, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out end))
				return TimeSpan.Zero;

			TimeSpan left = end - Util.UtcNow;
			return left > TimeSpan.Zero ? left : TimeSpan.Zero;
		}
	}

	public bool IsOnSale()
	{
		return discountPercent > 0 && (string.IsNullOrEmpty(saleEnd) || overrideTimeLeft > TimeSpan.Zero);
	}
	#endregion

	#region PURCHASE
	public override void Purchase()
	{
		Buy(false);
	}

	// asks the store for the product (IAPBuyPopup waits for its answer); fromPromotion when an ad offered it
	public void Buy(bool fromPromotion)
	{
		_purchasing = true;
		GameAnalytics.LogIAPPurchaseClicked(productId, (int)(defaultPrice * 100), fromPromotion ? "promotion" : productId, currency);
		IAPBuyPopup.Open().Init(this);
	}

	// the store took the money: gives the currency
	public void Deliver()
	{
		_purchasing = false;
		Singleton.playerInfo.stats.EarnMoney(currency, amount, "IAP", productId);
		Singleton.nui.ShowIAPBoughtPopup(this);
	}

	public void OnPurchaseFailed()
	{
		_purchasing = false;
	}

	public void OnPurchaseCanceled()
	{
		_purchasing = false;
	}
	#endregion
}
