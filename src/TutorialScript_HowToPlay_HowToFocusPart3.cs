/*
 * Teaches Focus Mode. Start hides most HUD buttons, disables both touch zones, points the tip at
 * the point-shooting button and starts a long bullet time. Once point shooting is active, the
 * touch zones return. The first shot in that mode logs the step, restores the pause and cover
 * buttons, and finishes without starting a next step.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_HowToFocusPart3 : TutorialScript
{
    /// <summary>
    /// Set on the first frame point shooting is active, so the tips are hidden and the zones
    /// enabled only once.
    /// </summary>
    private bool _pointShootingControlsAreEnabled;

    public TutorialScript_HowToPlay_HowToFocusPart3()
    {
    }

    private void Awake()
    {
    }

    private void Start()
    {
        Singleton.nui.hud.isScanButtonVisible = false;
        Singleton.nui.hud.isPointShootingButtonVisible = true;
        Singleton.nui.hud.isPauseButtonVisible = false;
        Singleton.nui.hud.isChangeCoverLeftButtonVisible = false;
        Singleton.nui.hud.isChangeCoverRightButtonVisible = false;

        Singleton.nui.hud.hudTouch.isLeftZoneEnabled = false;
        Singleton.nui.hud.hudTouch.isRightZoneEnabled = false;

        Singleton.tutorial.tip.SetTarget(Zenmetor.Localization.Strings.GetString("Press Focus Mode to perform powerful attacks."), Singleton.nui.hud.pointShootingButton.transform, TutorialTip.Side.Top);

        Singleton.timeControl.RunBulletTime(3600, 0.01f, 0.5f, 0.5f);
        Tutorial.pointShootingBulletCameraEnabled = true;
    }

    private void Update()
    {
        if (Singleton.nui.hud.IsPointShootingActive())
        {
            if (!_pointShootingControlsAreEnabled)
            {
                _pointShootingControlsAreEnabled = true;

                HideTips();
                Singleton.tutorial.tip.Hide();

                Singleton.nui.hud.hudTouch.isLeftZoneEnabled = true;
                Singleton.nui.hud.hudTouch.isRightZoneEnabled = true;
            }

            // Finish destroys this component, so this branch is reached only until that destroy
            // takes effect.
            if (Singleton.nui.hud.IsPlayerShootingWithPointShooting())
            {
                GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission1FocusMode);

                Singleton.tutorial.tip.Hide();

                Singleton.nui.hud.isPauseButtonVisible = true;
                Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
                Singleton.nui.hud.isChangeCoverRightButtonVisible = true;

                Finish();
            }
        }
    }
}
