/*
 * Button with an optional background sprite and text label, found by child name in Awake when not
 * assigned. SetSize keeps the background, collider and label line width in step, and width and
 * height read back from the background. Disabling dims both widgets to a third of the alpha saved
 * at that moment; enabling restores the saved value. Pressing swaps the background to a self-lit
 * shader at 1.5 times brightness and pulses the label's alpha and outline; releasing reverts the
 * shader.
 */
using UnityEngine;

public class UISimpleButton : UIBaseButton
{
    #region public variables

    public UILabel textLabel;
    public UISprite background;

    #endregion

    #region private fields

    private float _textAlpha;
    private float _backgroundAlpha;
    private NUIChangeShader _shaderChangeBack;
    private NUIChangeShader _shaderChangeLabel;

    #endregion

    public void SetText(string text)
    {
        if (textLabel != null)
        {
            textLabel.text = text;
        }
    }

    public float width
    {
        get
        {
            // Returns 0 when there is no background, so SetWidth and SetHeight then pass 0 for the
            // other dimension.
            return background != null ? UIUtil.GetWidth(background) : 0;
        }
        
    }

    public float height
    {
        get
        {
            return background != null ? UIUtil.GetHeight(background) : 0;
        }
    }

    public void SetWidth(float w)
    {
        SetSize(w, height);
    }

    public void SetHeight(float h)
    {
        SetSize(width, h);
    }


    /// <summary>
    /// The label line width is the width rounded to whole pixels, so 120.6 becomes 121. The
    /// collider gets zero depth.
    /// </summary>
    public virtual void SetSize(float width, float height)
    {
        if (background != null)
        {
            UIUtil.SetSize(background, width, height);
        }
        if (boxCollider != null)
        {
            boxCollider.size = new Vector3(width, height, 0);
        }
        if (textLabel != null)
        {
            textLabel.lineWidth = Mathf.RoundToInt(width);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (background == null)
        {
            background = Util.FindComponent<UISprite>(cachedTransform, "Background", true);
        }
        if (textLabel == null)
        {
            textLabel = Util.FindComponent<UILabel>(cachedTransform, "Label", true);
        }
    }

    /// <summary>
    /// Alpha is saved only on a disabling call, so a second disable in a row reads the already
    /// dimmed value: 1 becomes 0.33, then about 0.11.
    /// </summary>
    protected override void OnDisabled(bool disabled)
    {
        if (disabled)
        {
            if (background != null)
            {
                _backgroundAlpha = background.alpha;
            }
            if (textLabel != null)
            {
                _textAlpha = textLabel.alpha;
            }
        }

        if (background != null)
        {
            background.alpha = _backgroundAlpha * (disabled ? 0.33f : 1f);
        }
        if (textLabel != null)
        {
            textLabel.alpha = _textAlpha * (disabled ? 0.33f : 1f);
        }
        base.OnDisabled(disabled);
    }

    protected override void OnPress(bool isPressed)
    {
        base.OnPress(isPressed);

        // Branches on the isPressed property as left by base.OnPress, not on the argument.
        if (this.isPressed)
        {
            if (background != null)
            {
                _shaderChangeBack = NUIChangeShader.Apply(background, Singleton.nui.effectsManager.selfLumShader);
                // Apply returns null when the background is not one of the widget types it
                // handles, which is why this check is needed.
                if (_shaderChangeBack != null)
                {
                    // The Shader overload builds its own material outside the cache, so this
                    // multiplier does not reach other widgets.
                    _shaderChangeBack.material.SetFloat("_Multiplier", 1.5f);
                }
            }
        }
        else
        {
            if (_shaderChangeBack != null)
            {
                _shaderChangeBack.Revert();
            }
            if (_shaderChangeLabel != null)
            {
                _shaderChangeLabel.Revert();
            }
        }

        // The label pulse is skipped while an outline tween still runs on it, so rapid presses do
        // not restart it partway.
        if (textLabel != null && this.isPressed && !TweenLabelOutline.IsRunning(textLabel.gameObject))
        {
            // The curve goes 0, then 1 at the midpoint, then back to 0, so the tween peaks halfway
            // through its 0.25 s.
            TweenAlpha anim = TweenAlpha.Begin(textLabel.gameObject, 0.25f, 0.15f);
            anim.from = textLabel.color.a;
            anim.animationCurve = new AnimationCurve(
                new Keyframe(0, 0),
                new Keyframe(0.5f, 1, 1, 1),
                new Keyframe(1, 0)
            );

            // The outline uses the label colour at alpha 0.2, animates toward (50, 0) and back
            // over 0.35 s, and plays once.
            Color c = Util.SetA(textLabel.color, 0.2f);
            TweenLabelOutline anim2 = TweenLabelOutline.Begin(textLabel.gameObject, 0.35f, new Vector2(50, 0), c);
            anim2.animationCurve = new AnimationCurve(
                new Keyframe(0, 0),
                new Keyframe(0.5f, 1),
                new Keyframe(1, 0)
            );
            anim2.style = UITweener.Style.Once;
            anim2.method = UITweener.Method.EaseOut;
        }
    }
}
