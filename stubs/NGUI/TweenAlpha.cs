// Stand-in for NGUI's TweenAlpha: tweens the alpha of the widget (or else the panel) on its object.
using UnityEngine;

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    UIWidget mWidget;
    UIPanel mPanel;

    float alpha
    {
        get
        {
            Find();
            return mWidget != null ? mWidget.alpha : mPanel != null ? mPanel.alpha : 1f;
        }
        set
        {
            Find();
            if (mWidget != null) mWidget.alpha = value;
            else if (mPanel != null) mPanel.alpha = value;
        }
    }

    void Find()
    {
        if (mWidget == null) mWidget = GetComponent<UIWidget>();
        if (mWidget == null && mPanel == null) mPanel = GetComponent<UIPanel>();
    }

    protected override void OnUpdate(float factor, bool isFinished) { alpha = Mathf.Lerp(from, to, factor); }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.alpha;
        comp.to = alpha;
        comp.FinishIfInstant();
        return comp;
    }
}
