using UnityEngine;

public class BloomPostEffect : PostEffect
{
    private const string BLOOM_SHADER = "Renneren/Post Effect/Bloom";
    private const string SEPARABLE_BLUR_SHADER = "Renneren/Post Effect/Separable Gaussian Blur";
    private const int PASS_COUNT = 3;

    private Material _brightPassMaterial;
    private Material _bloomBlurMaterial;

    private RenderTextureWrapper _brightTexture;
    private RenderTextureWrapper _bloomTexture;

    private BloomPostEffectSettings _settings;

    private BloomPostEffect()
    { }

    public override int GetPassCount()
    {
        return PASS_COUNT;
    }

    public override void Init()
    {
        int screenWidth;
        int screenHeigh;
        PostProcessManager.GetScreenSize(out screenWidth, out screenHeigh);

        _brightTexture = RenderTextureManager.RegisterRenderTextureDemand(new PostEffectTextureRequirement(screenWidth / 4,
                                                                                                           screenHeigh / 4,
                                                                                                           RTAA_METHOD.NONE,
                                                                                                           false,
                                                                                                           RenderTextureFormat.ARGB32));

        _bloomTexture = RenderTextureManager.RegisterRenderTextureDemand(new PostEffectTextureRequirement(screenWidth / 4,
                                                                                                          screenHeigh / 4,
                                                                                                          RTAA_METHOD.NONE,
                                                                                                          true,
                                                                                                          RenderTextureFormat.ARGB32));

        _brightPassMaterial = new Material(Shader.Find(BLOOM_SHADER));
        _bloomBlurMaterial = new Material(Shader.Find(SEPARABLE_BLUR_SHADER));
    }

    public override void Show()
    {
        base.Show();

        Shader.EnableKeyword("BLOOM_ENABLED");
        Shader.DisableKeyword("BLOOM_DISABLED");
    }

    public override void Hide()
    {
        base.Hide();

        Shader.DisableKeyword("BLOOM_ENABLED");
        Shader.EnableKeyword("BLOOM_DISABLED");
    }

    public override void DoPass(PostProcessConfiguration config, RenderTextureWrapper source, int passIdx)
    {
        if (passIdx == 0)
        {
            // bright parts of the picture, downsampled
            _brightPassMaterial.SetFloat("_BlackThreshold", _settings.blackThreshold);
            RenderTextureManager.Blit(source, _brightTexture, _brightPassMaterial, 0);
        }
        else if (passIdx == 1)
        {
            _bloomBlurMaterial.SetVector("offsets", new Vector4(_settings.blurSpread / _brightTexture.Width(), 0.0f, 0.0f, 0.0f));
            RenderTextureManager.Blit(_brightTexture, _bloomTexture, _bloomBlurMaterial, 0);
        }
        else if (passIdx == 2)
        {
            _bloomBlurMaterial.SetVector("offsets", new Vector4(0.0f, _settings.blurSpread / _bloomTexture.Height(), 0.0f, 0.0f));
            RenderTextureManager.Blit(_bloomTexture, _brightTexture, _bloomBlurMaterial, 0);
            RenderTextureManager.Blit(_brightTexture, _bloomTexture, null, 0);
        }
    }

    public override void Tick(PostProcessConfiguration config)
    {
        _settings = (BloomPostEffectSettings)config.GetSettings(GetType());
        AdjustVisibility(_settings.enabled);
    }

    public override void PatchCompose(PostProcessConfiguration config, Material composeMaterial)
    {
        _bloomTexture.ApplyToMaterial(composeMaterial, "_BloomTexture", "_BloomTexture_ST");
        composeMaterial.SetFloat("_BloomIntensity", _settings.intensity);
        composeMaterial.SetVector("_BloomSaturation", _settings.saturation);
    }

    public override RenderTextureWrapper GetResultRenderTexture()
    {
        return _bloomTexture;
    }
}
