/*
 * Shop entry for an ability. It counts as bought once the player's abilities include its id, and
 * it can be bought only while it is not owned. Giving it adds the id.
 */
using ZenmetorCore;
using System.Xml.Serialization;

//----------------------------------------------------------------------------

[XmlType("abilityItem")]
public class AbilityShopItem : CommonShopItem
{
	public AbilityShopItem()
	{
	}

	public override string GetShopPrefabPath()
	{
		return "AbilityShopItemPlate";
	}
	
	public override ShopConfigItem Clone()
	{
		// Clone copies this item's settings onto a fresh instance through Override.
		var item = new AbilityShopItem();
		Override(item);
		
		return item;
	}
	
	public override void Override(ShopConfigItem other)
	{
		base.Override(other);
		var o = other as AbilityShopItem;
	}

	public override bool CanBeBought()
	{
		return !IsBought();
	}

	public override bool IsBought() 
	{
		return Singleton.playerInfo.abilities.HasAbility(id);
	}

	public override void Give()
	{
		Singleton.playerInfo.abilities.AddAbility(id);
	}
}
