using System.Text;
using UnityEngine;
using Zenmetor.Localization;

/// Asked before a mission that the equipped weapon or the suit is too weak for: upgrade first, or start anyway.
public class MissionRestrictionPopup : InfoPopup
{
	public static new MissionRestrictionPopup Open()
	{
		return Open<MissionRestrictionPopup>();
	}

	public void Init(MissionData mission, Mission.Difficulty difficulty,
	                 MissionRecommendations.Difficulty difficultyPower, MissionRecommendations.Difficulty difficultySuit,
	                 Color powerColor, Color suitColor)
	{
		bool weakWeapon = IsTooWeak(difficultyPower);
		bool weakSuit = IsTooWeak(difficultySuit);

		var text = new StringBuilder();
		if (weakWeapon)
		{
			text.Append(UIUtil.ToNGUIString(powerColor));
			text.Append(Strings.GetStringFormat("Weapon with firepower {0:0} recommended.",
				UIUtil.FpSymbol + (int)(mission.power + MissionRecommendations.PowerDelta(mission, difficulty))));
			text.Append("[-]\n");
		}
		if (weakSuit)
		{
			text.Append(UIUtil.ToNGUIString(suitColor));
			text.Append(Strings.GetStringFormat("Suit level {0:0} recommended.",
				UIUtil.SuitSymbol + (mission.suit + MissionRecommendations.SuitDelta(mission, difficulty))));
			text.Append("[-]\n");
		}
		text.Append(Strings.GetString("Do you want to start the mission anyway?"));

		var hardest = (MissionRecommendations.Difficulty)Mathf.Max((int)difficultyPower, (int)difficultySuit);
		Init(hardest == MissionRecommendations.Difficulty.Extreme ? Strings.GetString("EXTREME") : Strings.GetString("HARD"), text.ToString());

		AddButton(Strings.GetString("UPGRADE"), UIMainButton.Style.Positive, () =>
		{
			if (weakWeapon)
			{
				Singleton.nui.OpenUpgradeScreenForCurrentWeapon(Singleton.nui.OpenMissionsScreen);
			}
			else
			{
				Singleton.nui.OpenStatsUpgradeScreen(Singleton.nui.OpenMissionsScreen);
			}
		});
		AddButton(Strings.GetString("START"), UIMainButton.Style.Negative, () =>
		{
			Singleton.game.TryGoToGameLevel(mission, difficulty);
		});
	}

	private static bool IsTooWeak(MissionRecommendations.Difficulty difficulty)
	{
		return difficulty == MissionRecommendations.Difficulty.Hard || difficulty == MissionRecommendations.Difficulty.Extreme;
	}
}
