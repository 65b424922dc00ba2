/*
 * Steers the player to the SMG category in the shop. After loading, Update checks a few times a
 * second for an active ShopScreen. When it finds one, it clears the back button and either shows
 * the investment popup, which pays the pending reward before continuing, or continues directly.
 * OnRewardReceived then locks and fades every other weapon-type plate, points the tip at the SMG
 * plate and wraps its click handler. That click restores the plates and the original handler, then
 * starts ShopScreenPart3.
 */
#region Usings

using UnityEngine;

#endregion Usings

public class TutorialScript_HowToUseMenu_ShopScreenPart2 : TutorialScript
{
    #region Fields 
    /// <summary>
    /// Set once the shop screen has been handled, so Update stops scanning and the popup is not
    /// shown twice.
    /// </summary>
    private bool _messageWasShown;
    #endregion Fields 

    #region Constructors&Destructors 

    #endregion Constructors&Destructors 

    #region Methods 

    #region Unity Methods

    private void Awake()
    {
    }

    private void Start()
    {
    }

    private void OnRewardReceived()
    {
        ShopScreen shopScreen = Singleton.nui.windowManager.FindActiveWindowOfType<ShopScreen>();
        if (shopScreen)
        {
            WeaponTypePlate smgWeaponTypePlate = null;

            WeaponTypePlate[] wtPlates = shopScreen.gameObject.GetComponentsInChildren<WeaponTypePlate>();

            foreach (var wtPlate in wtPlates)
            {
                // Plates without a weapon type are left as they are. If several plates are SMG,
                // the last one wins.
                if (wtPlate.GetWeaponType().HasValue)
                {
                    if (wtPlate.GetWeaponType().Value == WeaponData.Type.Smg)
                    {
                        smgWeaponTypePlate = wtPlate;
                    }
                    else
                    {
                        wtPlate.GetComponent<UIBaseButtonWithScale>().isDisabled = true;

                        // destroyOnFinish is false, so the component stays on the plate. The click
                        // handler can then find it and replay it with the start and end values
                        // swapped.
                        var mod = wtPlate.gameObject.AddComponent<UIAnimationAlpha>().
                            Setup(1f, 0.25f, 0.0f, 0.01f, Interpolators.EasingType.Linear);
                        mod.animateChildren = true;
                        mod.destroyOnFinish = false;
                        mod.multiplyOriginal = true;
                        mod.Play(1);
                    }
                }
            }

            if (smgWeaponTypePlate)
            {
                Singleton.tutorial.tip.SetTarget(smgWeaponTypePlate.transform, TutorialTip.Side.Top);

                UIBaseButtonWithScale smgWeaponTypePlateButton = smgWeaponTypePlate.GetComponent<UIBaseButtonWithScale>();
                // The existing onClick is kept so the wrapper can call it first and then put it
                // back, leaving the button as it was after one click.
                System.Action previousOnClick = smgWeaponTypePlateButton.onClick;
                smgWeaponTypePlateButton.onClick =
                    () =>
                        {
                            if (previousOnClick != null)
                            {
                                previousOnClick();
                            }
                            smgWeaponTypePlateButton.onClick = previousOnClick;

                            foreach (var wtPlate in wtPlates)
                            {
                                wtPlate.GetComponent<UIBaseButtonWithScale>().isDisabled = false;

                                UIAnimationAlpha mod = wtPlate.gameObject.GetComponent<UIAnimationAlpha>();
                                if (mod)
                                {
                                    mod.destroyOnFinish = true;
                                    mod.Setup(0.25f, 1.0f, 0.0f, 0.01f, Interpolators.EasingType.Linear);
                                    mod.Play();
                                }
                            }

                            Singleton.tutorial.tip.Hide();
                            Next<TutorialScript_HowToUseMenu_ShopScreenPart3>();
                        };
            }
        }
    }

    private void Update()
    {
        if (_messageWasShown == true)
            return;

        if (Util.DoRarely(this, "WaitForHomeScreen", ScreenScanTimeout))
        {
            if (IsReadyAfterLoading())
            {
                ShopScreen ss = Singleton.nui.windowManager.FindActiveWindowOfType<ShopScreen>();
                if (ss)
                {
                    // A pending tutorialSCReward above zero shows the investment popup first. Its
                    // OK callback logs the step, credits the amount as soft currency, and zeroes
                    // it so it is not paid twice. Only then does it call OnRewardReceived.
                    if (Singleton.playerInfo.stats.tutorialSCReward > 0)
                    {
                        TutorialInfoPopup popup = TutorialInfoPopup.Open();
                        // The amount string is the SC colour tag, then the SC symbol, then the
                        // reward with thousands separators (5000 becomes 5,000), followed by a
                        // white colour tag.
                        popup.Init(Zenmetor.Localization.Strings.GetString("IMPRESSIVE!"),
                                   Zenmetor.Localization.Strings.GetStringFormat("Omnicorp is impressed with your performance. They are investing {0} in furthering your development. Go pick a weapon!",
                                        string.Format("{1}{0}{2:#,###0}", UIUtil.ScSymbol, UIUtil.ToNGUIString(UIUtil.ScColor), Singleton.playerInfo.stats.tutorialSCReward, UIUtil.ToNGUIString(Color.white)) + UIUtil.ToNGUIString(Color.white)),
                                   Zenmetor.Localization.Strings.GetString("OK"), Tutorial.Speakers.Kim, () =>
                                {
                                    GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Menu1InvestmentReceived);

                                    Singleton.playerInfo.stats.EarnMoney("soft", Singleton.playerInfo.stats.tutorialSCReward, "Tutorial", "Reward", "CREDIT_IN_GAME_AWARD");
                                    Singleton.playerInfo.stats.tutorialSCReward = 0;

                                    OnRewardReceived();
                                });
                    }
                    else
                    {
                        OnRewardReceived();
                    }

                    // The back button action is cleared whether or not the popup was shown.
                    ss.SetBackButtonAction(null);
                    _messageWasShown = true;
                }
            }
        }
    }

    #endregion

    #endregion Methods 
}
