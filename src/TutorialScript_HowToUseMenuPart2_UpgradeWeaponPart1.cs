/*
 * Opens weapon upgrades on the home screen. The step locks every home button except weapon upgrade
 * and, once IsReadyAfterLoading allows, points a tip at that button and calls Next<T>() in the
 * same frame. Closing the captured home screen unlocks all its buttons, social included, and hides
 * the tip.
 */
using UnityEngine;
using Zenmetor.Localization;

public class TutorialScript_HowToUseMenuPart2_UpgradeWeaponPart1 : TutorialScript
{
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
        // The extra null test keeps a null window from matching a null _homeScreen and
        // dereferencing it.
        if (window == _homeScreen && _homeScreen != null)
        {
            _homeScreen.consumablesButton.isDisabled = false;
            _homeScreen.missionsButton.isDisabled = false;
            _homeScreen.socialButton.isDisabled = false;
            _homeScreen.weaponsButton.isDisabled = false;
            _homeScreen.suitUpgradeButton.isDisabled = false;
            _homeScreen.weaponUpgradeButton.isDisabled = false;
            _homeScreen.weaponSwapButton.isDisabled = false;
            
            Singleton.tutorial.tip.Hide();
        }
    }
    
    void Update()
    {
        // Searches every frame until a home screen is found; the lock is applied once for each
        // screen found.
        if (_homeScreen == null)
        {
            _homeScreen = Singleton.nui.windowManager.FindActiveWindowOfType<HomeScreen>();
            if (_homeScreen)
            {
                _homeScreen.consumablesButton.isDisabled = true;
                _homeScreen.missionsButton.isDisabled = true;
                _homeScreen.socialButton.isDisabled = true;
                _homeScreen.weaponsButton.isDisabled = true;
                _homeScreen.suitUpgradeButton.isDisabled = true;
                _homeScreen.weaponUpgradeButton.isDisabled = false;
                _homeScreen.weaponSwapButton.isDisabled = true;
            }
        }

        if (_homeScreen && IsReadyAfterLoading())
        {
            // This longer SetTarget overload also passes the home screen's weapon plate window.
            Singleton.tutorial.tip.SetTarget(Strings.GetString("Weapon upgrades are now online."), 
                Vector3.zero, _homeScreen.weaponUpgradeButton.transform, TutorialTip.Side.Bottom, 20.0f, int.MaxValue, 80, 
                Tutorial.Speakers.Kim, null, true, _homeScreen.GetWeaponPlateWindow());
            Next<TutorialScript_HowToUseMenuPart2_UpgradeWeaponPart3>();
        }
    }
}
