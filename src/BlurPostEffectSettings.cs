/*
 * Holds the blur strength and enabled flag for BlurPostEffect, which it reports as its effect
 * type. Clone copies both values into another instance of this class, which must not be null.
 * Blend does nothing, so blending leaves these settings unchanged.
 */
using UnityEngine;
using System;

[AddComponentMenu("Renneren/PostProcess/BlurPostEffectSettings")]
[ExecuteInEditMode]
public class BlurPostEffectSettings : PostEffectSettings
{
    public float blurSpread = 1.5f;

    public override void Clone(PostEffectSettings other)
    {
        BlurPostEffectSettings pv = (other as BlurPostEffectSettings);
        pv.blurSpread = blurSpread;

        pv.enabled = enabled;
    }

    public override Type GetPostEffectType()
    {
        return typeof(BlurPostEffect);
    }

    public override PostEffectSettings CreateInstance()
    {
        return new BlurPostEffectSettings();
    }

    public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime) { }
}
