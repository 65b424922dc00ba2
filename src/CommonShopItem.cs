using System;
using System.Globalization;
using System.Xml.Serialization;
using Zenmetor.Localization;
using UnityEngine;

//----------------------------------------------------------------------------
// A shop item bought for soft/hard currency or rp (weapons, abilities, consumables, boxes, packs).
// Values left unset (null) keep the value of the item they override (StoresOverride.xml).

public abstract class CommonShopItem : BaseShopItem
{
	[XmlIgnore]
	public int? _price;

	[XmlAttribute("currency")]
	public string currency;

	[XmlIgnore]
	public int? _price2;

	[XmlAttribute("currency2")]
	public string currency2;

	[XmlAttribute("descriptionId")]
	public string descriptionId;

	// level from which the item is shown in the shop
	[XmlIgnore]
	public int? minLevel;

	// level from which the item can be bought
	[XmlIgnore]
	public int? unlockLevel;

	[XmlIgnore]
	public bool? _notifyWhenAvailable;

	// the part of the price paid while on sale, in percent (70 means 30% off)
	[XmlIgnore]
	public int? saleDiscount;

	// end of the sale (UTC), no end if not set
	[XmlAttribute("saleEnd")]
	public string saleEnd;

	[XmlIgnore]
	public System.Action onStateChange = () => {};

	#region XML
	[XmlAttribute("price")]
	public string priceValue
	{
		get { return FormatValue(_price); }
		set { _price = ParseValue(value); }
	}

	[XmlAttribute("price2")]
	public string price2Value
	{
		get { return FormatValue(_price2); }
		set { _price2 = ParseValue(value); }
	}

	[XmlAttribute("minLevel")]
	public string minLevelValue
	{
		get { return FormatValue(minLevel); }
		set { minLevel = ParseValue(value); }
	}

	[XmlAttribute("unlockLevel")]
	public string unlockLevelValue
	{
		get { return FormatValue(unlockLevel); }
		set { unlockLevel = ParseValue(value); }
	}

	[XmlAttribute("notifyWhenAvailable")]
	public string notifyWhenAvailableValue
	{
		get { return _notifyWhenAvailable.HasValue ? (_notifyWhenAvailable.Value ? "true" : "false") : null; }
		set { _notifyWhenAvailable = string.IsNullOrEmpty(value) ? (bool?)null : bool.Parse(value); }
	}

	[XmlAttribute("saleDiscount")]
	public string saleDiscountValue
	{
		get { return FormatValue(saleDiscount); }
		set { saleDiscount = ParseValue(value); }
	}

	protected static string FormatValue(int? value)
	{
		return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : null;
	}

	protected static int? ParseValue(string value)
	{
		return string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value, CultureInfo.InvariantCulture);
	}
	#endregion

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);
		var o = other as CommonShopItem;

		OverrideValue(ref o._price, _price);
		OverrideValue(ref o.currency, currency);
		OverrideValue(ref o._price2, _price2);
		OverrideValue(ref o.currency2, currency2);
		OverrideValue(ref o.descriptionId, descriptionId);
		OverrideValue(ref o.minLevel, minLevel);
		OverrideValue(ref o.unlockLevel, unlockLevel);
		OverrideValue(ref o._notifyWhenAvailable, _notifyWhenAvailable);
		OverrideValue(ref o.saleDiscount, saleDiscount);
		OverrideValue(ref o.saleEnd, saleEnd);
	}

	public bool notifyWhenAvailable
	{
		get { return _notifyWhenAvailable ?? false; }
	}

	public override bool readyToShow
	{
		get { return minLevel == null || Singleton.playerInfo.stats.level >= minLevel; }
	}

	#region PRICE
	public int basePrice
	{
		get { return _price ?? 0; }
	}

	public int salePrice
	{
		get { return IsOnSale() ? Mathf.RoundToInt(basePrice * saleDiscount.Value / 100f) : basePrice; }
	}

	public int price
	{
		get { return salePrice; }
	}

	public int price2
	{
		get { return _price2 ?? 0; }
	}

	public bool isSaleWithTimer
	{
		get { return GetSaleEnd() != null; }
	}

	// time left till the end of the sale (zero if it has no end)
	public TimeSpan overrideTimeLeft
	{
		get
		{
			DateTime? end = GetSaleEnd();
			if (end == null)
				return TimeSpan.Zero;

			TimeSpan left = end.Value - Util.UtcNow;
			return left > TimeSpan.Zero ? left : TimeSpan.Zero;
		}
	}

	public bool IsOnSale()
	{
		if (saleDiscount == null || saleDiscount.Value >= 100)
			return false;

		return !isSaleWithTimer || overrideTimeLeft > TimeSpan.Zero;
	}

	DateTime? GetSaleEnd()
	{
		DateTime end;
		if (!string.IsNullOrEmpty(saleEnd) && DateTime.TryParse(saleEnd, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out end))
			return end;

		return null;
	}
	#endregion

	#region STATE
	public abstract void Give();

	public virtual void Equip()
	{
	}

	public virtual bool IsEquipped()
	{
		return false;
	}

	public virtual bool IsBought()
	{
		return false;
	}

	public bool IsLocked()
	{
		return unlockLevel != null && Singleton.playerInfo.stats.level < unlockLevel;
	}

	public virtual bool CanBeBought()
	{
		return !IsLocked();
	}

	public virtual bool CanBeEquipped()
	{
		return false;
	}

	public virtual bool CanBeUpgraded()
	{
		return false;
	}

	public virtual string GetUpgradeTreeId()
	{
		return null;
	}

	public virtual string GetUpgradeTreeEntity()
	{
		return null;
	}

	public virtual string GetShopDescription()
	{
		return string.IsNullOrEmpty(descriptionId) ? string.Empty : Strings.GetString(descriptionId);
	}

	// the category the purchases are logged under: the shop group of the item
	public string GetCategory()
	{
		ShopConfigGroup group = GetShopGroup();
		return group != null ? group.id : GetType().Name;
	}
	#endregion

	public override void Purchase()
	{
		if (!CanBeBought())
			return;

		bool success = false;

		if (Singleton.playerInfo.stats.IsEnoughMoney(currency, price))
		{
			success = Singleton.playerInfo.stats.SpendMoney(currency, price, id, GetCategory(), "DEBIT_IN_APP_PURCHASE");
		}

		if (!success)
		{
			Singleton.nui.ShowNotEnoughMoney(currency, price);
		}
		else
		{
			OnPurchase();
		}
	}

	protected virtual void OnPurchase()
	{
		Give();
		Singleton.events.onItemPurchased(id);
		Singleton.playerInfo.Save();
		RefreshState();
	}

	public override void RefreshState()
	{
		onStateChange();
	}

	public override void SetupShopPlate(BaseShopItemPlate plate_)
	{
		base.SetupShopPlate(plate_);

		CommonShopItemPlate plate = plate_ as CommonShopItemPlate;

		bool onSale = IsOnSale();
		plate.statusLabel.text = IsBought() ? Strings.GetString("Bought") : Strings.GetString("FOR SALE");
		plate.SetStatusBackBlue(false);
		plate.alternativeLabel.text = IsLocked() ? Strings.GetStringFormat("LEVEL {0}", unlockLevel) : string.Empty;
		plate.priceHardLabel.text = price > 0 ? UIUtil.FormatCurrencyString(price, currency, true) : string.Empty;
		plate.priceSoftLabel.text = string.Empty;

		plate.saleBlock.SetActive(onSale);
		plate.timerBlock.SetActive(onSale && isSaleWithTimer);
		if (onSale)
		{
			plate.priceHardPrevLabel.text = UIUtil.FormatCurrencyString(basePrice, currency, true);
			plate.saleLabel.text = Strings.GetStringFormat("{0}% OFF", 100 - saleDiscount.Value);
		}
	}
}
