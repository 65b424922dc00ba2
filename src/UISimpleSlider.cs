/*
 * Horizontal slider that drives a progress bar and keeps an arrow at the bar's filled end. Presses
 * and drags turn the touch point into local x and set the target value as a fraction of the bar's
 * maximum width. Update eases a smoothed value toward that target, pushes it to the bar, moves the
 * arrow and reports the value through onValueChanged. Setting progressValue jumps straight to the
 * clamped target. SetProgressValueSmoothed only sets the target and lets Update ease toward it.
 */
using UnityEngine;
using System;

public class UISimpleSlider : MonoBehaviour
{
    #region public variables

    public UIProgressBar bar;

    [CompactAttribute]
    public Vector3 arrowOffset = Vector3.zero;
    public float damping = 5;
    public float colliderHeight = 40;

    #endregion

    #region private fields

    const float sliderEpsilon = 0.00001f;
    const float playSoundDamping = 0.01f;
    UISprite _arrow;
    bool _dragging;
    public System.Action<float> onValueChanged;
    string _soundName = String.Empty;
    float _value = 1;
    bool _wasPlayTestSound;
    float _valueSmoothed;

    #endregion

    public bool isPressed { get; private set; }
    public bool isDisabled { get; set; }

    void Awake()
    {
        if (bar == null)
        {
            bar = gameObject.GetComponent<UIProgressBar>();
        }

        Util.GetComponent(this, ref _arrow, "Arrow");

        // An added collider spans the bar's maximum width from the object's origin, because its
        // centre sits at half that width. Its height is at least colliderHeight.
        if (!gameObject.GetComponent<BoxCollider>())
        {
            var col = gameObject.AddComponent<BoxCollider>();
            col.center = new Vector3(bar.barMaxWidth / 2, 0, 0);
            col.size = new Vector3(bar.barMaxWidth, 
                Mathf.Max(colliderHeight, UIUtil.GetHeight(bar.bar)),
                0);
        }

        isDisabled = false;
    }

    public void SetColor(Color c)
    {
        bar.SetColor(c);
        _arrow.color = c;
    }

    void OnPress(bool isPressed)
    {
        this.isPressed = isPressed;
        ProcessTouch();
        // Set after ProcessTouch; releasing clears it, so easing drops back from double speed.
        _dragging = isPressed;
    }

    void ProcessTouch()
    {
        if (isDisabled)
        {
            return;
        }

        Vector2 localPos = TouchToLocal(UICamera.currentTouch.pos);

        // Example: with barMaxWidth 200, a touch at local x 50 gives 0.25; points left of 0 or
        // past 200 clamp to 0 or 1.
        _value = Mathf.Clamp01(localPos.x / bar.barMaxWidth);
    }

    void OnDrag(Vector2 delta)
    {
        ProcessTouch();
        _dragging = true;
    }

    Vector2 TouchToLocal(Vector2 touchPos)
    {
        var localPos = UICamera.currentCamera.ScreenToWorldPoint(touchPos);
        localPos = transform.InverseTransformPoint(localPos);
        return localPos;
    }

    public bool IsDamping()
    {
        return Mathf.Abs(_value - _valueSmoothed) > sliderEpsilon;
    }

    void Update()
    {
        Update(false);
    }

    /// <summary>
    /// k is the fraction of the gap closed this frame. With damping 5 at 60 fps and timeScale 1, k
    /// is about 0.083, doubled to about 0.167 while dragging. Dividing by timeScale keeps the speed
    /// when game time is slowed, and force closes the gap in one step.
    /// </summary>
    void Update(bool force)
    {
        if (IsDamping() || force)
        {
            float k = Time.deltaTime / Time.timeScale * damping;
            if (_dragging)
            {
                k *= 2;
            }
            _valueSmoothed = Mathf.Lerp(_valueSmoothed, _value, force ? 1f : k);
            bar.progressValue = _valueSmoothed;
            _arrow.cachedTransform.localPosition = 
                bar.bar.cachedTransform.localPosition +
                new Vector3(bar.GetBarWidth(), 0, 0) + arrowOffset;
            if (onValueChanged != null)
            {
                onValueChanged(_valueSmoothed);
            }
            // The flag resets once the gap exceeds 0.01 and trips once when it closes to within
            // that, so each settle plays one sound. Forced updates never play it.
            if (Mathf.Abs(_value - _valueSmoothed) > playSoundDamping)
            {
                _wasPlayTestSound = false;
            }
            else if (!_wasPlayTestSound && !force)
            {
                _wasPlayTestSound = true;
                PlayTestSound();
            }
        }
    }

    void PlayTestSound()
    {
        if (!String.IsNullOrEmpty(_soundName))
        {
            var effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("generic_button_tap");
            effect.Play();   
        }
    }

    public void SetEndSmoothedSoundName(String name)
    {
        _soundName = name;
    }

    public float progressValue
    {   
        get
        {
            return _value;
        }
        set
        {
            _value = Mathf.Clamp01(value);
            Update(true);
        }
    }

    /// <summary>
    /// Unlike the property setter, this does not clamp the value and does not force an update.
    /// </summary>
    public void SetProgressValueSmoothed(float value)
    {
        _value = value;
    }
}
