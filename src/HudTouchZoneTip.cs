/*
 * Shows a hint over a HudTouchZone. Show sizes and places a background from the zone's box
 * collider, then plays a scale pop and fade-in. Update dims the hint to 0.2 alpha whenever the
 * zone is pressed. Repeating Show with the same text while visible does nothing, and empty text
 * hides the hint.
 */
using UnityEngine;

public class HudTouchZoneTip : MonoBehaviour
{
    const float marginH = 100f;
    const float marginV = 100f;
    const float offsetV = -50f;

    public HudTouchZone touchZone;

    UILabel _label;
    UISprite _back;
    UISprite _finger;

    UIAnimationScaleRelative _backScale;
    UIAnimationAlpha _labelAlpha;
    UIAnimationAlpha _fingerAlpha;

    bool _isPressedCached = false;

    string _cachedText = null;

    private void Awake()
    {
        this.GetComponent<UILabel>(ref _label, "Label");
        this.GetComponent<UISprite>(ref _back, "Back");
        this.GetComponent<UISprite>(ref _finger, "Finger");
        _backScale = _back.gameObject.AddComponent<UIAnimationScaleRelative>();
        // Animations stay attached after finishing so that each Show can replay them.
        _backScale.destroyOnFinish = false;

        _labelAlpha = _label.gameObject.AddComponent<UIAnimationAlpha>();
        _labelAlpha.destroyOnFinish = false;
        _labelAlpha.multiplyOriginal = false;

        _fingerAlpha = _finger.gameObject.AddComponent<UIAnimationAlpha>();
        _fingerAlpha.destroyOnFinish = false;
        _fingerAlpha.multiplyOriginal = false;
        // Starts hidden until Show is called.
        Hide();
    }

    public void Show(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            Hide();
            return;
        }

        // no state changes to UI
        if (_cachedText == text && gameObject.activeSelf)
        {
            return;
        }

        gameObject.SetActive(true);
        _cachedText = text;
        _label.text = text;

        _backScale.Stop();
        // Layout reads the zone's collider as a BoxCollider.
        var boxCollider = touchZone.collider as BoxCollider;
        transform.localPosition = new Vector3(boxCollider.center.x, boxCollider.center.y + offsetV, boxCollider.center.z);
        // Example: an 800 by 600 collider gives a 600 by 400 background centered 50 units below
        // the collider center. The label line width becomes 570.
        UIUtil.SetSize(_back, boxCollider.size.x - marginH * 2f, boxCollider.size.y - marginV * 2f);
        _label.lineWidth = Mathf.RoundToInt(_back.GetWidth() - 30f);
        _backScale.Setup(new Vector2(0.01f, 0.01f), Vector2.one, 0f, 0.33f, Interpolators.EasingType.ExponentialOut).Play();
        _labelAlpha.Setup(0f, 1f, 0f, 0.33f, Interpolators.EasingType.Linear).Play();
        _fingerAlpha.Setup(0f, 1f, 0f, 0.33f, Interpolators.EasingType.Linear).Play();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        bool isPressed = touchZone.IsPressed();
        // Alphas are written only when the press state changes.
        if (isPressed != _isPressedCached)
        {
            _back.alpha = isPressed ? 0.2f : 1.0f;
            _label.alpha = isPressed ? 0.2f : 1.0f;
            _finger.alpha = isPressed ? 0.2f : 1.0f;
            _isPressedCached = isPressed;
        }
    }
}
