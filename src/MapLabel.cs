/*
 * Shows a text label on the map that, on Init, fades in and then plays a text distortion
 * animation. Each LateUpdate turns it to face the map camera.
 */
using UnityEngine;

public class MapLabel : MonoBehaviour
{
    // Because who knows better what size should it be?
    public const float WorldScale = 0.005f;

    private UILabel _label;

    void Awake()
    {
        this.TryGetComponent(ref _label, "Label");
    }

    public void Init(string text)
    {
        _label.text = text;

        // Fades 0→1 over 0.5 s after a 0.4 s delay; Stop before Play restarts the fade when Init
        // is called again.
        var a = _label.gameObject.GetOrAddComponent<UIAnimationAlpha>().Setup(0f, 1f, 0.4f, 0.5f, Interpolators.EasingType.Linear);
        a.multiplyOriginal = false;
        a.destroyOnFinish = false;
        a.Stop().Play();
        var shaderAnim = AnimationPresets.SetupPresetForText(_label.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>())
                .Stop();
        // Starts at 0.5 s and runs 0.4 s, so it overlaps the end of the fade.
        shaderAnim.delayBeforeStart = 0.5f;
        shaderAnim.duration = 0.4f;
        shaderAnim.destroyOnFinish = false;
        shaderAnim.Play();
    }

    void LateUpdate()
    {
        HomeMapCamera camera = Home.instance.mapView.mapCamera;

        transform.forward = camera.transform.forward;
    }
}
