/*
 * Runs a chain of in-mission tutorial steps about snipers, plus a final menu step that ends the
 * whole tutorial. The first step waits until a sniper bot exists, makes it invulnerable, holds for
 * MinTutorialScriptDuration, then moves on. The second waits until that sniper wants to shoot
 * while out of cover, then makes it vulnerable and logs analytics. The third slows time, points a
 * tip at a visible change-cover button, and finishes once the player settles in a different cover.
 * Steps talk through shared globals: HUD visibility flags on Singleton.nui.hud,
 * Tutorial.playerCanShoot and the bots in Scene.CharsAll.
 */
using UnityEngine;

public class TutorialScript_HowToPlayPart3_HowToAvoidSnipersPart0 : TutorialScript
{
	/// <summary>
	/// Created lazily on the first frame after the sniper is found; while null, the minimum hold
	/// has not started.
	/// </summary>
	private GTCountdownTimer _timer;
	/// <summary>
	/// Holds the first sniper found, and also switches Update from searching to waiting.
	/// </summary>
	private Bot _sniper;

	private void Awake()
	{
	}

	private void Start()
	{
		Singleton.nui.hud.isDroneButtonVisible = true;
		Singleton.nui.hud.isRepairButtonVisible = true;
		Singleton.nui.hud.isPointShootingButtonVisible = true;
		Singleton.nui.hud.isScanButtonVisible = true;
		Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
		Singleton.nui.hud.isChangeCoverRightButtonVisible = true;
		HideTips();
		Scene.Player.minHealthPercent = 0.1f;
		Tutorial.playerCanShoot = true;
	}

	private void Update()
	{
		// Unity's bool conversion treats a destroyed bot as false, so the search starts again if
		// the sniper is removed.
		if ((bool)_sniper)
		{
			if (_timer == null)
			{
				// The timer starts only once the sniper is known, so the step lasts at least
				// MinTutorialScriptDuration after the sniper appears, not after Start.
				_timer = new GTCountdownTimer(MinTutorialScriptDuration);
			}
			else if (!_timer.IsRunning())
			{
				HideTips();
				Next<TutorialScript_HowToPlayPart3_HowToAvoidSnipersPart1>();
			}
		}
		else if (Util.DoRarely(this, "WaitForSniper", 0.5f))
		{
			foreach (Character allCharacter in Scene.CharsAll)
			{
				if (allCharacter is Bot)
				{
					Bot bot = allCharacter as Bot;
					if (bot.IsSniper())
					{
						_sniper = bot;
						// The sniper stays invulnerable until a later step clears the flag, so it
						// survives until it has had a chance to shoot.
						_sniper.isInvulnerable = true;
						// Only the first sniper in Scene.CharsAll is taken.
						break;
					}
				}
			}
		}
	}
}

public class TutorialScript_HowToPlayPart3_HowToAvoidSnipersPart1 : TutorialScript
{
	private void Awake()
	{
	}

	private void Start()
	{
		HideTips();
		Tutorial.playerCanShoot = true;
	}

	private void Update()
	{
		if (!Util.DoRarely(this, "WaitForSniper", 0.5f))
		{
			return;
		}
		foreach (Character allCharacter in Scene.CharsAll)
		{
			if (allCharacter is Bot)
			{
				Bot bot = allCharacter as Bot;
				// All three must hold at once: the bot is a sniper, wants to shoot, and is out of
				// cover.
				if (bot.IsSniper() && bot.wantToShoot && bot.IsCoveredOut())
				{
					bot.isInvulnerable = false;
					GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission3SniperAppeared);
					Next<TutorialScript_HowToPlayPart3_HowToAvoidSnipersPart2>();
				}
			}
		}
	}
}

public class TutorialScript_HowToPlayPart3_HowToAvoidSnipersPart2 : TutorialScript
{
	private Cover _initialPlayerCover;

	private void Awake()
	{
	}

	private void Start()
	{
		_initialPlayerCover = Scene.Player.GetCover();
		Singleton.nui.hud.isScanButtonVisible = false;
		Singleton.nui.hud.isPointShootingButtonVisible = false;
		Singleton.nui.hud.isPauseButtonVisible = true;
		Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
		Singleton.nui.hud.isChangeCoverRightButtonVisible = true;
		Singleton.nui.hud.hudTouch.isLeftZoneEnabled = false;
		Singleton.nui.hud.hudTouch.isRightZoneEnabled = false;
		string text = Zenmetor.Localization.Strings.GetString("You should run Tin Man! Change cover to avoid Sniper fire. Sniper Bullets will damage that special armor of yours even behind cover.");
		// The tip targets the left button if it is active, otherwise the right one; if neither is
		// active, no tip is shown, but the step still runs.
		if (((Component)Singleton.nui.hud.changeCoverLeftButton).gameObject.activeSelf)
		{
			Singleton.tutorial.tip.SetTarget(text, Singleton.nui.hud.changeCoverLeftButton.transform, TutorialTip.Side.Right, 0f, 1400, 60, Tutorial.Speakers.Maddox);
		}
		else if (((Component)Singleton.nui.hud.changeCoverRightButton).gameObject.activeSelf)
		{
			Singleton.tutorial.tip.SetTarget(text, Singleton.nui.hud.changeCoverRightButton.transform, TutorialTip.Side.Left, 0f, 1400, 60, Tutorial.Speakers.Maddox);
		}
		// Either button leads to the same handler; the handlers are removed in onDestroyDelegate.
		Singleton.nui.hud.changeCoverLeftButton.onClick += OnChangeCover;
		Singleton.nui.hud.changeCoverRightButton.onClick += OnChangeCover;
		onDestroyDelegate += delegate
		{
			// Each unsubscribe is guarded because the singleton may already be gone when this
			// script is destroyed.
			if (Singleton.Exists())
			{
				Singleton.nui.hud.changeCoverLeftButton.onClick -= OnChangeCover;
			}
			if (Singleton.Exists())
			{
				Singleton.nui.hud.changeCoverRightButton.onClick -= OnChangeCover;
			}
		};
		// The slowdown lasts until OnChangeCover calls StopBulletTime.
		Singleton.timeControl.RunBulletTime(3600f, 0.01f, 0.5f, 0.5f);
		foreach (Character allCharacter in Scene.CharsAll)
		{
			if (allCharacter is Bot)
			{
				Bot bot = allCharacter as Bot;
				if (bot.IsSniper())
				{
					// Clears invulnerability again on the first sniper found, in case the previous
					// step did not.
					bot.isInvulnerable = false;
					Debug.LogWarning("bot.isInvulnerable!!!!!!");
					break;
				}
			}
		}
	}

	/// <summary>
	/// A button press only logs the step and restores normal time; finishing waits for Update to
	/// see the player in the new cover.
	/// </summary>
	private void OnChangeCover()
	{
		GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission3CoverChanged);
		Singleton.timeControl.StopBulletTime();
	}

	private void Update()
	{
		// Both checks are needed: the cover must differ from the one stored in Start, and the
		// player must actually be in cover, not still moving between covers.
		if (Scene.Player.GetCover() != _initialPlayerCover && Scene.Player.IsInCover())
		{
			HideTips();
			Singleton.tutorial.tip.Hide();
			Singleton.nui.hud.isPointShootingButtonVisible = true;
			Singleton.nui.hud.isScanButtonVisible = true;
			Singleton.nui.hud.isPauseButtonVisible = true;
			Singleton.nui.hud.isDroneButtonVisible = true;
			Singleton.nui.hud.isRepairButtonVisible = true;
			Singleton.nui.hud.hudTouch.isLeftZoneEnabled = true;
			Singleton.nui.hud.hudTouch.isRightZoneEnabled = true;
			// The HUD buttons and touch zones are all restored before Finish, since this is the
			// last sniper step.
			Finish();
		}
	}
}

public class TutorialScript_HowToUseMenuPart3_Congratulations : TutorialScript
{
	/// <summary>
	/// Makes sure the popup opens only once, even though Update keeps running until the callback
	/// fires.
	/// </summary>
	private bool _messageWasShown;

	private void Update()
	{
		if (_messageWasShown)
		{
			return;
		}
		// Waits for both the throttled scan and IsReadyAfterLoading before looking for the home
		// screen.
		if (Util.DoRarely(this, "WaitForHomeScreen", ScreenScanTimeout) && IsReadyAfterLoading())
		{
			HomeScreen homeScreen = Singleton.nui.windowManager.FindActiveWindowOfType<HomeScreen>();
			if ((bool)homeScreen)
			{
				TutorialInfoPopup tutorialInfoPopup = TutorialInfoPopup.Open();
				// The OK callback finishes this script and then the whole tutorial; the publisher
				// content request with placement "tutorial_end" is sent only when
				// QualitySetter.PlayHavenEnabled is set.
				tutorialInfoPopup.Init(Zenmetor.Localization.Strings.GetString("TUTORIAL3_KIM_POPUP_TITLE_1"), Zenmetor.Localization.Strings.GetString("Now feel free to try out other mission types.  New mission types are unlocked with each tier.  You should use your rewards to upgrade your weapons and suit before each new OCP mission."), Zenmetor.Localization.Strings.GetString("OK"), Tutorial.Speakers.Kim, delegate
				{
					Finish();
					Singleton.tutorial.Finish();
					if (QualitySetter.PlayHavenEnabled)
					{
						PlayHavenInterface.StartPublisherContentRequestWithPreload("tutorial_end", false, false);
					}
				});
				_messageWasShown = true;
			}
		}
	}
}
