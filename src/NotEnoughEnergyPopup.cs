/*
 * Popup shown when energy runs short. It offers an instant refill paid in hard currency and counts
 * down until energy is full. The button spends the configured refill price and fills energy if the
 * player can afford it; otherwise it opens the bank. Update refreshes the countdown about once a
 * second and closes the popup when no time remains.
 */
using System;
using ZenmetorCore;
using Zenmetor.Localization;

public class NotEnoughEnergyPopup : InfoPopup
{
	UILabel _infoLabel;
	UILabel _timeLabel;

	public static NotEnoughEnergyPopup Open()
	{
		return NUIWindow.Open<NotEnoughEnergyPopup>();
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		UIMainButton fillEnergyButton = AttachPrefab<UIMainButton>("FillEnergyButton", transform);
		fillEnergyButton.label1.text = Strings.GetStringFormat("RESTORE\nNOW {0}", UIUtil.FormatHcCurrencyString(Singleton.data.common.energyRefillHard, true));
		fillEnergyButton.onClick = OnButtonClick;

		_buttons.AddItemInRow(fillEnergyButton.gameObject);

		_infoLabel = AttachLabel(34);
		LayoutAbsolute(_infoLabel, UIAnchorCustom.Side.Center, 0, 107, _background);
		_infoLabel.text = Strings.GetString("Energy will restore in:");
		
		_timeLabel = AttachLabel(63);
		LayoutAbsolute(_timeLabel, UIAnchorCustom.Side.Center, 0f, 25f, _background);

		SetTitle(Strings.GetString("INSUFFICIENT ENERGY"));
		SetText(string.Empty);
	}

	void OnButtonClick()
	{
		var stats = Singleton.playerInfo.stats;
		if (stats.IsEnoughMoney("hard", Singleton.data.common.energyRefillHard))
		{
			stats.SpendMoney("hard", Singleton.data.common.energyRefillHard, "EnergyRefill", "Misc", "DEBIT_IN_APP_PURCHASE");
			stats.FulfillEnergy();

			Close();
		}
		else
		{
			BankPopup.Open(0);
		}
	}
	
	void Update()
	{
		if (Util.DoRarely(this, "energy_time_update", 1F))
		{
			var stats = Singleton.playerInfo.stats;

			float timeLeft = stats.MinutesLeftTillMaxEnergy();
			if (timeLeft <= 0F)
			{
				Close();
				return;
			}

			TimeSpan span = TimeSpan.FromMinutes(timeLeft);
			// Converting the span to a DateTime lets the H:mm:ss format print it; e.g. 90.5
			// minutes gives 1:30:30. A span of a day or more shows only the hours beyond whole
			// days.
			DateTime timeLeftDate = new DateTime(span.Ticks);
			string timeLeftString = timeLeftDate.ToString("H:mm:ss");
		
			_timeLabel.text = timeLeftString;
		}
	}
}
