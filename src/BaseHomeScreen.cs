/*
 * Base for home screens that share one home overlay: on activation it asks the shop data to reload
 * and, unless a subclass opts out, opens the overlay. It closes the overlay again on deactivation.
 * The back-button helpers forward to whichever overlay is open and do nothing when there is none.
 */
using System;
using UnityEngine;

public abstract class BaseHomeScreen : NUIScreen
{
    protected HomeOverlay _homeOverlay;

    /// <summary>
    /// Subclasses return false to get no overlay, in which case every back-button helper becomes a
    /// no-op.
    /// </summary>
    protected virtual bool IsWithHomeOverlay()
    {
        return true;
    }

    public Action GetLastBackAction()
    {
        // Null whenever no overlay is open, e.g. after OnDeactivate or for screens that skip the
        // overlay.
        return _homeOverlay != null ? _homeOverlay.lastBackButtonAction : null;
    }

    public void SetBackButtonAction(Action action)
    {
        if (_homeOverlay != null)
            _homeOverlay.SetBackButtonAction(action);
    }

    public void AddBackButtonAction(Action action)
    {
        if (_homeOverlay != null)
            _homeOverlay.AddBackButtonAction(action);
    }

    protected override void OnActivate()
    {
        Singleton.shopData.TryReload();

        // The overlay is opened before base.OnActivate, so subclass code that runs after calling
        // base can already use _homeOverlay.
        if (IsWithHomeOverlay())
            _homeOverlay = HomeOverlay.Open();

        base.OnActivate();
    }

    protected override void OnDeactivate()
    {
        if (_homeOverlay != null)
        {
            _homeOverlay.Close();
            // Clearing the field makes the helpers above stop forwarding to a closed overlay.
            _homeOverlay = null;
        }

        base.OnDeactivate();
    }
}
