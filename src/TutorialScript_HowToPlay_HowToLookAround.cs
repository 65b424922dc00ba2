/*
 * Teaches looking out from cover. Shooting is blocked, the left zone is enabled and a scouting tip
 * is shown. Once the player has looked around for one second in total, with progress kept across
 * breaks, the step moves on to HowToAimPart1. A stage start skips ahead to HowToFocusPart2.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_HowToLookAround : TutorialScript_HowToPlay_EnemyAppearanceController
{
    private GTCountdownTimer _timer;
    private float _leftTime = 1f;

    public TutorialScript_HowToPlay_HowToLookAround()
    {
    }

    private void Awake()
    {
        Tutorial.playerCanShoot = false;
    }

    protected override void Start()
    {
        ShowTips(Zenmetor.Localization.Strings.GetString("SCOUT enemies from cover."), string.Empty, string.Empty);
        Singleton.nui.hud.hudTouch.isLeftZoneEnabled = true;

        Singleton.events.onStageStarted += OnStageStarted;

        onDestroyDelegate += () =>
                {
                    // sometimes this event onStageStarted is called when the game is leaving tutorial, and tutorial scripts were destroyed.
                    // probably onDestroy is called after singletons are destroyed.
                    if (Singleton.Exists())
                        Singleton.events.onStageStarted -= OnStageStarted;
                };

        base.Start();
    }

    private void Update()
    {
        if (Singleton.nui.hud.IsPlayerLookingAround())
        {
            if (_timer == null)
            {
                _timer = new GTCountdownTimer();
                _timer.Run(_leftTime);
            }
            else if (!_timer.IsRunning())
            {
                HideTips();
                Next<TutorialScript_HowToPlay_HowToAimPart1>();
            }
        }
        else
        {
            if (_timer != null)
            {
                // Keeps the interrupted timer's remaining time, at least 0.01, so the next look
                // resumes the count.
                _leftTime = Mathf.Max(0.01f, _timer.LeftTime());
            }
            _timer = null;
        }
    }

    private void OnStageStarted(int stageId)
    {
        HideTips();
        // The next step waits for three enemies in cover and the player in cover before
        // continuing.
        Next<TutorialScript_HowToPlay_HowToFocusPart2>().Init(3, true);
    }
}
