using UnityEngine;
using System;

[AddComponentMenu("Renneren/PostProcess/BloomPostEffectSettings")]
[ExecuteInEditMode]
public class BloomPostEffectSettings : PostEffectSettings
{
    public float blackThreshold = 0.5f;
    public float blurSpread = 1.5f;
    public float intensity = 1.0f;
    [Compact]
    public Vector4 saturation = new Vector4(1, 1, 1, 1);

    public override void Clone(PostEffectSettings other)
    {
        var pv = (other as BloomPostEffectSettings);
        pv.enabled = enabled;
        pv.blackThreshold = blackThreshold;
        pv.blurSpread = blurSpread;
        pv.intensity = intensity;
        pv.saturation = saturation;
    }

    public override Type GetPostEffectType()
    {
        return typeof(BloomPostEffect);
    }

    public override PostEffectSettings CreateInstance()
    {
        return new BloomPostEffectSettings();
    }

    public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime)
    {
        lerpTime = Mathf.Clamp01(lerpTime);

        var toValue = this;
        var fromValue = (fromSettings as BloomPostEffectSettings);
        var toValue2 = (toSettings as BloomPostEffectSettings);

        toValue.enabled = fromValue.enabled || toValue2.enabled;
        toValue.blackThreshold = Mathf.Lerp(fromValue.blackThreshold, toValue2.blackThreshold, lerpTime);
        toValue.blurSpread = Mathf.Lerp(fromValue.blurSpread, toValue2.blurSpread, lerpTime);
        toValue.intensity = Mathf.Lerp(fromValue.intensity, toValue2.intensity, lerpTime);
        toValue.saturation = Vector4.Lerp(fromValue.saturation, toValue2.saturation, lerpTime);
    }
}
