/*
 * Drives an upgrade-tutorial step. Subclasses supply the node id to find, the tip text, the
 * upgraded test and an optional analytics step, and T is started when the step is done. Every
 * ScreenScanTimeout seconds, Update looks for an active UpgradeScreen. Until a target plate is
 * found, it clears the screen's back button and searches the tree for the plate matching
 * GetTargetNodeId. Each frame it then points the tip at the upgrade button or at the plate, pulls
 * the drag panel while _dragForceFactor is positive, and hands over once IsUpgraded reports true.
 */
#region Usings

using System;
using UnityEngine;

#endregion Usings

public abstract class TutorialScript_Base_Upgrade<T> : TutorialScript
        where T : TutorialScript
{
    #region Fields 

    private UpgradeScreen _upgradeScreen;
    private UpgradeTreeNodePlate _targetNodePlate;

    /// <summary>
    /// Starts at 0 in Awake. While it is above 0, Update scrolls the drag panel and lowers it,
    /// keeping it within 0..1.
    /// </summary>
    private float _dragForceFactor;    

    #endregion Fields 

    #region Constructors&Destructors 

    #endregion Constructors&Destructors 

    #region Methods 

    protected abstract string GetUpgradeTip();
    protected abstract bool IsUpgraded(UpgradeTreeNodePlate upgradeTreeNodePlate);
    protected abstract Tutorial.Step? GetTutorialStep();
    protected abstract int GetTargetNodeId();

    #region Unity Methods

    private void Awake()
    {
        _dragForceFactor = 0;
    }

    private void Start()
    {
    }

    private void Update()
    {
        if (Util.DoRarely(this, "WaitForUpgradeScreen", ScreenScanTimeout))
        {
            _upgradeScreen = Singleton.nui.windowManager.FindActiveWindowOfType<UpgradeScreen>();
            if (_upgradeScreen && !_targetNodePlate)
            {
                // The back button action stays cleared while the step runs. It is set to
                // OpenHomeScreen again when no target plate exists.
                _upgradeScreen.SetBackButtonAction(null);

                Transform nodes = _upgradeScreen.transform.Find("Items/List/Tree");
                if (nodes)
                {
                    for (int i = nodes.GetChildCount(), ind = 0; ind < i; ind++)
                    {
                        Transform child = nodes.GetChild(ind);
                        UpgradeTreeNodePlate plate = child.GetComponent<UpgradeTreeNodePlate>();
                        if (plate)
                        {
                            int nodeId = Convert.ToInt32(plate.node.nodeId);
                            if (nodeId == GetTargetNodeId())
                            {
                                _targetNodePlate = plate;
                                break;
                            }
                        }
                    }
                }

                if (!_targetNodePlate)
                {
                    // Popup is not opened. For example, we bought the node.
                    _upgradeScreen.SetBackButtonAction(Singleton.nui.OpenHomeScreen);
                    Singleton.tutorial.tip.Hide();

                    if (GetTutorialStep().HasValue)
                    {
                        GameAnalytics.LogTutorialStepCompleted(GetTutorialStep().Value);
                    }

                    Next<T>();
                }
            }
        }

        if (_upgradeScreen)
        {
            //Drag force
            if (_dragForceFactor > 0)
            {
                // The tip's local position is the offset to cancel. The panel moves by -pos,
                // scaled by frame time and by the factor.
                var pos = Singleton.tutorial.tip.transform.localPosition;

                _upgradeScreen.dragPanel.MoveRelative(Vector3.right * -pos.x * Time.deltaTime * _dragForceFactor);
                _upgradeScreen.dragPanel.MoveRelative(Vector3.up * -pos.y * Time.deltaTime * _dragForceFactor);

                // The factor decays faster the closer the tip is to the centre, because f is the
                // tip distance over the screen diagonal and forceX = 1 - f. Example: a 1000x600
                // screen has a diagonal of about 1166, so a tip 583 away gives f = 0.5. The factor
                // then drops by 0.5 per second, and at distance 0 it drops by 1 per second.
                float diff = Mathf.Sqrt(pos.x * pos.x + pos.y * pos.y);
                float from = 0f;
                float to = 1f;
                float d1 = Mathf.Sqrt(UIUtil.ScreenWidth() * UIUtil.ScreenWidth() + UIUtil.ScreenHeight() * UIUtil.ScreenHeight());
                float d2 = 0;
                float f = (diff - from) / (d1 - from);
                float forceX = to * (1f - f) + d2 * f;

                _dragForceFactor -= forceX * Time.deltaTime;
                // The clamp keeps the factor in 0..1. Once it reaches 0, the pull stops.
                _dragForceFactor = Mathf.Clamp01(_dragForceFactor);
            }

            // While button1 is active, the tip targets it from above and carries the window around
            // the plate. Otherwise the tip targets the plate from the right.
            if (_upgradeScreen.button1.gameObject.activeSelf)
            {
                Singleton.tutorial.tip.SetTarget(GetUpgradeTip(), Vector3.zero,
                    _upgradeScreen.button1.transform, TutorialTip.Side.Top, 20f, int.MaxValue, 80, Tutorial.Speakers.Kim, null, true,
                    CalculatePlateWindow(_targetNodePlate));
            }
            else if (_targetNodePlate)
            {
                Singleton.tutorial.tip.SetTarget(_targetNodePlate.transform, TutorialTip.Side.Right);
            }
            else
            {
                // Popup is not opened. For example, we bought the node.
                _upgradeScreen.SetBackButtonAction(Singleton.nui.OpenHomeScreen);
                Singleton.tutorial.tip.Hide();
                Next<T>();
            }

            // On true, the analytics step (if any) is logged, the plate reference is cleared and T
            // is started.
            if (IsUpgraded(_targetNodePlate))
            {
                if (GetTutorialStep().HasValue)
                {
                    GameAnalytics.LogTutorialStepCompleted(GetTutorialStep().Value);
                }

                _targetNodePlate = null;
                Next<T>();
            }
        }
    }

    /// <summary>
    /// Viewport rectangle around the plate: its centre, offset by half the collider size over the
    /// screen size. The result is all zeros without a plate or a BoxCollider.
    /// </summary>
    private Vector4 CalculatePlateWindow(UpgradeTreeNodePlate plate)
    {
        // Default is full screen window.
        Vector4 window = new Vector4(0, 0, 0, 0);

        if (plate != null)
        {
            BoxCollider plateCollider = plate.transform.collider as BoxCollider;

            if (plateCollider != null)
            {
                Vector3 screenPos = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(plate.transform.position);

                window.x = screenPos.x - plateCollider.size.x / (2 * UIUtil.ScreenWidth());
                window.y = screenPos.y - plateCollider.size.y / (2 * UIUtil.ScreenHeight());
                window.z = window.x + plateCollider.size.x / UIUtil.ScreenWidth();
                window.w = window.y + plateCollider.size.y / UIUtil.ScreenHeight();
            }
        }

        return window;
    }

    #endregion

    #endregion Methods 
}
