using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

/// The shop screen's list of what a pack holds: one plate (a label) a line of the pack, in the order of the plates.
public class ShopScreenPackPlates : MonoBehaviour
{
	private UILabel[] _plates;

	void Awake()
	{
		_plates = GetComponentsInChildren<UILabel>(true);
	}

	public void SetPackContent(bool visible, PackShopItem item)
	{
		gameObject.SetActive(visible);
		if (!visible || item == null)
		{
			return;
		}

		List<ShopPackData> lines = ShopPackData.GetPackById(item.id);
		for (int i = 0; i < _plates.Length; ++i)
		{
			bool used = i < lines.Count;
			_plates[i].gameObject.SetActive(used);
			if (used)
			{
				_plates[i].text = Describe(lines[i]);
			}
		}
	}

	private static string Describe(ShopPackData line)
	{
		switch (line.item)
		{
			case "sc":
				return UIUtil.FormatScCurrencyString(line.amount, true);
			case "hc":
				return UIUtil.FormatHcCurrencyString(line.amount, true);
			case "rp":
				return UIUtil.FormatRpCurrencyString(line.amount, true);
			case "xp":
				return Strings.GetStringFormat("{0} XP", line.amount);
		}

		BaseShopItem shopItem = Singleton.shopData.GetShopItem(line.item) as BaseShopItem;
		string name = shopItem != null ? shopItem.name : line.item;
		return line.amount > 1 ? string.Format("{0} x{1}", name, line.amount) : name;
	}
}
