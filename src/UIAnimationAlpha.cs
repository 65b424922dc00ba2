using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An example of an alpha animation
/// </summary>
[AddComponentMenu("NGUI/Animation/Alpha")]
public class UIAnimationAlpha : UIAnimation
{
    public float to = 1f;

    public float from;

    public bool animateChildren;

    public bool multiplyOriginal;

    public bool includeInactive;

    /// <summary>
    /// Colors are recorded when a widget is first added and never refreshed, so multiplyOriginal
    /// scales from that first color.
    /// </summary>
    private Dictionary<UIWidget, Color> _widgets = new Dictionary<UIWidget, Color>();

    private HashSet<UIWidget> _excludedWidgets;

    /// <summary>
    /// Shorthand method to set the fields essential for playing animation in one call with 'from' value based on the current color of widget
    /// </summary>
    public UIAnimationAlpha Setup(float to, float delay, float duration, Interpolators.EasingType easingType)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
            from = widget.color.a;
        return Setup(widget != null ? widget.color.a : from, to, delay, duration, easingType);
    }

    /// <summary>
    /// Shorthand method to set the fields essential for playing animation in one call with 'from' value manually set to calculate the properties for 'to' color
    /// </summary>
    public UIAnimationAlpha Setup(float from, float to, float delay, float duration, Interpolators.EasingType easingType)
    {
        this.from = from;
        this.to = to;
        return Setup(delay, duration, easingType) as UIAnimationAlpha;
    }

    /// <summary>
    /// Excludes from being animated
    /// </summary>
    public void ExcludeWidget(UIWidget widget)
    {
        if (_excludedWidgets == null)
            _excludedWidgets = new HashSet<UIWidget>();
        _excludedWidgets.Add(widget);
    }

    /// <summary>
    /// Adds a widget for animation
    /// </summary>
    public void AddWidget(UIWidget widget)
    {
        if (!_widgets.ContainsKey(widget))
            _widgets[widget] = widget.color;
    }

    /// <param name="factor">Animation factor</param>
    protected override void OnUpdate(float factor)
    {
        // Clamping keeps alpha in 0..1 even if from, to or the eased factor leave that range.
        float f = Mathf.Clamp01(Mathf.Lerp(from, to, factor));
        foreach (KeyValuePair<UIWidget, Color> pair in _widgets)
        {
            UIWidget key = pair.Key;
            if (key != null)
            {
                // The transform is flagged only when final alpha crosses 0.001, not on every step.
                bool finalAlphaPrev = key.finalAlpha > 0.001f;
                // With multiplyOriginal, an original alpha of 0.8 and f of 0.5 give 0.4.
                key.color = Util.SetA(key.color, multiplyOriginal ? pair.Value.a * f : f);
                bool finalAlpha = key.finalAlpha > 0.001f;
                if (finalAlphaPrev != finalAlpha)
                    key.cachedTransform.hasChanged = true;
            }
        }
    }

    /// <summary>
    /// Triggered when the animation starts playing
    /// </summary>
    protected override void OnPlay()
    {
        // GetComponentsInChildren also returns widgets on this object. includeInactive applies to
        // that search only.
        UIWidget[] widgets = animateChildren ? GetComponentsInChildren<UIWidget>(includeInactive) : GetComponents<UIWidget>();
        foreach (UIWidget widget in widgets)
        {
            // Exclusions apply only here. AddWidget and widgets already recorded ignore them.
            if (!_widgets.ContainsKey(widget) && (_excludedWidgets == null || !_excludedWidgets.Contains(widget)))
                _widgets[widget] = widget.color;
        }
    }
}
