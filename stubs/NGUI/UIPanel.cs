// Stand-in for NGUI's UIPanel: keeps its alpha and clipping (kind, range, softness) and the widgets under it;
// works out how far content must move to sit inside its clip area. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    [SerializeField] float mAlpha = 1f;
    [SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
    [SerializeField] Vector4 mClipRange = Vector4.zero;
    [SerializeField] Vector2 mClipSoftness = new Vector2(40f, 40f);

    readonly List<UIWidget> mWidgets = new List<UIWidget>();
    Transform mTrans;

    public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

    public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public UIDrawCall.Clipping clipping { get { return mClipping; } set { mClipping = value; } }
    // centre (x, y) and size (z, w) of the clip area, in the panel's space
    public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }
    public Vector2 clipSoftness { get { return mClipSoftness; } set { mClipSoftness = value; } }

    internal void AddWidget(UIWidget w) { if (!mWidgets.Contains(w)) mWidgets.Add(w); }
    public void RemoveWidget(UIWidget w) { mWidgets.Remove(w); }

    // rebuilds the draw calls in NGUI; nothing is drawn here, so only dead widgets are dropped
    public void Refresh() { mWidgets.RemoveAll(w => w == null); }

    // the visible area in the panel's space: the clip range less its soft edge, or the whole screen
    internal void GetClipArea(out Vector2 min, out Vector2 max)
    {
        Vector2 center, half;
        if (mClipping == UIDrawCall.Clipping.None)
        {
            center = Vector2.zero;
            half = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        }
        else
        {
            center = new Vector2(mClipRange.x, mClipRange.y);
            half = new Vector2(mClipRange.z * 0.5f, mClipRange.w * 0.5f);
            if (mClipping == UIDrawCall.Clipping.SoftClip) half -= mClipSoftness;
            half = Vector2.Max(half, Vector2.zero);
        }
        min = center - half;
        max = center + half;
    }

    // how far content spanning min..max (panel space) must move to sit inside the clip area
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        Vector2 areaMin, areaMax;
        GetClipArea(out areaMin, out areaMax);
        return new Vector3(Constrain(min.x, max.x, areaMin.x, areaMax.x), Constrain(min.y, max.y, areaMin.y, areaMax.y), 0f);
    }

    static float Constrain(float min, float max, float areaMin, float areaMax)
    {
        if (max - min > areaMax - areaMin)
        {
            // larger than the area: no gap may show at either edge
            if (min > areaMin) return areaMin - min;
            if (max < areaMax) return areaMax - max;
        }
        else
        {
            if (min < areaMin) return areaMin - min;
            if (max > areaMax) return areaMax - max;
        }
        return 0f;
    }
}
