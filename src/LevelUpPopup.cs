/*
 * Level-up popup. When it activates it plays a stinger, hides the claim button and the reward
 * label, and polls until the Animation component stops before showing the button. Pressing the
 * button runs DelayedClose. That coroutine shows the current level's hard-currency reward and
 * flies, fades and scales it onto the HomeOverlay's hard-currency label. When the move ends, the
 * level-up is resolved in the player's stats and the popup closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Zenmetor.Localization;

public class LevelUpPopup : NUIPopup {

	private UIMainButton _okButton;
	public UIBaseButton okButton {
		get { return _okButton; }
	}
	
	private UILabel _titleText;
	private UILabel _rewardLabel;
	private LogoOCP _logoOCP;
	public AnimationCurve logoRotationSpeed;
	public AnimationCurve goldRotationY;
	[Compact]
	public Vector3 fxPosition = new Vector3(0,0,6.73f);
	[Compact]
	public Vector3 rotationAxis = Vector3.up;
	private StopwatchTimer _animTime = new StopwatchTimer();


	
	private Animation _animation;
	public GameObject logo;
	public GameObject levelUpFx;

	public static LevelUpPopup Open()
	{
		return Open<LevelUpPopup>();
	}

	public override bool IsCached() {
		return false;
	}

	void Awake() {
		// Child components are looked up by name once; OnActivate and the coroutines assume they
		// were found.
		GetComponent(ref _okButton, "OkButton");
		GetComponent(ref _titleText, "TitleLabel");
		GetComponent(ref _rewardLabel, "RewardLabel");
		_animation = GetComponent<Animation>();
	}

	void Start() {
		_okButton.SetText(Strings.GetString("CLAIM REWARD"));
		// Assignment replaces any earlier handlers. The close is run as a coroutine so the reward
		// can animate before closing.
		_okButton.onClick = delegate() {
			StartCoroutine(DelayedClose());
		};
	}

	protected override void OnActivate ()
	{
		StartCoroutine( LevelUpAnimation() );
		_okButton.gameObject.SetActive(false);
		_rewardLabel.gameObject.SetActive(false);

		App.Instance.PlayStinger("STING_levelup",4f,0.5f,0.5f);
		
		base.OnActivate ();
	}

	IEnumerator LevelUpAnimation() {
		// Checked once per end of frame until the legacy Animation stops playing.
		while(_animation.isPlaying) {
			yield return new WaitForEndOfFrame();
		}
		_okButton.gameObject.SetActive(true);
	}

	public void ShowGold() {

	}

	public void ShowLevelUpFx() {
		logo.SetActive(false);
		levelUpFx.SetActive(true);
	}
	
	IEnumerator DelayedClose() {

		// activate reward label
		_animTime.Start();
		_okButton.gameObject.SetActive(false);
		_rewardLabel.gameObject.SetActive(true);

		// The reward shown is rewardHard from the current level's data, formatted as hard
		// currency.
		_rewardLabel.text = UIUtil.FormatHcCurrencyString(Singleton.data.GetCurrentLevelData().rewardHard, true);
		
		// The move, the fade (1 to 0.3) and the scale each wait this 1 s and then run for 0.6 s,
		// so all three play together.
		float flyAwayDelay = 1.0f;

		// Needs an active HomeOverlay, since its hcLabel is the fly-to target.
		HomeOverlay homeOverlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
		UILabel hcLabelSource = homeOverlay.hcLabel;

		// The target is the overlay label's world position turned into the reward label parent's
		// local space, so the move ends on that label.
		UIAnimationMoveAbsolute moveAnim = _rewardLabel.gameObject.AddComponent<UIAnimationMoveAbsolute>()
			.Setup(_rewardLabel.cachedTransform.localPosition, _rewardLabel.cachedTransform.parent.InverseTransformPoint(hcLabelSource.cachedTransform.position), flyAwayDelay, 0.6f, Interpolators.EasingType.ExponentialOut);
		// Kept after it finishes so that its isPlaying can still be polled below.
		moveAnim.destroyOnFinish = false;
		_rewardLabel.gameObject.AddComponent<UIAnimationAlpha>()
			.Setup(1.0f, 0.3f, 0.0f, 0.6f, Interpolators.EasingType.Linear).delayBeforeStart = flyAwayDelay;
		_rewardLabel.gameObject.AddComponent<UIAnimationScaleAbsolute>()
			.Setup(_rewardLabel.cachedTransform.localScale, hcLabelSource.cachedTransform.localScale, 0.0f, 0.6f, Interpolators.EasingType.Linear).delayBeforeStart = flyAwayDelay;
		_rewardLabel.PlayAllUIAnimations();

		while(moveAnim.isPlaying) {
			yield return new WaitForEndOfFrame();
		}

		// The level-up is resolved only after the fly-away ends, and then the popup closes.
		Singleton.playerInfo.stats.ResolveLevelUp();
		Close();

		yield break;
	}

}
