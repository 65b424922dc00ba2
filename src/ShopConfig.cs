using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

//----------------------------------------------------------------------------
// The store config (Stores.xml): the items on sale and the groups showing them.

[XmlRoot("shop")]
public class ShopConfig
{
	[XmlArray("items")]
	[XmlArrayItem("weaponItem", typeof(WeaponShopItem))]
	[XmlArrayItem("consumableItem", typeof(ConsumableShopItem))]
	[XmlArrayItem("boxItem", typeof(BoxShopItem))]
	[XmlArrayItem("packItem", typeof(PackShopItem))]
	[XmlArrayItem("iapItem", typeof(IAPShopItem))]
	public List<ShopConfigItem> items = new List<ShopConfigItem>();

	[XmlArray("groups")]
	[XmlArrayItem("group")]
	public List<ShopConfigGroup> groups = new List<ShopConfigGroup>();

	public static ShopConfig Load(Stream stream)
	{
		var serializer = new XmlSerializer(typeof(ShopConfig));
		var config = (ShopConfig)serializer.Deserialize(stream);
		config.Link();
		return config;
	}

	public ShopConfigGroup FindGroup(string groupId)
	{
		return groups.Find(g => g.id == groupId);
	}

	// a copy of this config with the overriding values of the override applied to the items with the same ids
	public ShopConfig Override(ShopOverride shopOverride)
	{
		var result = new ShopConfig();
		foreach (var item in items)
		{
			var clone = item.Clone();
			foreach (var o in shopOverride.overrides)
			{
				if (o.id == item.id && o.GetType() == item.GetType())
					o.Override(clone);
			}
			result.items.Add(clone);
		}
		result.groups = groups.ConvertAll(g => g.Clone());
		result.Link();
		return result;
	}

	void Link()
	{
		var byId = new Dictionary<string, ShopConfigItem>();
		foreach (var item in items)
			byId[item.id] = item;

		foreach (var group in groups)
		{
			foreach (var reference in group.rawItemRefs)
			{
				ShopConfigItem item;
				byId.TryGetValue(reference.itemId, out item);
				reference.item = item;
			}
		}
	}
}
