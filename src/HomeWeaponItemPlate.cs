using UnityEngine;
using Zenmetor.Localization;

/// The home screen's plate of the equipped weapon: its name, power and upgrades; upgrade it, or swap it in the shop.
public class HomeWeaponItemPlate : HomeItemPlate
{
	void Awake()
	{
		button1.onClick += () => Singleton.nui.OpenUpgradeScreenForCurrentWeapon(Singleton.nui.OpenHomeScreen);
		button2.onClick += () => Singleton.nui.OpenShopScreenWeapons();
	}

	// the buttons are awake from Start on; later activations refresh in OnEnable
	bool _started;

	void Start()
	{
		_started = true;
		Refresh();
	}

	void OnEnable()
	{
		if (_started)
		{
			Refresh();
		}
	}

	public void Refresh()
	{
		WeaponShopItem item = Singleton.shopData.GetWeaponShopItemByWeapon(Singleton.playerInfo.weapons.GetEquippedWeapon());
		if (item == null)
		{
			return;
		}

		nameLabel.text = item.tier > 0 ? Strings.GetStringFormat("TIER {0}: {1}", item.tier, item.name) : item.name;
		statLabel.text = Strings.GetString("POWER");
		statValueLabel.text = UIUtil.FpSymbol + item.power;
		if (!string.IsNullOrEmpty(item.image))
		{
			UIUtil.SetTexture(icon, item.image);
		}

		button1.SetText(Strings.GetString("UPGRADE"));
		button2.SetText(Strings.GetString("SWAP"));

		UpgradeTreeData.NodeData upgrades = Singleton.playerInfo.weapons.GetEquippedWeaponData().upgradeSumNode;
		SetProgress(upgrades != null && upgrades.summedNodesMax > 0 ? (float)upgrades.summedNodes / upgrades.summedNodesMax : 0f);
	}

	private void SetProgress(float progress)
	{
		progressFill.SetWidth(progressBack.GetWidth() * Mathf.Clamp01(progress));
	}
}
