/*
 * Waits up to one second for a level-up popup. If one is found, the level-up steps follow; if the
 * timer runs out first, the shop steps start instead.
 */
#region Usings

using UnityEngine;

#endregion Usings

public class TutorialScript_HowToUseMenu_LevelUpPart1 : TutorialScript
{
    #region Fields 
    private GTCountdownTimer _waitTimer = new GTCountdownTimer();
    private const float LevelUpPopupMustAppearInTimeSec = 1f;
    #endregion Fields 

    #region Constructors&Destructors 

    #endregion Constructors&Destructors 

    #region Methods 

    #region Unity Methods

    private void Awake()
    {
        _waitTimer.Run(LevelUpPopupMustAppearInTimeSec);
    }

    private void Update()
    {
        if (Util.DoRarely(this, "WaitForLevelUpScreen", ScreenScanTimeout))
        {
            LevelUpPopup popup = Singleton.nui.windowManager.FindActiveWindowOfType<LevelUpPopup>();
            if (popup)
            {
                Next<TutorialScript_HowToUseMenu_LevelUpPart2>();
            }
        }

        // This is checked every frame, including the frame a popup was found. In that case Next
        // ignores the second handover because the step is already finished.
        if (!_waitTimer.IsRunning())
        {
            Next<TutorialScript_HowToUseMenu_ShopScreenPart1>();
        }
    }

    #endregion

    #endregion Methods 
}
