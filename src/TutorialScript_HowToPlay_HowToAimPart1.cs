/*
 * Teaches aiming and firing. Shooting is allowed, both touch zones are enabled, and only the
 * right-zone tip shows. Update requires one second of aiming in total, summed across
 * interruptions, plus more than three kills before it hands over to HowToAimPart2. If a stage
 * starts first, the step skips to HowToFocusPart2, which waits for three enemies and the player to
 * be in cover.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_HowToAimPart1 : TutorialScript_HowToPlay_EnemyAppearanceController
{
    private GTCountdownTimer _timer;
    private int _numKills;
    /// <summary>
    /// Aim time still owed. After an interruption it takes the old timer's LeftTime(), at least
    /// 0.01, so the next timer runs only for what was left.
    /// </summary>
    private float _leftTime = 1f;

    public TutorialScript_HowToPlay_HowToAimPart1()
    {
    }

    #region Unity Methods

    private void Awake()
    {
        Tutorial.playerCanShoot = true;

        Singleton.nui.hud.isRightTouchZoneTipVisible = true;
        Singleton.nui.hud.isLeftTouchZoneTipVisible = false;

        Singleton.nui.hud.hudTouch.isLeftZoneEnabled = true;
        Singleton.nui.hud.hudTouch.isRightZoneEnabled = true;
    }

    protected override void Start()
    {
        ShowTips(string.Empty, Zenmetor.Localization.Strings.GetString("HOLD to aim and fire"), string.Empty);

        Singleton.events.onStageStarted += OnStageStarted;
        Singleton.events.onKill += OnKill;

        onDestroyDelegate += () =>
                {
                    // sometimes this event onStageStarted is called when the game is leaving tutorial, and tutorial scripts were destroyed.
                    // probably onDestroy is called after singletons are destroyed.
                    if (Singleton.Exists())
                    {
                        Singleton.events.onStageStarted -= OnStageStarted;
                        Singleton.events.onKill -= OnKill;
                    }
                };

        base.Start();
    }

    private void Update()
    {
        if (Singleton.nui.hud.IsPlayerWantsToAim() || Singleton.nui.hud.IsPlayerAiming())
        {
            if (_timer == null)
            {
                _timer = new GTCountdownTimer();
                _timer.Run(_leftTime);

                GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission1FirstTimeAiming);
            }
            else if (!_timer.IsRunning() && _numKills > 3)
            {
                HideTips();
                Singleton.nui.hud.isRightTouchZoneTipVisible = false;
                Next<TutorialScript_HowToPlay_HowToAimPart2>();
            }
        }
        else
        {
            if (_timer != null)
            {
                _leftTime = Mathf.Max(0.01f, _timer.LeftTime());
            }
            _timer = null;
        }
    }

    #endregion

    private void OnStageStarted(int stageId)
    {
        HideTips();
        Next<TutorialScript_HowToPlay_HowToFocusPart2>().Init(3, true);
    }

    /// <summary>
    /// Counts every kill event, whoever the killer is. The first one also logs the first-shooting
    /// step.
    /// </summary>
    private void OnKill(Character killer, Character victim, DamageInfo damageInfo)
    {
        _numKills++;

        if (_numKills == 1)
        {
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission1FirstTimeShooting);
        }
    }
}
