/*
 * Holds the VR effect's mask thresholds, border look, alternative texture, blur spread and enabled
 * flag. Clone copies every field into another instance of this class.
 */
using UnityEngine;
using System;

[AddComponentMenu("Renneren/PostProcess/VREffectSettings")]
[ExecuteInEditMode]
public class VRPostEffectSettings : PostEffectSettings
{
    public float threshold;
    public float smoothness;
    public float borderThickness;
    public Color borderColor;
    public Texture alternativeTexture;
    public float blurSpread;

    public override void Clone(PostEffectSettings other)
    {
        var pv = (other as VRPostEffectSettings);
        pv.enabled = enabled;
        pv.threshold = threshold;
        pv.smoothness = smoothness;
        pv.borderThickness = borderThickness;
        pv.borderColor = borderColor;       
        pv.alternativeTexture = alternativeTexture;
        pv.blurSpread = blurSpread;
    }

    public override Type GetPostEffectType()
    {
        return typeof(VRPostEffect);
    }

    public override PostEffectSettings CreateInstance()
    {
        return new VRPostEffectSettings();
    }

    public override void Blend(PostEffectSettings fromSettings, PostEffectSettings toSettings, float lerpTime)
    {
        lerpTime = Mathf.Clamp01(lerpTime);

        var toValue = this;
        var fromValue = (fromSettings as VRPostEffectSettings);
        var toValue2 = (toSettings as VRPostEffectSettings);

        // Blend writes only two fields: enabled, true if either end is, and the alternative
        // texture, taken from the starting settings. Threshold, smoothness, border and blurSpread
        // keep this instance's current values whatever lerpTime is.
        toValue.enabled = fromValue.enabled || toValue2.enabled;
        toValue.alternativeTexture = fromValue.alternativeTexture;
    }
}
