using UnityEngine;
using Zenmetor.Localization;

/// The home screen's plate of the suit: its level and upgrades; upgrade it.
public class HomeSuitItemPlate : HomeItemPlate
{
	void Awake()
	{
		button1.onClick += () => Singleton.nui.OpenStatsUpgradeScreen();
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
		nameLabel.text = Strings.GetString("SUIT");
		if (statLabel != null)
		{
			statLabel.text = Strings.GetString("LEVEL");
		}
		statValueLabel.text = UIUtil.SuitSymbol + Singleton.playerInfo.upgrades.GetSuitUpgradesLevel();

		button1.SetText(Strings.GetString("UPGRADE"));

		UpgradeTreeData.StatNodeData upgrades = Singleton.playerInfo.upgrades.GetSummaryStatsUpgrade();
		float progress = upgrades != null && upgrades.summedNodesMax > 0 ? (float)upgrades.summedNodes / upgrades.summedNodesMax : 0f;
		progressFill.SetWidth(progressBack.GetWidth() * Mathf.Clamp01(progress));
	}
}
