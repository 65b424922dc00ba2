using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

//----------------------------------------------------------------------------
// Overrides of the store config (StoresOverride.xml): items with the id of an item of Stores.xml and only the values to change.

[XmlRoot("shopOverride")]
public class ShopOverride
{
	[XmlArray("overrides")]
	[XmlArrayItem("weaponItem", typeof(WeaponShopItem))]
	[XmlArrayItem("consumableItem", typeof(ConsumableShopItem))]
	[XmlArrayItem("boxItem", typeof(BoxShopItem))]
	[XmlArrayItem("packItem", typeof(PackShopItem))]
	[XmlArrayItem("iapItem", typeof(IAPShopItem))]
	public List<ShopConfigItem> overrides = new List<ShopConfigItem>();

	public static ShopOverride Load(Stream stream)
	{
		var serializer = new XmlSerializer(typeof(ShopOverride));
		return (ShopOverride)serializer.Deserialize(stream);
	}
}
