/*
 * Holds the mask strength, a mapping vector, a debug flag and the enabled flag for MaskPostEffect.
 * Clone copies enabled, maskFactor and maskMapping, so a clone keeps its own debug value. Blend
 * does nothing.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
[AddComponentMenu("Renneren/PostProcess/MaskPostEffectSettings")]
public class MaskPostEffectSettings : PostEffectSettings
{
    public bool debug = false;
    /// <summary>
    /// Sent to the compose material as _MaskFactor.
    /// </summary>
    public float maskFactor = 1.0f;
    
    [Compact]
    public Vector4 maskMapping = new Vector4(0, 0, 1, 1);

    public override void Clone(PostEffectSettings other)
    {
        var pv = (other as MaskPostEffectSettings);
        pv.maskFactor = maskFactor;
        pv.enabled = enabled;
        pv.maskMapping = maskMapping;
    }

    public override Type GetPostEffectType()
    {
        return typeof(MaskPostEffect);
    }

    public override PostEffectSettings CreateInstance()
    {
        return new MaskPostEffectSettings();
    }

    public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime) { }
}
