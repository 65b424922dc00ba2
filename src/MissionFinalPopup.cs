/*
 * Shows the end-of-mission summary. Init builds one row per statistic, each with a name, an
 * optional multiplier and a score that count up one after another, and sums the rows into a total
 * that is added to the player's statistics. After the rows finish, a coroutine reveals the reward
 * labels. The OK button first skips straight to the rewards, and a second press closes the popup.
 * Sounds are queued with real-time due times and played from Update. Awake must run before Init,
 * because Init uses the labels and column positions that Awake finds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Zenmetor.Localization;

public class MissionFinalPopup : NUIPopup {

	/// <summary>
	/// Vertical step between stat rows; rows grow downward, so row n sits at y = -n *
	/// statsSpacingY.
	/// </summary>
	public int statsSpacingY = 42;
	/// <summary>
	/// Fraction of the way from the left column to the right column where the multiplier column is
	/// centered; with left -200 and right 300 the center is -200 + 500 * 0.6 = 100.
	/// </summary>
	public float statsCenterPosPercent = 0.6f;
	public Color statColor = Color.grey;

	public System.Action onClose;

	private const int statTextSize = 29;
	
	private UIPopupTitle _title;
	private UILabel _rewardsLabel;
	private UILabel _reward1Label;
	private UILabel _reward2Label;
	private UIMainButton _okButton;
	private MapIcon _mapIcon;
	private UISprite _back;
	private Transform _statsBlock;

	/// <summary>
	/// Running sum of every row's score, added to by each AddStat call.
	/// </summary>
	private int _totalScore = 0;
	private float _leftX;
	private float _centerX;
	private float _rightX;

	private bool _isOkPressed;
	private bool _isRewardAnimStarted;

    /// <summary>
    /// Pending sounds, each keyed by the Time.realtimeSinceStartup value at which it is due.
    /// </summary>
    private List<KeyValuePair<float, string>> _delayedSounds = new List<KeyValuePair<float, string>>();

	private UIAnimationList _rewardAnimations = new UIAnimationList(16);
	/// <summary>
	/// Kept apart from the reward animations so the first OK press can stop only the stat rows.
	/// </summary>
	private UIAnimationList _statsAnimations = new UIAnimationList(16*4);
	
	/// <summary>
	/// Number of rows added so far; it sets each row's y position and start delay, and the delay
	/// before the rewards appear.
	/// </summary>
	private int _stats = 0;

	public static MissionFinalPopup Open() {
		return Open<MissionFinalPopup>();
	}
	
	public override bool IsCached() {
		return false;
	}

    public override float GetFadeAlpha()
    {
        return Scene.Player.missionFinalFade;
    }

	void Awake() {

		_isOkPressed = false;
		_isRewardAnimStarted = false;

		GetComponent(ref _back, "All/Back");
		GetComponent(ref _title, "All/PopupTitle");

		GetComponent(ref _rewardsLabel, "All/RewardsBlock/Rewards");
		GetComponent(ref _reward1Label, "All/RewardsBlock/Reward1Label");
		GetComponent(ref _reward2Label, "All/RewardsBlock/Reward2Label");
		
		GetComponent(ref _okButton, "All/OkButton");
		GetComponent(ref _statsBlock, "All/StatsBlock");
		GetComponent(ref _mapIcon, "All/MapIcon");
		
		_okButton.onClick = delegate() {

			if(!_isRewardAnimStarted) {
				// on first ok - we skip to the reward animation

				if(!_isOkPressed) {
					_isOkPressed = true;
			
					// The reward coroutine started by Init is still pending, but the
					// _isRewardAnimStarted check keeps the rewards from starting twice.
					_statsAnimations.Stop();
					StartCoroutine( WaitAndStartRewardAnimation(0) );
				}
	        } else {
				// on second ok = all done - we leave the screen

				var slideoffSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("mission_complete_slideoff");
				if (slideoffSound != null) {
					slideoffSound.Play();
					slideoffSound.Dispose();
				}

    	        if(onClose != null){
	            	onClose();
	        	}
    	        Close();
	        }

	    };

		// The stat columns line up with the reward labels: names at the rewards label's x, scores
		// at the first reward label's x, and multipliers in between.
		_leftX = _rewardsLabel.cachedTransform.localPosition.x;
		_rightX = _reward1Label.cachedTransform.localPosition.x;
		_centerX = _leftX + (_rightX - _leftX) * statsCenterPosPercent;

	}

	IEnumerator WaitAndStartRewardAnimation(float delay) {
		// WaitForSeconds counts scaled time, so scaling by timeScale makes the wait about delay
		// real seconds; with timeScale 0.5 and delay 2 it waits 1 scaled second, which is 2 real
		// seconds.
		yield return new WaitForSeconds(delay * Time.timeScale);

		if(!_isRewardAnimStarted) {
			_isRewardAnimStarted = true;
			
            // Drops the row sounds still queued, so skipping with OK does not leave them playing
            // over the reward reveal.
            _delayedSounds.Clear();
			AddRewardAnimations(0);
		}
		
	}

	void Start() {
		_okButton.SetText(Strings.GetString("CONTINUE"));
	}

    /// <summary>
    /// Real time is used so sounds stay in step with the row delays whatever the timeScale.
    /// </summary>
    void PlaySoundWithDelay(float delay, string soundName) {
        _delayedSounds.Add(new KeyValuePair<float, string>(Time.realtimeSinceStartup + delay, soundName));
    }
    
    void Update() {
        // Iterates backwards so RemoveAt does not shift entries that have not been checked yet.
        for(int i = _delayedSounds.Count - 1; i >= 0; --i) {
            if(_delayedSounds[i].Key <= Time.realtimeSinceStartup) {
				var sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(_delayedSounds[i].Value);
				if (sound != null) {
	                sound.Play();
					sound.Dispose();
				}
                _delayedSounds.RemoveAt(i);
            }
        }
    }

	public void Init(bool fail) {

		_rewardAnimations.Clear();
		_statsAnimations.Clear();
		
		MissionData lastMission = Singleton.game.lastMission;
		
		_title.SetText(Strings.GetString(lastMission.@class));

		MissionReward reward = Singleton.game.lastMissionReward;
		// The reward labels stay blank until AddRewardAnimations fills them.
		_rewardsLabel.text = string.Empty;
		_reward1Label.text = string.Empty;
		_reward2Label.text = string.Empty;

		_mapIcon.Init(lastMission.@class, lastMission.tier);
		
			bool targetMission = !Scene.Mission.IsRobotMission();
			MissionStatistics m = Singleton.statistics.missionStatistics;
			// Each kill is worth 50 points on a target mission and 100 on a robot mission.
			AddStat(targetMission ? Strings.GetString("Target Neutralized") : Strings.GetString("Robot Destroyed"), m.totalEnemyKills, targetMission ? 50 : 100);
			AddStat(Strings.GetString("Informant Captured"), m.informantKills, 75);
			AddStat(Strings.GetString("Focus Mode Kill"), m.pointShootingKills, 55);
			AddStat(Strings.GetString("Drone Strike Kill"), m.killsByDrone, 100);
			AddStat(Strings.GetString("Cover Destroyed"), Scene.Score.coversDestoyed, 75);
			AddStat(Strings.GetString("Weakspot Hit"), m.weakSpotHits, targetMission ? 65 : 75);
			
			// Records the total before the summary rows below; those rows still add to
			// _totalScore, but only after this call has taken its value.
			Singleton.playerInfo.statistics.AddTotalScore(_totalScore);
			// A null multiplier gives a row with no multiplier column, showing the score as given.
			AddStat(Strings.GetString("TOTAL SCORE"), null, _totalScore, Color.white);
			
			AddStat(Strings.GetString("XP GAINED"), null, reward.xp, Color.white);
		
		_okButton.PlayAppearAnimation(1.5f);

		_back.gameObject.AddComponent<UIAnimationScaleRelative>()
			.Setup(0.01f, 1.0f, 0.2f, 0.3f, Interpolators.EasingType.ExponentialOut)
			.Play();
		gameObject.AddComponent<UIAnimationAlphaPanel>()
			.Setup(0.01f, 1.0f, 0.0f, 0.3f, Interpolators.EasingType.Linear)
			.Play();

		_statsAnimations.Play();

		// Starts the rewards after the last row; with 8 rows the last starts at 0.3 + 7 * 0.3 =
		// 2.4 s and ends its count at 3.0 s, and the rewards come at 9 * 0.3 + 0.5 = 3.2 s.
		float delay = ((_stats + 1) * 0.3f + 0.50f);
		StartCoroutine( WaitAndStartRewardAnimation(delay) );

		var zoomSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("mission_complete_zoomin");
		if (zoomSound != null) {
			zoomSound.Play();
			zoomSound.Dispose();
		}
	}

	private void AddRewardAnimations(float rewardsDelay) {
		
		MissionReward reward = Singleton.game.lastMissionReward;

		_rewardsLabel.text = Strings.GetString("REWARDS");
		// The first reward label shows the sc amount when it is positive, and otherwise the rp
		// amount.
		_reward1Label.text = reward.sc > 0 ? UIUtil.FormatScCurrencyString(reward.sc, true) : UIUtil.FormatRpCurrencyString(reward.rp, true);
		// The second label is used only when both amounts are positive; then it carries the rp
		// amount.
		_reward2Label.text = reward.sc > 0 && reward.rp > 0 ? UIUtil.FormatRpCurrencyString(reward.rp, true) : null;
		
		_rewardAnimations.Clear();
		
		_rewardAnimations.Add(_rewardsLabel.gameObject.AddComponent<UIAnimationTypingText>()
			.Setup(rewardsDelay, 0.3f, Interpolators.EasingType.Linear));
		_rewardAnimations.Add(AnimationPresets.SetupPresetForText(_rewardsLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>())
			.Setup(rewardsDelay + 0.1f, 0.3f, Interpolators.EasingType.Linear));
        PlaySoundWithDelay(rewardsDelay, "mission_complete_reward_reveal");

		// The first reward's glow effect starts 0.5 s after the heading, and its fade-in and
		// distortion start 0.4 s after that.
		float reward1Delay = rewardsDelay + 0.5f;
		_rewardAnimations.Add(_reward1Label.gameObject.AddComponent<UIAnimationAlpha>()
                            .Setup(0.01f, 1, reward1Delay + 0.4f, 0.3f, Interpolators.EasingType.Linear));
		_rewardAnimations.Add(AnimationPresets.SetupPresetForText(_reward1Label.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(), 3.0f)
			.Setup(reward1Delay + 0.4f, 0.6f, Interpolators.EasingType.Linear));

		UIAnimationRewardFx reward1Fx = _reward1Label.gameObject.AddComponent<UIAnimationRewardFx>();
		// Moves the effect left by half the text width.
		reward1Fx.shift = new Vector3(-UIUtil.GetTextSize(_reward1Label).x / 2.0f, 0, 0);
		reward1Fx.scale.x = 0.66f;
		reward1Fx.delayBeforeStart = reward1Delay;
		reward1Fx.destroyOnFinish = false;
		_rewardAnimations.Add(reward1Fx);

        PlaySoundWithDelay(reward1Delay, "mission_complete_hotglow");
        
		// The second reward gets the same sequence, 0.5 s after the first, only when its label has
		// text.
		if(_reward2Label.text.Length > 0) {
			float reward2Delay = reward1Delay + 0.5f;
			_rewardAnimations.Add(_reward2Label.gameObject.AddComponent<UIAnimationAlpha>()
                                .Setup(0.01f, 1, reward2Delay + 0.4f, 0.3f, Interpolators.EasingType.Linear));
			_rewardAnimations.Add(AnimationPresets.SetupPresetForText(_reward2Label.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(), 3.0f)
								  .Setup(reward2Delay + 0.4f, 0.6f, Interpolators.EasingType.Linear));
	
			UIAnimationRewardFx reward2Fx = _reward2Label.gameObject.AddComponent<UIAnimationRewardFx>();
			reward2Fx.shift = new Vector3(-UIUtil.GetTextSize(_reward2Label).x / 2.0f, 0, 0);
			reward2Fx.scale.x = 0.66f;
			reward2Fx.delayBeforeStart = reward2Delay;
			reward2Fx.destroyOnFinish = false;
			_rewardAnimations.Add(reward2Fx);
	
            PlaySoundWithDelay(reward2Delay, "mission_complete_hotglow");
		}

		_rewardAnimations.Play();
	}
	
	private void AddStat(string name, int mult, int score) {
		AddStat(name, mult, score, statColor);
	}
	
	private void AddStat(string name, int? mult, int score, Color c) {
		// The shown score is points per unit times the count; 3 informant captures at 75 give 225.
		score *= mult.HasValue ? mult.Value : 1;
		
		_totalScore += score;

		float y = -_stats * statsSpacingY;
        // Row n starts at 0.3 + 0.3n s, so rows appear 0.3 s apart.
        float delay = 0.3f + _stats * 0.3f;
        PlaySoundWithDelay(delay, "mission_complete_textloop");

		UILabel nameLabel = AttachLabel(statTextSize, 0, _statsBlock);
		nameLabel.pivot = UIWidget.Pivot.Left;
		nameLabel.cachedTransform.localPosition = new Vector3(_leftX, y, 0);
		nameLabel.text = name;
		nameLabel.color = c;
		
		UILabel multLabel = null;
		if(mult.HasValue) {
			multLabel = AttachLabel(statTextSize, 0, _statsBlock);
			multLabel.pivot = UIWidget.Pivot.Center;
			multLabel.cachedTransform.localPosition = new Vector3(_centerX, y, 0);
			multLabel.text = string.Empty;
			multLabel.color = c;
		}
		
		UILabel scoreLabel = AttachLabel(statTextSize, 0, _statsBlock);
		scoreLabel.pivot = UIWidget.Pivot.Right;
		scoreLabel.cachedTransform.localPosition = new Vector3(_rightX, y, 0);
		scoreLabel.text = string.Empty;
		scoreLabel.color = c;

		// Incremented after y and delay are computed, so the first row sits at y 0 with a 0.3 s
		// delay.
		_stats++;
		
		_statsAnimations.Add(nameLabel.gameObject.AddComponent<UIAnimationTypingText>()
			.Setup(delay, 0.3f, Interpolators.EasingType.Linear));
		_statsAnimations.Add(AnimationPresets.SetupPresetForText(nameLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>())
			.Setup(delay + 0.1f, 0.3f, Interpolators.EasingType.Linear));

		if(multLabel != null) {
			_statsAnimations.Add(AnimationPresets.SetupPresetForText(multLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>())
					.Setup(delay + 0.2f, 0.3f, Interpolators.EasingType.Linear));
			// Counts from 0 up to the count, shown as "x3" and so on, 0.1 s after the multiplier's
			// distortion effect begins.
			_statsAnimations.Add(multLabel.gameObject.AddComponent<UIAnimationCountText>()
					.Setup(0, (int)mult.Value, delay + 0.3f, 0.3f, Interpolators.EasingType.Linear, delegate(float n) { return "x" + Mathf.RoundToInt(n); }));
		}

		_statsAnimations.Add(AnimationPresets.SetupPresetForText(scoreLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>())
							.Setup(delay + 0.2f, 0.3f, Interpolators.EasingType.Linear));
		_statsAnimations.Add(scoreLabel.gameObject.AddComponent<UIAnimationCountText>()
			.Setup(0, (int)score, delay + 0.3f, 0.3f, Interpolators.EasingType.Linear, delegate(float n) { return Mathf.RoundToInt(n).ToString(); }));
	}
	
	/// <summary>
	/// Runs the same handler as a tap, so callers get the same two-step behavior: skip to the
	/// rewards, then close.
	/// </summary>
	public void ClickOk() {
		_okButton.onClick();	
	}
}
