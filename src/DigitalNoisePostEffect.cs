/*
 * Feeds three noise textures and two UV projection vectors from the current settings into the
 * compose material. Each frame, Tick copies them from the configuration into fields and sets
 * visibility from the enabled flag. PatchCompose then pushes those cached values, so it applies
 * whatever the last Tick read. Show and Hide toggle the DIGITAL_NOISE keyword pair.
 */
using UnityEngine;

public class DigitalNoisePostEffect : PostEffect
{
    // assets
    private Texture _mask;
    private Texture _random;
    private Texture _noise;

    // common values for transform between uv coordinates
    private Vector4 _randomUVProjection;
    private Vector4 _noiseUVProjection;

    private DigitalNoisePostEffect()
    { }
    
    public override void Show()
    {
        base.Show();

        Shader.EnableKeyword("DIGITAL_NOISE_ENABLED");
        Shader.DisableKeyword("DIGITAL_NOISE_DISABLED");
    }

    public override void Hide()
    {
        base.Hide();

        Shader.DisableKeyword("DIGITAL_NOISE_ENABLED");
        Shader.EnableKeyword("DIGITAL_NOISE_DISABLED");
    }

    public override void Tick(PostProcessConfiguration config)
    {
        var settings = (DigitalNoisePostEffectSettings)config.GetSettings(GetType());
        AdjustVisibility(settings.enabled);

        _mask = settings.mask;
        _random = settings.random;
        _noise = settings.noise;

        _randomUVProjection = settings.randomUVProjection;
        _noiseUVProjection = settings.noiseUVProjection;
    }

    public override void PatchCompose(PostProcessConfiguration config, Material composeMaterial) 
    {
        composeMaterial.SetTexture("_MaskTex", _mask);
        composeMaterial.SetTexture("_RandomTex", _random);
        composeMaterial.SetTexture("_NoiseTex", _noise);
        // The random texture's projection is bound as _NoiseUV1Projection, and the noise texture's
        // projection as _NoiseUV2Projection.
        composeMaterial.SetVector("_NoiseUV1Projection", _randomUVProjection);
        composeMaterial.SetVector("_NoiseUV2Projection", _noiseUVProjection);
    }
}
