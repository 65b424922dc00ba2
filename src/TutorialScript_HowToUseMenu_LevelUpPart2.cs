/*
 * Points the tip at the level-up popup's OK button once that button is shown. When the popup is
 * gone or deactivated, the step hides the tip, starts the shop steps and logs the level-up step.
 */
#region Usings

using UnityEngine;

#endregion Usings

public class TutorialScript_HowToUseMenu_LevelUpPart2 : TutorialScript
{
    #region Fields 

    private LevelUpPopup _levelUpPopup;
    private bool _levelUpPopupOkButtonIsHighlighted;

    #endregion Fields 

    #region Constructors&Destructors 

    #endregion Constructors&Destructors 

    #region Methods 

    #region Unity Methods

    private void Awake()
    {
        // The popup is looked up only once, in Awake. If none is active, the first Update hands
        // straight over.
        _levelUpPopup = Singleton.nui.windowManager.FindActiveWindowOfType<LevelUpPopup>();
    }

    private void Update()
    {
        if (_levelUpPopup && !_levelUpPopupOkButtonIsHighlighted && _levelUpPopup.okButton.gameObject.activeSelf)
        {
            _levelUpPopupOkButtonIsHighlighted = true;
            Singleton.tutorial.tip.SetTarget(_levelUpPopup.okButton.transform, TutorialTip.Side.Left, false);
        }

        if (!_levelUpPopup || (_levelUpPopup && !_levelUpPopup.isActivated))
        {
            Singleton.tutorial.tip.Hide();
            Next<TutorialScript_HowToUseMenu_ShopScreenPart1>();

            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Menu1LevelUpReceived);
        }
    }

    #endregion

    #endregion Methods 
}
