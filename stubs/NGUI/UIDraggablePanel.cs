// Stand-in for NGUI's UIDraggablePanel: moves a clipped panel's content (the panel moves, its clip range moves back
// so the visible area stays put) and knows the bounds of the widgets under it. The host sends taps, not drags, so
// the panel never gathers momentum and never springs.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
    public Vector3 scale = Vector3.one;    // the axes the content may move along
    public bool disableDragIfFits;

    UIPanel mPanel;

    public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }

    public Vector3 currentMomentum { get { return Vector3.zero; } }

    // bounds of the active widgets under the panel, in the panel's space
    public Bounds bounds
    {
        get
        {
            var widgets = GetComponentsInChildren<UIWidget>();
            if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            bool first = true;
            var b = new Bounds();
            foreach (var w in widgets)
            {
                Vector2 size = w.relativeSize, offset = w.pivotOffset;
                float left = offset.x * size.x, top = offset.y * size.y;
                foreach (var corner in new[] { new Vector3(left, top, 0f), new Vector3(left + size.x, top - size.y, 0f) })
                {
                    Vector3 p = transform.InverseTransformPoint(w.cachedTransform.TransformPoint(corner));
                    if (first) { b = new Bounds(p, Vector3.zero); first = false; }
                    else b.Encapsulate(p);
                }
            }
            return b;
        }
    }

    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        var p = panel;
        if (p == null) return;
        var cr = p.clipRange;
        cr.x -= relative.x;
        cr.y -= relative.y;
        p.clipRange = cr;
    }

    // brings the content back to its start: its top-left corner at the clip area's, along the movable axes
    public void ResetPosition()
    {
        var p = panel;
        if (p == null) return;
        Bounds b = bounds;
        Vector2 areaMin, areaMax;
        p.GetClipArea(out areaMin, out areaMax);
        var offset = new Vector3(scale.x != 0f ? areaMin.x - b.min.x : 0f, scale.y != 0f ? areaMax.y - b.max.y : 0f, 0f);
        if (offset != Vector3.zero) MoveRelative(offset);
    }

    // nothing springs in the stand-in, so there is nothing to stop
    public void DisableSpring() { }
}
