using UnityEngine;

/// <summary>
/// An example of an color animation
/// </summary>
[AddComponentMenu("NGUI/Animation/Color")]
public class UIAnimationColor : UIAnimation
{
    public Color from;

    public Color to;

    public bool restoreOriginalColor;

    private Color _originalColor;

    private UIWidget _widget;

    /// <summary>
    /// Shorthand method to set the fields essential for playing animation in one call
    /// </summary>
    public UIAnimationColor Setup(Color from, Color to, float delay, float duration, Interpolators.EasingType easingType)
    {
        this.from = from;
        this.to = to;
        return Setup(delay, duration, easingType) as UIAnimationColor;
    }

    /// <summary>
    /// Triggered when the animation starts playing
    /// </summary>
    protected override void OnPlay()
    {
        // The widget and its original color are read again on each Play.
        _widget = GetComponent<UIWidget>();
        if (_widget != null)
            _originalColor = _widget.color;
    }

    /// <param name="factor">Animation factor</param>
    protected override void OnUpdate(float factor)
    {
        if (_widget == null)
            return;
        bool finalAlphaPrev = _widget.finalAlpha > 0.001f;
        // Color.Lerp clamps the factor to 0..1, so overshooting eases stop at the ends.
        _widget.color = Color.Lerp(from, to, factor);
        bool finalAlpha = _widget.finalAlpha > 0.001f;
        if (finalAlphaPrev != finalAlpha)
            _widget.cachedTransform.hasChanged = true;
    }

    /// <summary>
    /// StopImpl calls this after the final update, so restoring overrides the end color.
    /// </summary>
    protected override void OnStop()
    {
        if (_widget != null && restoreOriginalColor)
            _widget.color = _originalColor;
    }
}
