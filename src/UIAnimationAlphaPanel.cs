using UnityEngine;

/// <summary>
/// An example of an alpha animation
/// </summary>
[AddComponentMenu("NGUI/Animation/Alpha Panel")]
public class UIAnimationAlphaPanel : UIAnimation
{
    public float to = 1f;

    public float from;

    public bool multiplyOriginal;

    private UIPanel _panel;

    private float _original;

    /// <summary>
    /// A missing panel is looked up again on every access until one is found.
    /// </summary>
    private UIPanel panel
    {
        get
        {
            if (_panel == null)
                _panel = gameObject.GetComponent<UIPanel>();
            return _panel;
        }
    }

    /// <summary>
    /// Shorthand method to set the fields essential for playing animation in one call with 'from' value based on the current alpha of the panel
    /// </summary>
    public UIAnimationAlphaPanel Setup(float to, float delay, float duration, Interpolators.EasingType easingType)
    {
        // Keeps the current from when there is no panel.
        return Setup(panel != null ? panel.alpha : from, to, delay, duration, easingType);
    }

    /// <summary>
    /// Shorthand method to set the fields essential for playing animation in one call with 'from' value manually set
    /// </summary>
    public UIAnimationAlphaPanel Setup(float from, float to, float delay, float duration, Interpolators.EasingType easingType)
    {
        this.from = from;
        this.to = to;
        return Setup(delay, duration, easingType) as UIAnimationAlphaPanel;
    }

    /// <param name="factor">Animation factor</param>
    protected override void OnUpdate(float factor)
    {
        float f = Mathf.Clamp01(Mathf.Lerp(from, to, factor));
        if (panel != null)
            panel.alpha = multiplyOriginal ? _original * f : f;
    }

    /// <summary>
    /// Triggered when the animation starts playing
    /// </summary>
    protected override void OnPlay()
    {
        // Captured on every Play, so multiplyOriginal scales from the alpha at that moment: 0.6
        // with f 0.5 gives 0.3.
        if (panel != null)
            _original = panel.alpha;
    }
}
