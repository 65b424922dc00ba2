using System.Linq;
using System.Xml.Serialization;
using Zenmetor.Localization;

//----------------------------------------------------------------------------
// A mystery box: the shop screen takes the price and adds a spin, opening the box uses the spin up
// and gives one item drawn from the box (BoxData rows of the box). Given (the offer when money is short), it is
// bought the same way.

[XmlType("boxItem")]
public class BoxShopItem : ConsumableShopItem
{
	public BoxShopItem()
	{
	}

	public override ShopConfigItem Clone()
	{
		var item = new BoxShopItem();
		Override(item);

		return item;
	}

	// the bought boxes not opened yet
	public override int count
	{
		get { return Singleton.playerInfo.stats.GetMysteryBoxSpinCount(id); }
	}

	public override bool CanBeBought()
	{
		return true;
	}

	// uses a box as the shop's BUY does; short of its currency, the next offer (NUI.ShowNotEnoughMoney)
	public override void Give()
	{
		var stats = Singleton.playerInfo.stats;
		if (stats.SpendMoney(currency, price, "OneSpin", "MysteryBox"))
		{
			stats.AddMysteryBoxSpinCount(id, 1);
			Purchase();
		}
		else
		{
			Singleton.nui.ShowNotEnoughMoney(currency, price);
		}
	}

	// opens a bought box, or shows what the box holds when none is left to open
	public override void Purchase()
	{
		if (count > 0)
		{
			Singleton.playerInfo.stats.SubMysteryBoxSpinCount(id, 1);
			BoxPopup.Open().Init(id);	// the popup draws an item from the box and gives it
			Singleton.playerInfo.Save();
			RefreshState();
		}
		else
		{
			Singleton.nui.ShowInfoPopup(name, GetShopDescription());
		}
	}

	public override string GetShopDescription()
	{
		string res = base.GetShopDescription();
		var names = BoxData.AllInBox(id).Select(b => b.GetItemName()).Distinct().ToArray();
		if (names.Length > 0)
		{
			res += "\n" + Strings.GetStringFormat("You can get {0}", string.Join(", ", names));
		}
		return res;
	}
}
