/*
 * Stores the digital noise textures, their UV projection vectors and the enabled flag for
 * DigitalNoisePostEffect. Clone copies every field into another instance. Blend writes a mix of
 * two other instances into this one.
 */
using UnityEngine;
using System;

[AddComponentMenu("Renneren/PostProcess/DigitalNoiseSettings")]
[ExecuteInEditMode]
public class DigitalNoisePostEffectSettings : PostEffectSettings
{
    public Texture mask;
    public Texture random;
    public Texture noise;

    [Compact]
    public Vector4 randomUVProjection = new Vector4(0, 0, 1, 1);
    [Compact]
    public Vector4 noiseUVProjection = new Vector4(0, 0, 1, 1);

    public override void Clone(PostEffectSettings other)
    {
        var pv = (other as DigitalNoisePostEffectSettings);
        pv.enabled = enabled;
        pv.mask = mask;
        pv.random = random;
        pv.noise = noise;
        pv.randomUVProjection = randomUVProjection;
        pv.noiseUVProjection = noiseUVProjection;
    }

    public override Type GetPostEffectType()
    {
        return typeof(DigitalNoisePostEffect);
    }

    public override PostEffectSettings CreateInstance()
    {
        return new DigitalNoisePostEffectSettings();
    }

    public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime)
    {
        // Clamping keeps the result between the two endpoints; for example, 1.7 becomes 1 and
        // yields the target projection exactly.
        lerpTime = Mathf.Clamp01(lerpTime);

        var toValue = this;
        var fromValue = (fromSettings as DigitalNoisePostEffectSettings);
        var toValue2 = (toSettings as DigitalNoisePostEffectSettings);

        // The effect is enabled if either end is, so it stays on throughout a fade in or out. The
        // textures are not interpolated and always come from the starting settings.
        toValue.enabled = fromValue.enabled || toValue2.enabled;
        toValue.mask = fromValue.mask;
        toValue.random = fromValue.random;
        toValue.noise = fromValue.noise;
        // For example, a blend from (0,0,1,1) to (0,0,2,2) at 0.5 gives (0,0,1.5,1.5).
        toValue.randomUVProjection = Vector4.Lerp(fromValue.randomUVProjection, toValue2.randomUVProjection, lerpTime);
        toValue.noiseUVProjection = Vector4.Lerp(fromValue.noiseUVProjection, toValue2.noiseUVProjection, lerpTime);
    }
}
