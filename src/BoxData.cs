using UnityEngine;
using System.Collections.Generic;
using System.Linq;

// a possible content of a mystery box: a shop item or an amount of xp / sc / hc / rp
public class BoxData : BaseData {
	public string box;
	public string item;
	public int amount = 1;
	public float chance = 1.0f;	// weight among the contents of the box
	public bool valuable;		// shown as the prize of the box

	public static HashSet<string> numerics = new HashSet<string>() { "xp", "sc", "hc", "rp" };

	public BoxData() : base() {
	}

	public static List<BoxData> AllInBox(string box) {
		return Singleton.data.boxes.Values.Where(b => b.box == box).ToList();
	}

	public static BoxData GetFromBox(string box) {
		return Util.RandomByWeights(AllInBox(box).ToDictionary(b => b, b => b.chance));
	}

	public bool IsValuable() {
		return valuable;
	}

	// id of the shop item
	public string GetItem() {
		return item;
	}

	public string GetItemName() {
		if (numerics.Contains(item))
			return amount + " " + item.ToUpper();

		return (Singleton.shopData.GetShopItem(item) as BaseShopItem).name;
	}
}
