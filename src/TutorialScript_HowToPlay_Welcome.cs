/*
 * First step of the play tutorial. Awake hides the special HUD buttons, shows only the left-zone
 * tip with both touch zones off, turns on alternative controls and starts a stopwatch. Start stops
 * the player's health from going below 10% and passes the existing enemies to OnCharacterAdded. At
 * least one second after Awake, once loading has finished, Update opens the welcome popup once and
 * pauses the game. Pressing the popup's button resumes play and starts HowToLookAround.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_Welcome : TutorialScript_HowToPlay_EnemyAppearanceController
{
    private bool _messageWasShown;
    private StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);

    public TutorialScript_HowToPlay_Welcome()
    {
    }

    #region Unity Methods

    private void Awake()
    {
        Singleton.nui.hud.isDroneButtonVisible = false;
        Singleton.nui.hud.isRepairButtonVisible = false;
        Singleton.nui.hud.isPointShootingButtonVisible = false;
        Singleton.nui.hud.isScanButtonVisible = false;
        Singleton.nui.hud.isChangeCoverLeftButtonVisible = false;
        Singleton.nui.hud.isChangeCoverRightButtonVisible = false;

        Singleton.nui.hud.isRightTouchZoneTipVisible = false;
        Singleton.nui.hud.isLeftTouchZoneTipVisible = true;

        Singleton.nui.hud.hudTouch.isLeftZoneEnabled = false;
        Singleton.nui.hud.hudTouch.isRightZoneEnabled = false;

        Singleton.settings.AlternativeControls = true;

        _scriptTimer.Start();
    }

    protected override void Start()
    {
        Scene.Player.minHealthPercent = 0.1f; // This is done in order not to have 0% health on first mission, which is sadness :(

        foreach (Character enemy in Scene.Enemies)
        {
            OnCharacterAdded(enemy);
        }

        base.Start();
    }

    private void Update()
    {
        // _messageWasShown lets the popup open only once. The one-second wait counts from Awake on
        // the stopwatch.
        if (IsReadyAfterLoading() && !_messageWasShown && _scriptTimer.time >= 1.0f)
        {
            Tutorial.missionStartingShowIsPaused = true;

            TutorialInfoPopup popup = TutorialInfoPopup.Open();
            popup.Init(Zenmetor.Localization.Strings.GetString("TUTORIAL_POPUP_1_TITLE"), Zenmetor.Localization.Strings.GetString("I am Jae Kim, assistant to Dr. Norton. Mattox and I will be helping you with your Simulator training."),
                        Zenmetor.Localization.Strings.GetString("NEXT"), Tutorial.Speakers.Kim, () =>
                        {
                            Tutorial.missionStartingShowIsPaused = false;
                            TimeControl.Pause(false, TimeControl.PauseTypes.Misc);
                            Next<TutorialScript_HowToPlay_HowToLookAround>();
                        });

            // The pause is set after the popup opens and is cleared in its callback before the
            // next step is added.
            TimeControl.Pause(true, TimeControl.PauseTypes.Misc);

            _messageWasShown = true;
        }
    }

    #endregion
}
