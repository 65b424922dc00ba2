/*
 * Shows a tip with a speaker next to the health bar, without an arrow, for the duration set by
 * Init. When that time is up, it restores the arrow, calls the subclass's OnTimeout and finishes.
 * Init has to be called before Start reads the text and speaker.
 */
using UnityEngine;

public abstract class TutorialScript_ShowUnblockingMessage : TutorialScript
{
    private float _duration;
    private string _text;
    private Tutorial.Speakers _speaker;
    private StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);

    public void Init(float duration, string text, Tutorial.Speakers speaker)
    {
        _duration = duration;
        _text = text;
        _speaker = speaker;
    }

    protected virtual void Start()
    {
        Singleton.tutorial.tip.SetTarget(_text, Singleton.nui.hud.healthBar.transform, TutorialTip.Side.Bottom, 0, 0, 60, _speaker);
        Singleton.tutorial.tip.isArrowVisible = false;
        _scriptTimer.Start();
    }

    protected virtual void Update()
    {
        if (_scriptTimer.time >= _duration)
        {
            Singleton.tutorial.tip.isArrowVisible = true;
            OnTimeout();
            Finish();
        }
    }

    protected abstract void OnTimeout();
}
