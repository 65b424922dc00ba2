/*
 * Runs the menu tutorial steps that lock down the shop, home and missions screens, plus a helper
 * component that replays a plate's fade. Each step polls the window manager, mostly throttled by
 * Util.DoRarely with ScreenScanTimeout, until its screen is active. It then disables buttons, sets
 * tips or popups and calls Next<T>(). ShopScreenPart3 fades and disables weapon plates above tier
 * 1; ShopScreenPart4 waits for a second weapon and installs a one-time back action that restores
 * them. The mission steps then steer the player from the home screen to the escalation mission
 * class and finish when the missions screen closes.
 */
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Gives a UIAnimationAlpha one more run. It waits until the animator is disabled, then re-enables
/// it, plays it and removes itself. It also removes itself when no animator is present.
/// </summary>
public class UITutorialAnimationPlayer : MonoBehaviour
{
    UIAnimationAlpha _animator;

    void Start()
    {
        _animator = gameObject.GetComponent<UIAnimationAlpha>();
        if (!_animator) Destroy(this);
    }

    void Update()
    {
        // Unity's == null also catches an animator that was destroyed after Start.
        if (_animator == null)
        {
            Destroy(this);
            return;
        }
        
        if (_animator.enabled == false)
        {
            _animator.enabled = true;
            _animator.Play();
            Destroy(this);
        }
    }
}


public class TutorialScript_HowToUseMenu_ShopScreenPart3 : TutorialScript
{
    void Awake()
    {
    }

    void Start()
    {
    }

    void Update()
    {
        if (Util.DoRarely(this, "WaitForHomeScreen", ScreenScanTimeout) && IsReadyAfterLoading())
        {
            ShopScreen shopScreen = Singleton.nui.windowManager.FindActiveWindowOfType<ShopScreen>();
            if (shopScreen)
            {
                // The true argument includes inactive plates, so they are locked too.
                CommonShopItemPlate[] weaponPlates = shopScreen.gameObject.GetComponentsInChildren<CommonShopItemPlate>(true);
                foreach (CommonShopItemPlate p in weaponPlates)
                {
                    // Only weapons above tier 1 are locked. The animator is kept after it finishes
                    // (destroyOnFinish false), so Part4 can find it with GetComponent and run the
                    // mirrored 0.25-to-1 setup.
                    if (Singleton.data.weapons[p.item.id].tier > 1)
                    {
                        p.gameObject.GetComponent<UIBaseButton>().isDisabled = true;
                        var animator = p.gameObject.AddComponent<UIAnimationAlpha>().Setup(1f, 0.25f, 0f, 0.01f, Interpolators.EasingType.Linear);
                        animator.animateChildren = true;
                        animator.destroyOnFinish = false;
                        animator.multiplyOriginal = true;
                        animator.playOnStart = true;
                        animator.Play();
                        p.gameObject.AddComponent<UITutorialAnimationPlayer>();
                    }
                }
                // Cleared here; Part4 installs a replacement once the player owns a second weapon.
                shopScreen.SetBackButtonAction(null);
                Next<TutorialScript_HowToUseMenu_ShopScreenPart4>();
            }
        }
    }
}


public class TutorialScript_HowToUseMenu_ShopScreenPart4 : TutorialScript
{
    /// <summary>
    /// Lets the tip and the back action be set up once, although the weapon-count test stays true
    /// every frame after the purchase.
    /// </summary>
    bool _backButtonActionRestored;
    
    void Awake()
    {
    }

    void Start()
    {
    }

    void Update()
    {
        // Runs every frame without DoRarely; owning more than one weapon is the signal to move on.
        if (Singleton.playerInfo.weapons.EnumerateWeapons().Length > 1)
        {
            ShopScreen shopScreen = Singleton.nui.windowManager.FindActiveWindowOfType<ShopScreen>();
            if (shopScreen && !_backButtonActionRestored)
            {
                _backButtonActionRestored = true;
                
                HomeOverlay overlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
                if (overlay)
                {
                    var target = overlay.transform.Find("TopMenu/BackButton");
                    Singleton.tutorial.tip.SetTarget(target, TutorialTip.Side.Bottom);
                }

                // Collected now and captured by the lambda, so a back press acts on the plates
                // that existed when the action was installed.
                CommonShopItemPlate[] weaponPlates = shopScreen.gameObject.GetComponentsInChildren<CommonShopItemPlate>(true);
                shopScreen.SetBackButtonAction(() =>
                {
                    foreach (CommonShopItemPlate p in weaponPlates)
                    {
                        // Every plate is re-enabled, not only the locked ones, but only locked
                        // plates carry an animator to fade back.
                        p.gameObject.GetComponent<UIBaseButton>().isDisabled = false;
                        var animator = p.gameObject.GetComponent<UIAnimationAlpha>();
                        if (animator)
                        {
                            animator.playOnStart = true;
                            animator.destroyOnFinish = true;
                            animator.Setup(0.25f, 1f, 0f, 0.01f, Interpolators.EasingType.Linear);
                            animator.Play();
                            if (!p.gameObject.GetComponent<UITutorialAnimationPlayer>())
                            {
                                p.gameObject.AddComponent<UITutorialAnimationPlayer>();
                            }
                        }
                    }
                    Singleton.nui.OpenHomeScreen();
                    // Swapping in OpenHomeScreen makes the restore run only on the first back
                    // press; the lambda can run after this step has already moved on.
                    shopScreen.SetBackButtonAction(Singleton.nui.OpenHomeScreen);
                });
                Next<TutorialScript_HowToUseMenu_MissionSelectionPart1>();
            }
        }
    }
}


public class TutorialScript_HowToUseMenu_MissionSelectionPart1 : TutorialScript
{
    /// <summary>
    /// Overwritten on every poll, so OnWindowClose compares against the most recently found home
    /// screen.
    /// </summary>
    HomeScreen _homeScreen;
    
    void Awake()
    {
    }
    
    void Start()
    {
        Singleton.nui.windowManager.onWindowClose += OnWindowClose;
        onDestroyDelegate += () => {
            if (Singleton.Exists())
            {
                Singleton.nui.windowManager.onWindowClose -= OnWindowClose;
            }
        };
    }
    
    void OnWindowClose(NUIWindow window)
    {
        // Closing that home screen re-enables every button except social and moves to Part2.
        if (window == _homeScreen)
        {
            _homeScreen.consumablesButton.isDisabled = false;
            _homeScreen.missionsButton.isDisabled = false;
            _homeScreen.socialButton.isDisabled = true;
            _homeScreen.weaponsButton.isDisabled = false;
            _homeScreen.suitUpgradeButton.isDisabled = false;
            _homeScreen.weaponUpgradeButton.isDisabled = false;
            _homeScreen.weaponSwapButton.isDisabled = false;
            
            Next<TutorialScript_HowToUseMenu_MissionSelectionPart2>();
        }
    }
    
    void Update()
    {
        // Each poll reapplies the lock and the tip, keeping only the missions button usable.
        if (Util.DoRarely(this, "WaitForHomeScreen", ScreenScanTimeout) && IsReadyAfterLoading())
        {
            _homeScreen = Singleton.nui.windowManager.FindActiveWindowOfType<HomeScreen>();
            if (_homeScreen)
            {
                _homeScreen.consumablesButton.isDisabled = true;
                _homeScreen.missionsButton.isDisabled = false;
                _homeScreen.socialButton.isDisabled = true;
                _homeScreen.weaponsButton.isDisabled = true;
                _homeScreen.suitUpgradeButton.isDisabled = true;
                _homeScreen.weaponUpgradeButton.isDisabled = true;
                _homeScreen.weaponSwapButton.isDisabled = true;
                Singleton.tutorial.tip.SetTarget(Strings.GetString("You're Ready! Let's get you into those simulations ASAP."), _homeScreen.missionsButton.transform, TutorialTip.Side.Left, 0.0f, 900, 60, Tutorial.Speakers.Kim);
            }
        }
    }
}


public class TutorialScript_HowToUseMenu_MissionSelectionPart2 : TutorialScript
{
    bool _messageWasShown;
    
    void Awake()
    {
    }
    
    void Start()
    {
    }
    
    void Update()
    {
        // Once the popup is open nothing more happens here; its OK callback advances to Part3.
        if (_messageWasShown)
        {
            return;
        }
     
        if (Util.DoRarely(this, "WaitForMissionScreen", ScreenScanTimeout))
        {
            MissionsScreen missionsScreen = Singleton.nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
            if (missionsScreen)
            {
                // Back is cleared and start stays disabled while the popup is up; Part3 re-enables
                // start.
                missionsScreen.SetBackButtonAction(null);
                missionsScreen.startButton.isDisabled = true;
                Singleton.tutorial.tip.Hide();
                TutorialInfoPopup popup = TutorialInfoPopup.Open();
                popup.Init(Zenmetor.Localization.Strings.GetString("VR MISSIONS"), 
                    Zenmetor.Localization.Strings.GetString("Here's where I'm in control, Tin Man. I've set up various simulation tests I know you're not gonna pass. Go ahead and try 'em out. I’ll start 'em out easy."),
                    Zenmetor.Localization.Strings.GetString("OK"),
                    Tutorial.Speakers.Maddox,
                    () =>
                    {
                        Next<TutorialScript_HowToUseMenu_MissionSelectionPart3>();
                    });
                _messageWasShown = true;
            }
        }
    }
}


public class TutorialScript_HowToUseMenu_MissionSelectionPart3 : TutorialScript
{
    MissionsScreen _missionsScreen;
    
    /// <summary>
    /// Makes the selection run once, even though the screen keeps being looked up.
    /// </summary>
    bool _missionSelected;

    void Awake()
    {
    }
    
    void Start()
    {
        Singleton.nui.windowManager.onWindowClose += OnWindowClose;
        onDestroyDelegate += () => {
            if (Singleton.Exists())
            {
                Singleton.nui.windowManager.onWindowClose -= OnWindowClose;
            }
        };
    }
    
    void OnWindowClose(NUIWindow window)
    {
        // Closing the missions screen restores its back action, sets the blind boxes flag back to
        // true, logs the step and finishes this tutorial.
        if (window == _missionsScreen)
        {
            Singleton.tutorial.tip.Hide();
            
            _missionsScreen.SetBackButtonAction(Singleton.nui.OpenHomeScreen);
            _missionsScreen.areTutorialBlindBoxesOpened = true;
            
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Menu1MissionSelected);
            Finish();
        }
    }
    
    void Update()
    {
        // Waits for the map camera to stop moving before touching the missions screen.
        if (!Home.instance.mapView.mapCamera.InMove() && Util.DoRarely(this, "WaitForMissionScreen", ScreenScanTimeout))
        {
            _missionsScreen = Singleton.nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
            if (_missionsScreen && !_missionSelected)
            {
                _missionsScreen.SetBackButtonAction(null);
                var target = _missionsScreen.transform.Find("Right/InfoPanel/StartButton");
                Singleton.tutorial.tip.SetTarget((string)null, Vector3.zero, target.transform, TutorialTip.Side.Left, 20.0f, int.MaxValue, 80, Tutorial.Speakers.Kim, null, true, "escalation");
                _missionsScreen.SelectMissionClass("escalation");
                // Selects the escalation class, then the mission that
                // Singleton.playerInfo.missions.NextOf returns for that class.
                _missionsScreen.SelectMission(Singleton.playerInfo.missions.NextOf("escalation").id);
                _missionsScreen.areTutorialBlindBoxesOpened = false;
                _missionsScreen.startButton.isDisabled = false;
                _missionSelected = true;
            }
        }
    }
}
