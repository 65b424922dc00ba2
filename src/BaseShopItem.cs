/*
 * Common base for shop entries: an image name, a localized display name, and an obsolete flag with
 * an event raised when it is set. Override layers this item's values onto another item only where
 * this item's value is non-null, so fields left unset keep the other item's values.
 */
using System.Xml.Serialization;
using ZenmetorCore;
using Zenmetor.Localization;
using Zenmetor.Plugins.AJavaTools_Private;
using Zenmetor.SoundManager;
using UnityEngine;

//----------------------------------------------------------------------------

public abstract class BaseShopItem : ShopConfigItem
{
	public enum CurrencyType
	{
		hard,
		soft,
		rp
	}

	public event System.Action onBecomeObsolete;
	
	[XmlAttribute("image")]
	public string image;

	/// <summary>
	/// Runtime-only state kept out of XML; MarkObsolete sets it and raises onBecomeObsolete.
	/// </summary>
	[XmlIgnore]
	public bool isObsolete = false;

	public abstract string GetShopPrefabPath();

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);
		var o = other as BaseShopItem;
		
		OverrideValue(ref o.image, image);
	}

	public string name
	{
		get
		{
			return Strings.GetString(nameId);
		}
	}

	public ShopConfigGroup GetShopGroup()
	{
		return Singleton.shopData.FindGroupWithItem(this);
	}

	/// <summary>
	/// Example: if this value is 5, the other becomes 5; if it is null, the other keeps its current
	/// value.
	/// </summary>
	public static void OverrideValue<T>(ref T? otherValue, T? thisValue) where T : struct
	{
		if (thisValue != null)
		{
			otherValue = thisValue;
		}
	}

	public static void OverrideValue<T>(ref T otherValue, T thisValue) where T : class
	{
		if (thisValue != null)
		{
			otherValue = thisValue;
		}
	}

	public virtual void Purchase() 
	{ 
	}

	public virtual void RefreshState()
	{
	}

	public virtual void Check()
	{
	}

	public virtual void SetupShopPlate(BaseShopItemPlate plate)
	{
	}
	
	public void MarkObsolete()
	{
		isObsolete = true;

		if (onBecomeObsolete != null)
			onBecomeObsolete();
	}
}
