/*
 * Base for tutorial steps that run as components on one GameObject. A step hands over by calling
 * Next, which adds the next step's component to the same GameObject and then destroys the current
 * one through Finish. The _isFinished flag lets the handover happen only once, and
 * onDestroyDelegate lets subclasses unhook their event handlers on destroy.
 */
using UnityEngine;
using System;

public abstract class TutorialScript : MonoBehaviour
{
    public const float MinTutorialScriptDuration = 1.5f;
    public const float ScreenScanTimeout = 0.06666667f;

    private bool _isFinished;

    public event Action onDestroyDelegate = delegate { };

    protected virtual void OnDestroy()
    {
        onDestroyDelegate();
    }

    protected T Next<T>() where T : TutorialScript
    {
        T result = null;

        // This check will restrict from running a script more then 1 time.
        if (!_isFinished)
        {
            Tutorial.aimingTipEnabled = true;
            result = gameObject.AddComponent<T>();
        }

        Finish();

        return result;
    }

    protected void Finish()
    {
        if (!_isFinished)
        {
            _isFinished = true;
            Destroy(this);
        }
    }

    /// <summary>
    /// Clears all three HUD tips with empty strings and turns the aiming tip back on, which
    /// ShowTips turns off.
    /// </summary>
    protected void HideTips()
    {
        Tutorial.aimingTipEnabled = true;
        Singleton.nui.hud.ShowLeftTip(string.Empty);
        Singleton.nui.hud.ShowRightTip(string.Empty);
        Singleton.nui.hud.ShowCenterTip(string.Empty);
    }

    protected void ShowTips(string leftTip, string rightTip, string centralTip)
    {
        Tutorial.aimingTipEnabled = false;
        Singleton.nui.hud.ShowLeftTip(leftTip);
        Singleton.nui.hud.ShowRightTip(rightTip);
        Singleton.nui.hud.ShowCenterTip(centralTip);
    }

    protected static bool IsReadyAfterLoading()
    {
        return !Singleton.loader.IsLoading() && Singleton.nui.fader.fadeProgress > 0.7f;
    }
}
