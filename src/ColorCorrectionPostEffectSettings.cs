using UnityEngine;
using System;

[AddComponentMenu("Renneren/PostProcess/ColorCorrectionPostEffectSettings")]
[ExecuteInEditMode]
public class ColorCorrectionPostEffectSettings : PostEffectSettings
{
    public Color tint = Color.white;
    public float saturation = 1.0f;
    public float contrast = 1.0f;
    public float brightness = 0.0f;

    public override void Clone(PostEffectSettings other)
    {
        var pv = (other as ColorCorrectionPostEffectSettings);
        pv.enabled = enabled;
        pv.tint = tint;
        pv.saturation = saturation;
        pv.contrast = contrast;
        pv.brightness = brightness;
    }

    public override Type GetPostEffectType()
    {
        return typeof(ColorCorrectionPostEffect);
    }

    public override PostEffectSettings CreateInstance()
    {
        return new ColorCorrectionPostEffectSettings();
    }

    public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime)
    {
        lerpTime = Mathf.Clamp01(lerpTime);

        var toValue = this;
        var fromValue = (fromSettings as ColorCorrectionPostEffectSettings);
        var toValue2 = (toSettings as ColorCorrectionPostEffectSettings);

        toValue.enabled = fromValue.enabled || toValue2.enabled;
        toValue.tint = Color.Lerp(fromValue.tint, toValue2.tint, lerpTime);
        toValue.saturation = Mathf.Lerp(fromValue.saturation, toValue2.saturation, lerpTime);
        toValue.contrast = Mathf.Lerp(fromValue.contrast, toValue2.contrast, lerpTime);
        toValue.brightness = Mathf.Lerp(fromValue.brightness, toValue2.brightness, lerpTime);
    }
}
