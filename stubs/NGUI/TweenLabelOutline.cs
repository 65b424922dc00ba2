// Stand-in for the NGUI-style TweenLabelOutline the game uses: while it runs, the label on its object gets an
// outline of the given colour whose distance tweens from..to; when the run ends the label's own effect comes back.
using UnityEngine;

public class TweenLabelOutline : UITweener
{
    public Vector2 from;
    public Vector2 to;
    public Color color = Color.black;

    UILabel mLabel;
    bool mSaved;
    UILabel.Effect mEffect;
    Color mEffectColor;
    Vector2 mEffectDistance;

    UILabel label { get { if (mLabel == null) mLabel = GetComponent<UILabel>(); return mLabel; } }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        UILabel l = label;
        if (l == null) return;
        if (!mSaved)
        {
            mEffect = l.effectStyle;
            mEffectColor = l.effectColor;
            mEffectDistance = l.effectDistance;
            mSaved = true;
        }
        l.effectStyle = UILabel.Effect.Outline;
        l.effectColor = color;
        l.effectDistance = Vector2.Lerp(from, to, factor);
        if (isFinished)
        {
            l.effectStyle = mEffect;
            l.effectColor = mEffectColor;
            l.effectDistance = mEffectDistance;
            mSaved = false;
        }
    }

    public static bool IsRunning(GameObject go)
    {
        TweenLabelOutline t = go.GetComponent<TweenLabelOutline>();
        return t != null && t.enabled;
    }

    public static TweenLabelOutline Begin(GameObject go, float duration, Vector2 distance, Color color)
    {
        TweenLabelOutline comp = Begin<TweenLabelOutline>(go, duration);
        UILabel l = comp.label;
        comp.from = l != null && l.effectStyle == UILabel.Effect.Outline ? l.effectDistance : Vector2.zero;
        comp.to = distance;
        comp.color = color;
        comp.FinishIfInstant();
        return comp;
    }
}
