/*
 * XP bar that keeps an arrow sprite at the end of the filled bar. It places the arrow after each
 * base state update and gives the bar a minimum width of 20.
 */
using UnityEngine;

public class XPProgressBar : UIProgressBarWithBack
{
    UISprite _arrow;
    [Compact]
    public Vector2 arrowOffset = Vector2.zero;

    protected override void Awake()
    {
        this.GetComponent(out _arrow, "Arrow");

        base.Awake();
    }

    protected override void UpdateState()
    {
        base.UpdateState();

        var barScale = (Vector2)bar.cachedTransform.localScale;
        var barXYPivotOffset = Vector2.Scale(bar.pivotOffset, barScale);
        // The end of the bar is found from the bar position plus its pivot offset scaled by the
        // bar scale plus the bar width, then shifted by the configured offset.
        var arrowOffset = barXYPivotOffset + new Vector2(GetBarWidth(), 0f) + this.arrowOffset;

        _arrow.cachedTransform.localPosition = bar.cachedTransform.localPosition + arrowOffset.To3D(-5f);
    }

    public override float GetBarWidth()
    {
        // Because this override is virtual, every caller of GetBarWidth, including the arrow
        // placement above, sees at least 20.
        return Mathf.Max(base.GetBarWidth(), 20f);
    }
}
