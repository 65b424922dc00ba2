/*
 * Runs the menu tutorial from a weapon upgrade through mission selection. The upgrade step only
 * supplies tip text, the completion test, the analytics step and the target node to its generic
 * base, which then chains to a base step that returns from UpgradeScreen to the home screen.
 * Mission selection locks every home button except missions and points a tip at it. When the home
 * screen closes, it unlocks the buttons and moves on, and the missions screen then shows a popup.
 * The last step selects the next story mission, points at the start button, and finishes when the
 * missions screen closes. Screens are found by throttled polling, and closes are caught through
 * windowManager.onWindowClose, which each step subscribes to in Start and removes through
 * onDestroyDelegate.
 */
using UnityEngine;

public class TutorialScript_HowToUseMenuPart2_UpgradeWeaponPart3 : TutorialScript_Base_Upgrade<TutorialScript_HowToUseMenuPart2_UpgradeWeaponPart4>
{
	protected override string GetUpgradeTip()
	{
		return Zenmetor.Localization.Strings.GetString("This node will increase your firepower.");
	}

	protected override bool IsUpgraded(UpgradeTreeNodePlate upgradeTreeNodePlate)
	{
		// An upgrade still in progress counts as done; a null plate gives false.
		return upgradeTreeNodePlate && (upgradeTreeNodePlate.IsUpgrading() || upgradeTreeNodePlate.IsUpgraded());
	}

	protected override Tutorial.Step? GetTutorialStep()
	{
		return Tutorial.Step.Menu2WeaponUpgraded;
	}

	protected override int GetTargetNodeId()
	{
		return 1;
	}
}

/// <summary>
/// The generic arguments are the step to go to next and the screen type that must be left.
/// </summary>
public class TutorialScript_HowToUseMenuPart2_UpgradeWeaponPart4 : TutorialScript_Base_BackToHomeScreen<TutorialScript_HowToUseMenuPart2_MissionSelectionPart1, UpgradeScreen>
{
}

public class TutorialScript_HowToUseMenuPart2_MissionSelectionPart1 : TutorialScript
{
	private HomeScreen _homeScreen;

	private void Start()
	{
		Singleton.nui.windowManager.onWindowClose += OnWindowClose;
		onDestroyDelegate += delegate
		{
			if (Singleton.Exists())
			{
				Singleton.nui.windowManager.onWindowClose -= OnWindowClose;
			}
		};
	}

	private void OnWindowClose(NUIWindow window)
	{
		// A reference match against the last home screen found; closes seen before any scan found
		// it are ignored.
		if (window == _homeScreen)
		{
			_homeScreen.consumablesButton.isDisabled = false;
			_homeScreen.missionsButton.isDisabled = false;
			// The social button stays disabled even after the other buttons are unlocked.
			_homeScreen.socialButton.isDisabled = true;
			_homeScreen.weaponsButton.isDisabled = false;
			_homeScreen.suitUpgradeButton.isDisabled = false;
			_homeScreen.weaponUpgradeButton.isDisabled = false;
			_homeScreen.weaponSwapButton.isDisabled = false;
			Next<TutorialScript_HowToUseMenuPart2_MissionSelectionPart2>();
		}
	}

	private void Update()
	{
		if (!Util.DoRarely(this, "WaitForHomeScreen", ScreenScanTimeout) || !IsReadyAfterLoading())
		{
			return;
		}
		// The screen is looked up again on every scan, so the locks and the tip are reapplied to
		// whichever home screen is active.
		_homeScreen = Singleton.nui.windowManager.FindActiveWindowOfType<HomeScreen>();
		if ((bool)_homeScreen)
		{
			_homeScreen.consumablesButton.isDisabled = true;
			_homeScreen.missionsButton.isDisabled = false;
			_homeScreen.socialButton.isDisabled = true;
			_homeScreen.weaponsButton.isDisabled = true;
			_homeScreen.suitUpgradeButton.isDisabled = true;
			_homeScreen.weaponUpgradeButton.isDisabled = true;
			_homeScreen.weaponSwapButton.isDisabled = true;
			Singleton.tutorial.tip.SetTarget(_homeScreen.missionsButton.transform, TutorialTip.Side.Left);
		}
	}
}

public class TutorialScript_HowToUseMenuPart2_MissionSelectionPart2 : TutorialScript
{
	private bool _messageWasShown;

	private void Awake()
	{
	}

	private void Start()
	{
	}

	private void Update()
	{
		if (_messageWasShown)
		{
			return;
		}
		// Unlike the home screen steps, this scan does not wait for IsReadyAfterLoading.
		if (Util.DoRarely(this, "WaitForMissionScreen", ScreenScanTimeout))
		{
			MissionsScreen missionsScreen = Singleton.nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
			if ((bool)missionsScreen)
			{
				// The back action stays cleared through this step and the next;
				// MissionSelectionPart3 sets it back to OpenHomeScreen when the screen closes.
				missionsScreen.SetBackButtonAction(null);
				missionsScreen.startButton.isDisabled = true;
				Singleton.tutorial.tip.Hide();
				TutorialInfoPopup tutorialInfoPopup = TutorialInfoPopup.Open();
				tutorialInfoPopup.Init(Zenmetor.Localization.Strings.GetString("OCP MISSIONS"), Zenmetor.Localization.Strings.GetString("OK, here are the REAL tests. Only the EM-208 has made it through these VR missions!"), Zenmetor.Localization.Strings.GetString("OK"), Tutorial.Speakers.Maddox, delegate
				{
					Next<TutorialScript_HowToUseMenuPart2_MissionSelectionPart3>();
				});
				// Set as soon as the popup opens so it is not opened again; the step advances only
				// from the popup's OK callback.
				_messageWasShown = true;
			}
		}
	}
}

public class TutorialScript_HowToUseMenuPart2_MissionSelectionPart3 : TutorialScript
{
	private MissionsScreen _missionsScreen;
	/// <summary>
	/// Keeps the mission selection and tip setup to one time, even though _missionsScreen is looked
	/// up again on every scan.
	/// </summary>
	private bool _missionSelected;

	private void Awake()
	{
	}

	private void Start()
	{
		Singleton.nui.windowManager.onWindowClose += OnWindowClose;
		onDestroyDelegate += delegate
		{
			if (Singleton.Exists())
			{
				Singleton.nui.windowManager.onWindowClose -= OnWindowClose;
			}
		};
	}

	private void OnWindowClose(NUIWindow window)
	{
		if (window == _missionsScreen)
		{
			Singleton.tutorial.tip.Hide();
			_missionsScreen.SetBackButtonAction(Singleton.nui.OpenHomeScreen);
			_missionsScreen.areTutorialBlindBoxesOpened = true;
			Finish();
			GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Menu2MissionSelected);
		}
	}

	private void Update()
	{
		// Scanning waits until the map camera stops moving.
		if (!Home.instance.mapView.mapCamera.InMove() && Util.DoRarely(this, "WaitForMissionScreen", ScreenScanTimeout))
		{
			_missionsScreen = Singleton.nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
			if ((bool)_missionsScreen && !_missionSelected)
			{
				_missionsScreen.SetBackButtonAction(null);
				// The start button is found by its hierarchy path, so renaming or moving those
				// objects breaks this lookup.
				Transform transform = _missionsScreen.transform.Find("Right/InfoPanel/StartButton");
				Singleton.tutorial.tip.SetTarget(null, Vector3.zero, transform.transform, TutorialTip.Side.Left, 20f, int.MaxValue, 80, Tutorial.Speakers.Kim, null, true, "story");
				_missionsScreen.SelectMissionClass("story");
				// Selects the player's next story mission by id, after switching the class to
				// "story".
				_missionsScreen.SelectMission(Singleton.playerInfo.missions.nextStory.id);
				_missionsScreen.startButton.isDisabled = false;
				// Cleared for the duration of this step and set back to true in OnWindowClose.
				_missionsScreen.areTutorialBlindBoxesOpened = false;
				_missionSelected = true;
			}
		}
	}
}
