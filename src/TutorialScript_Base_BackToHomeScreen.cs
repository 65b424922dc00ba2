/*
 * Guides the player from an upgrade screen back to the home screen, then starts step T. Start
 * hooks window-close events. If a HomeOverlay is active, Start points the tutorial tip at its back
 * button. When an upgrade screen also shows the plate for node 1, the tip gets a screen window
 * around that plate. Closing a window of type W hides the tip and hands over to T. Without an
 * active HomeOverlay the step passes straight to T.
 */
#region Usings

using System;
using UnityEngine;

#endregion Usings

public class TutorialScript_Base_BackToHomeScreen<T, W> : TutorialScript
    where T : TutorialScript
    where W : NUIWindow
{
    #region Fields 

    #endregion Fields 

    #region Constructors&Destructors 

    #endregion Constructors&Destructors 

    #region Methods 

    #region Unity Methods

    private void Start()
    {
        Singleton.nui.windowManager.onWindowClose += OnWindowClose;

        // The handler is removed only if Singleton.Exists(), so a destroy that happens after the
        // singletons are gone does not touch them.
        onDestroyDelegate += () =>
        {
            if (Singleton.Exists())
                Singleton.nui.windowManager.onWindowClose -= OnWindowClose;
        };

        HomeOverlay ho = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();

        if (ho)
        {
            UpgradeScreen upgradeScreen = Singleton.nui.windowManager.FindActiveWindowOfType<UpgradeScreen>();
            UpgradeTreeNodePlate upgradeEquipmentPlate = null;

            if (upgradeScreen)
            {
                Transform nodes = upgradeScreen.transform.Find("Items/List/Tree");
                if (nodes)
                {
                    // i holds the child count, read once. ind walks the children until it finds a
                    // plate whose node id converts to 1.
                    for (int i = nodes.GetChildCount(), ind = 0; ind < i; ind++)
                    {
                        Transform child = nodes.GetChild(ind);
                        UpgradeTreeNodePlate plate = child.GetComponent<UpgradeTreeNodePlate>();
                        if (plate)
                        {
                            int nodeId = Convert.ToInt32(plate.node.nodeId);
                            if (nodeId == 1)
                            {
                                upgradeEquipmentPlate = plate;
                                break;
                            }
                        }
                    }
                }

            }

            Transform backButton = ho.transform.Find("TopMenu/BackButton");

            if (upgradeEquipmentPlate != null)
            {
                Singleton.tutorial.tip.SetTarget(null, Vector3.zero,
                                                backButton, TutorialTip.Side.Bottom, 20.0f, int.MaxValue, 80, Tutorial.Speakers.Kim, null, true,
                                                CalculatePlateWindow(upgradeEquipmentPlate));
            }
            else
            {
                Singleton.tutorial.tip.SetTarget(backButton, TutorialTip.Side.Bottom);
            }

            ho.SetBackButtonAction(Singleton.nui.OpenHomeScreen);
        }
        else
        {
            Singleton.tutorial.tip.Hide();
            Next<T>();
        }
    }

    /// <summary>
    /// Returns a viewport rectangle around the plate's box collider, with x,y as the minimum and
    /// z,w as the maximum. Each edge is the plate centre from WorldToViewportPoint, offset by half
    /// the collider size divided by the screen size. Example: a centre x of 0.5 and a collider
    /// width of 200 on a 1000-wide screen give x = 0.4 and z = 0.6. The result is all zeros when
    /// the plate or its BoxCollider is missing.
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

    /// <summary>
    /// Only a closing window of type W, or a subclass of it, ends the step.
    /// </summary>
    private void OnWindowClose(NUIWindow window)
    {
        if (window is W)
        {
            Singleton.tutorial.tip.Hide();
            Next<T>();
        }
    }

    #endregion Methods 
}
