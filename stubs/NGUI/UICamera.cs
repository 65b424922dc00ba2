// Stand-in for NGUI's UICamera: the interface's event camera. Nothing is raycast: the host names the touched
// object and Tap sends it (and genericEventHandler) what NGUI sends on a tap, with the touch state callers read.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;             // screen position
        public GameObject current;      // the object under the touch
    }

    static readonly List<UICamera> active = new List<UICamera>();

    // receives a copy of every event
    public static GameObject genericEventHandler;
    public static Camera currentCamera;
    public static MouseOrTouch currentTouch;
    public static int currentTouchID = -1;

    public bool useTouch = true;

    Camera mCam;

    public Camera cachedCamera { get { if (mCam == null) mCam = camera; return mCam; } }

    void OnEnable() { active.Add(this); }
    void OnDisable() { active.Remove(this); }

    /// <summary>
    /// A tap on target, as a finger gives it: OnPress(true), OnPress(false) and OnClick, sent to the object and to
    /// genericEventHandler. Answers false when the tap does not reach the object: it is inactive, its collider is
    /// disabled, or no active UICamera takes touches for its layer.
    /// </summary>
    public static bool Tap(GameObject target)
    {
        if (target == null || !target.activeInHierarchy) return false;
        Collider col = target.collider;
        if (col != null && !col.enabled) return false;
        UICamera ui = FindFor(target);
        if (ui == null) return false;

        currentCamera = ui.cachedCamera;
        currentTouch = new MouseOrTouch();
        currentTouch.current = target;
        if (currentCamera != null) currentTouch.pos = currentCamera.WorldToScreenPoint(target.transform.position);
        currentTouchID = 0;

        Notify(target, "OnPress", true);
        Notify(target, "OnPress", false);
        if (target != null && target.activeInHierarchy) Notify(target, "OnClick", null);

        currentTouch = null;
        currentTouchID = -1;
        return true;
    }

    static UICamera FindFor(GameObject target)
    {
        int mask = 1 << target.layer;
        foreach (UICamera ui in active.ToArray())
        {
            if (ui == null || !ui.useTouch) continue;
            Camera cam = ui.cachedCamera;
            if (cam == null || (cam.enabled && (cam.cullingMask & mask) != 0)) return ui;
        }
        return null;
    }

    static void Notify(GameObject go, string message, object arg)
    {
        if (go != null) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        GameObject generic = genericEventHandler;
        if (generic != null && generic != go) generic.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
    }
}
