using System.Collections.Generic;
using System.Xml.Serialization;

//----------------------------------------------------------------------------
// A pack of items sold together once (the ShopPackData rows of the pack): weapons, consumables, currency.

[XmlType("packItem")]
public class PackShopItem : CommonShopItem
{
	// the text of a special sale, {0} is the percent off
	[XmlAttribute("saleDescription")]
	public string saleDescription;

	public PackShopItem()
	{
	}

	public override string GetShopPrefabPath()
	{
		return "CommonShopItemPlate";
	}

	public override ShopConfigItem Clone()
	{
		var item = new PackShopItem();
		Override(item);

		return item;
	}

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);
		var o = other as PackShopItem;

		OverrideValue(ref o.saleDescription, saleDescription);
	}

	// a pack is purchased once the player owns every weapon in it
	public bool IsPurchased()
	{
		WeaponShopItem exclusive;
		List<WeaponShopItem> weapons = ShopPackData.GetAllWeaponsInPack(id, out exclusive);
		if (exclusive != null)
			weapons.Add(exclusive);

		if (weapons.Count == 0)
			return false;

		return weapons.TrueForAll(w => w.IsPurchased());
	}

	public override bool IsBought()
	{
		return IsPurchased();
	}

	public override bool CanBeBought()
	{
		return !IsPurchased() && base.CanBeBought();
	}

	public bool IsOnSpecialActive()
	{
		return IsOnSale() && !string.IsNullOrEmpty(saleDescription);
	}

	public override void Give()
	{
		foreach (var packItem in ShopPackData.GetPackById(id))
		{
			ShopPackData.GivePackItem(packItem);
		}
	}
}
