/*
 * Shows the home map. When enabled, it clears the map camera, replays the appear animations and
 * watches window open/close events. Whenever a window opens or closes, it turns the camera
 * component off if any popup-priority window is active, which also turns off the camera's drag
 * input. SwitchTier points the camera at the "Camera" child of the chosen "TierN" object, and the
 * camera then glides there.
 */
using UnityEngine;

public class HomeMapView : MonoBehaviour
{
    public HomeMapCamera mapCamera;

    void Awake()
    {
    }

    public void PlayAppearAnimation()
    {
        UIAnimationUtil.StopAllUIAnimations(this);
        UIAnimationUtil.PlayAllUIAnimations(this);
    }

    void OnEnable()
    {
        mapCamera.GetComponent<Camera>().DoClear();
        PlayAppearAnimation();

        Singleton.nui.windowManager.onWindowOpen += OnWindowOpen;
        Singleton.nui.windowManager.onWindowClose += OnWindowClose;
    }

    void OnDisable()
    {
        // Guarded because the singleton may already be gone when this is disabled during teardown.
        if (Singleton.Exists())
        {
            Singleton.nui.windowManager.onWindowOpen -= OnWindowOpen;
            Singleton.nui.windowManager.onWindowClose -= OnWindowClose;
        }
    }

    void OnWindowOpen(NUIWindow win)
    {
        RefreshModality();
    }

    void OnWindowClose(NUIWindow win)
    {
        RefreshModality();
    }

    void RefreshModality()
    {
        // Example: with one popup open the count is 1, so the camera is disabled. Closing it drops
        // the count to 0 and re-enables the camera.
        mapCamera.enabled = Singleton.nui.windowManager.GetActiveWindowsCount(w => w.GetDepthOrderPriority() == NUIWindow.DepthOrderPriority.Popup) == 0;
    }

    public void SwitchTier(int tier)
    {
        GameObject tierContainer = null;
        SwitchTier(tier, ref tierContainer);
    }

    public void SwitchTier(int tier, ref GameObject tierContainer)
    {
        string tierObjName = "Tier" + tier;
        // Looks up the child named "Tier" plus the number, e.g. "Tier2", and hands it back through
        // the ref parameter.
        tierContainer = Util.QuickFindChild(gameObject, tierObjName);
        var analoguesContainer = Util.QuickFindChild(tierContainer, "Camera").transform;
        // The camera does not jump; LateUpdate eases it toward the new anchor over the next
        // frames.
        mapCamera.SetAnchor(analoguesContainer);

        PlayAppearAnimation();
    }
}
