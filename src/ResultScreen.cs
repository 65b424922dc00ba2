/*
 * Shows the end-of-mission summary. On activation it fills the reward, time and total score labels
 * from the last mission reward and statistics. It also builds a long text of kills, damage,
 * accuracy and per-message score totals. Update scrolls that text through a fixed-width label one
 * character per timer tick and blanks it during the tutorial. Continue opens the level-up screen
 * when a level-up is pending and home otherwise; Share posts the score with the mission name and
 * removes the button on success.
 */
using System.Linq;
using System;

using Zenmetor.Localization;
using UnityEngine;


public sealed class ResultScreen : BaseHomeScreen
{
	private UILabel _rewardLabel  = null;
	private UILabel _infoLabel    = null;
	private UILabel _scoreLabel   = null;
	private UILabel _miscLabel    = null;
	private UIMainButton _okButton = null;
	private UIMainButton _shareButton = null;

	private string _miscText = string.Empty;
	public float creepingLineDelay = 0.2f;
	public int creepingLineSize = 100;
	private int _creepingLineShift = 0;
	private GTCountdownTimer _creepingLineTimer = new GTCountdownTimer();

	public static ResultScreen Open()
	{
		return NUIWindow.Open<ResultScreen>();
	}

	private void Awake()
	{
		GetComponent<UIMainButton>(ref _okButton, "Center/OkButton");
		GetComponent<UIMainButton>(ref _shareButton, "Center/ShareButton");
		GetComponent<UILabel>(ref _rewardLabel, "Center/RewardLabel");
		GetComponent<UILabel>(ref _infoLabel, "Center/InfoLabel");
		GetComponent<UILabel>(ref _scoreLabel, "Center/ScoreLabel");
		GetComponent<UILabel>(ref _miscLabel, "Center/MiscLabel");
		
		_okButton.onClick += () =>
		{
			if (Singleton.playerInfo.stats.levelUpState > 0)
			{
				Singleton.nui.OpenLevelUpScreen();
			}
			else
			{
				Singleton.nui.OpenHomeScreen();
			}
		};
		_shareButton.onClick += () => OnShareButtonClick();
	}
	
	private void Start()
	{
		_okButton.SetText(Strings.GetString("CONTINUE"));
		_shareButton.SetText(Strings.GetString("SHARE"));
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		_miscText = string.Empty;

		SetBackButtonAction(null);

		MissionReward rewards = Singleton.game.lastMissionReward;
		if (rewards != null)
		{
			_rewardLabel.text = Strings.GetStringFormat("Rewards: {0} xp, {1} rp, {2} soft", rewards.xp, rewards.rp, rewards.sc);
		}
		else
		{
			_rewardLabel.text = string.Empty;
		}

		MissionStatistics missionStatistics = Singleton.statistics.missionStatistics;
		string infoText = string.Empty;
		// A DateTime built from the elapsed ticks formats minutes and seconds, so 125 seconds
		// shows "02:05".
		infoText += Strings.GetStringFormat("Time taken: {0}", (new DateTime(TimeSpan.FromSeconds(missionStatistics.missionTime).Ticks)).ToString("mm:ss"));
		_miscText += " " + Strings.GetStringFormat("Enemies killed: {0}", missionStatistics.totalEnemyKills);
		_miscText += " " + Strings.GetStringFormat("Damage done: {0}", Mathf.CeilToInt(missionStatistics.totalDamageDone));
		_miscText += " " + Strings.GetStringFormat("Accuracy: {0:0}%", 100 * missionStatistics.accuracy);

		if (rewards != null)
		{
			_miscText += "  ";
			// Entries with the same message are merged, so two entries scoring 10 and 5 become
			// "message x2 +15". Their xp and sc totals are appended only when nonzero.
			foreach (var group in rewards.scores.GroupBy(r => r.message))
			{
				float score = group.Select(r => r.score).Sum();
				_miscText += string.Format("  {0}{1} {2:+#;-#;0}", group.Key, group.Count() > 1 ? " x" + group.Count() : string.Empty, score);

				float xp = group.Select(r => r.xp).Sum();
				if(xp != 0)
					_miscText += string.Format(", {0:+#;-#;0} {1}", xp, Strings.GetString("xp"));

				float sc = group.Select(r => r.sc).Sum();
				if(sc != 0)
					_miscText += string.Format(", {0:+#;-#;0} {1}", sc, Strings.GetString("sc"));
			}

			if (Tutorial.IsRunning())
			{
				_scoreLabel.text = string.Empty;
			}
			else
			{
				_scoreLabel.text = Strings.GetStringFormat("Total score: {0}", rewards.score);
			}
		}

		_infoLabel.text = infoText;

		_shareButton.PlayAppearAnimation(0.0f);
		_okButton.PlayAppearAnimation(0.2f);

		_shareButton.gameObject.SetActive(Singleton.playerInfo.stats.tutorialState == Tutorial.FinalStateName);

		// Disable facebook sharing message
		_shareButton.gameObject.SetActive(false);

		_homeOverlay.ShowBlackSuitInfo(true);
	}
	
	private void Update()
	{
		if (!_creepingLineTimer.IsRunning())
		{
			// Padding to at least creepingLineSize keeps both Substring calls in range, and the
			// padding stays in _miscText.
			while (_miscText.Length < creepingLineSize)
			{
				_miscText += " ";
			}

			_creepingLineTimer.Run(creepingLineDelay);

			_creepingLineShift = (_creepingLineShift + 1) % _miscText.Length;

			// fromStart is how far the window runs past the end and wraps to the start. With
			// length 120, size 100 and shift 30 it is 10, showing characters 30 to 119 and then 0
			// to 9.
			int fromStart = Mathf.Max(0, _creepingLineShift + creepingLineSize - _miscText.Length);
			if (Tutorial.IsRunning())
			{
				_miscLabel.text = string.Empty;
			}
			else
			{
				_miscLabel.text = _miscText.Substring(_creepingLineShift, creepingLineSize - fromStart) + _miscText.Substring(0, fromStart);
			}
		}
	}
	
	private void OnShareButtonClick()
	{
		// The post goes ahead only when Util.DoRarelyReal returns true for the "fb_antispam" key.
		if(Util.DoRarelyReal(this, "fb_antispam", 1.5f))
		{
			MissionData missionData = null;
			string missionName = string.Empty;
			// An unknown last mission is posted with an empty mission name.
			if(Singleton.data.missions.TryGetValue(Singleton.playerInfo.missions.lastMission, out missionData))
			{
				missionName = missionData.name;
			}
			
			if(FacebookManager.PostMissionResultMessageToWall((int)Singleton.game.lastMissionReward.score, missionName))
			{
				UnityEngine.Object.Destroy(_shareButton.gameObject);
				
				var dialog = InfoPopup.Open();
				dialog.Init(Strings.GetString("Facebook"), Strings.GetString("Level Up message was posted on the wall."));
				dialog.AddButton("Ok");
			}
		}
	}
}
