using UnityEngine;
using System;

[AddComponentMenu("Renneren/PostProcess/ChromaticAberrationPostEffectSettings")]
[ExecuteInEditMode]
public class ChromaticAberrationPostEffectSettings : PostEffectSettings
{
    public float aberration = 0.0f;

    public override void Clone(PostEffectSettings other)
    {
        var pv = (other as ChromaticAberrationPostEffectSettings);
        pv.enabled = enabled;
        pv.aberration = aberration;
    }

    public override Type GetPostEffectType()
    {
        return typeof(ChromaticAberrationPostEffect);
    }

    public override PostEffectSettings CreateInstance()
    {
        return new ChromaticAberrationPostEffectSettings();
    }

    public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime)
    {
        lerpTime = Mathf.Clamp01(lerpTime);

        var toValue = this;
        var fromValue = (fromSettings as ChromaticAberrationPostEffectSettings);
        var toValue2 = (toSettings as ChromaticAberrationPostEffectSettings);

        toValue.enabled = fromValue.enabled || toValue2.enabled;
        toValue.aberration = Mathf.Lerp(fromValue.aberration, toValue2.aberration, lerpTime);
    }
}
