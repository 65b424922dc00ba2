using System.Xml.Serialization;
using Zenmetor.Localization;

//----------------------------------------------------------------------------
// A consumable (medkits, drones, ...) sold by the piece: each purchase adds `amount` to the player's stock.

[XmlType("consumableItem")]
public class ConsumableShopItem : CommonShopItem
{
	[XmlAttribute("consumable")]
	public string consumable;

	[XmlIgnore]
	public int? _amount;

	// the model shown by the shop screen
	[XmlAttribute("model")]
	public string model;

	[XmlAttribute("modelPos")]
	public string modelPos;

	[XmlAttribute("modelRot")]
	public string modelRot;

	[XmlAttribute("modelColor")]
	public string modelColor;

	[XmlAttribute("amount")]
	public string amountValue
	{
		get { return FormatValue(_amount); }
		set { _amount = ParseValue(value); }
	}

	public ConsumableShopItem()
	{
	}

	public override string GetShopPrefabPath()
	{
		return "ConsumableShopItemPlate";
	}

	public override ShopConfigItem Clone()
	{
		var item = new ConsumableShopItem();
		Override(item);

		return item;
	}

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);
		var o = other as ConsumableShopItem;

		OverrideValue(ref o.consumable, consumable);
		OverrideValue(ref o._amount, _amount);
		OverrideValue(ref o.model, model);
		OverrideValue(ref o.modelPos, modelPos);
		OverrideValue(ref o.modelRot, modelRot);
		OverrideValue(ref o.modelColor, modelColor);
	}

	public int amount
	{
		get { return _amount ?? 1; }
	}

	public virtual int count
	{
		get { return Singleton.playerInfo.consumables.GetConsumableCount(consumable); }
	}

	public override bool IsBought()
	{
		return count > 0;
	}

	public override void Give()
	{
		Singleton.playerInfo.consumables.AddConsumable(consumable, amount);
	}

	public override string GetShopDescription()
	{
		return base.GetShopDescription() + "\n" + Strings.GetStringFormat("OWNED: {0}", count);
	}

	public override void SetupShopPlate(BaseShopItemPlate plate_)
	{
		base.SetupShopPlate(plate_);

		CommonShopItemPlate plate = plate_ as CommonShopItemPlate;
		plate.statusLabel.text = Strings.GetString("FOR SALE");
		plate.alternativeLabel.text = Strings.GetStringFormat("OWNED: {0}", count);
	}
}
