/*
 * Rows of the ftbPacks table, each granting one item in some amount as part of a pack identified
 * by the pack string. GetPackById gathers every row of a pack. GivePackItem routes xp, sc, hc and
 * rp to the player's stats and hands any other item to its shop item once per unit.
 * GetAllWeaponsInPack keeps only weapon shop items and sets aside one exclusive weapon through an
 * out parameter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class ShopPackData : BaseData {
	public string pack;	
	public string item;

	public int amount = 1;
	public int isExclusive;

	/// <summary>
	/// Item names that are granted as amounts on player stats rather than as shop items.
	/// </summary>
	public static HashSet<string> numerics = new HashSet<string>() { "xp", "sc", "hc", "rp" };

	public static List<ShopPackData> GetPackById(string pack) {
		var packs = from b in Singleton.data.ftbPacks.Values where b.pack == pack select b;
		return packs.ToList();
	}

	public static void GivePackItem(ShopPackData item) {
		// The two currency branches pass their own credit labels, while xp is added directly to
		// the stat total.
		if(numerics.Contains(item.item)) {
			var stats = Singleton.playerInfo.stats;
			if(item.item == "xp") {
				stats.xp += item.amount;
			} else if(item.item == "sc") {
				stats.EarnMoney("soft", item.amount, "Shop", "BuyFTBPack", "CREDIT_GC_PURCHASE");
			} else if(item.item == "hc") {
				stats.EarnMoney("hard", item.amount, "Shop", "BuyFTBPack", "CREDIT_GC_PURCHASE");
			} else if(item.item == "rp") {
				stats.EarnRP(item.amount, "Shop", "BuyFTBPack");
			}
		} else {
			// The as-cast yields null when the item is not a CommonShopItem, and Give would then
			// fail; amount 3 calls Give three times.
			var shopItem = Singleton.shopData.GetShopItem(item.item) as CommonShopItem;
			for(int j = 0; j < item.amount; ++j)
				shopItem.Give();
		}
	}

	public static List<WeaponShopItem> GetAllWeaponsInPack(string id, out WeaponShopItem exclusive) {
		var res = new List<WeaponShopItem>();
		var packs = ShopPackData.GetPackById(id);
		exclusive = null;

		if(packs != null) {
			for(int i = 0; i < packs.Count; ++i) {
				var pack = packs[i];
				if(numerics.Contains(pack.item))
					continue;

				// Non-weapon shop items become null here and are skipped.
				var shopItem = Singleton.shopData.GetShopItem(pack.item) as WeaponShopItem;
				if(shopItem != null) {
					// Only the first exclusive row fills exclusive. Any later exclusive rows, and
					// every other row, go into the returned list.
					if(pack.isExclusive != 0 && exclusive == null)
						exclusive = shopItem;
					else
						res.Add(shopItem);
				}
			}
		}

		return res;
	}
}
