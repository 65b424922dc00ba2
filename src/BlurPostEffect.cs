/*
 * Blurs the incoming image with a separable Gaussian shader and hands the result to the compose
 * material. Init registers two screen-sized render textures and creates the blur material. Tick
 * must run before DoPass, because the blur helpers read blurSpread from the settings object that
 * Tick stores. DoPass alternates between the textures: each horizontal blit writes the horizontal
 * texture and each vertical blit writes the vertical one. That vertical texture is bound as
 * _BlurTexture by PatchCompose and returned by GetResultRenderTexture. Show and Hide flip a pair
 * of global shader keywords.
 */
using UnityEngine;

public class BlurPostEffect : PostEffect
{
    private const string SEPARABLE_BLUR_SHADER = "Renneren/Post Effect/Separable Gaussian Blur";
    private const int PASS_COUNT = 2;

    private Material _bloomBlurMaterial;

    private RenderTextureWrapper _verticalBloomTexture;
    private RenderTextureWrapper _horizontalBloomTexture;

    private BlurPostEffectSettings _settings;


    private BlurPostEffect()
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

        _horizontalBloomTexture = RenderTextureManager.RegisterRenderTextureDemand(new PostEffectTextureRequirement(screenWidth,
                                                                                                                    screenHeigh,
                                                                                                                    RTAA_METHOD.NONE,
                                                                                                                    false,
                                                                                                                    RenderTextureFormat.ARGB32));



        _verticalBloomTexture = RenderTextureManager.RegisterRenderTextureDemand(new PostEffectTextureRequirement(screenWidth,
                                                                                                                  screenHeigh,
                                                                                                                  RTAA_METHOD.X2,
                                                                                                                  true,
                                                                                                                  RenderTextureFormat.ARGB32));

        // Shader.Find looks the shader up by this exact path. Both blur directions share the one
        // material and set its offsets vector before each blit.
        _bloomBlurMaterial = new Material(Shader.Find(SEPARABLE_BLUR_SHADER));
    }

    public override void Show()
    {
        base.Show();

        // The keywords are toggled as a pair, so after Show or Hide exactly one of BLUR_ENABLED
        // and BLUR_DISABLED is set.
        Shader.EnableKeyword("BLUR_ENABLED");
        Shader.DisableKeyword("BLUR_DISABLED");
    }

    public override void Hide()
    {
        base.Hide();

        Shader.DisableKeyword("BLUR_ENABLED");
        Shader.EnableKeyword("BLUR_DISABLED");
    }

    private void HorizontalBloomBlur(RenderTextureWrapper source, RenderTextureWrapper destination)
    {
        // The step is in UV units and covers blurSpread texels along x. For example, blurSpread
        // 1.5 on a 1920-wide source gives 1.5 / 1920 = 0.00078125.
        float offset = _settings.blurSpread / source.Width();
        _bloomBlurMaterial.SetVector("offsets", new Vector4(offset, 0.0f, 0.0f, 0.0f));
        
        RenderTextureManager.Blit(source, destination, _bloomBlurMaterial, 0);
    }

    private void VerticalBloomBlur(RenderTextureWrapper source, RenderTextureWrapper destination)
    {
        // Same as the horizontal step but along y, divided by the source height; for example, 1.5
        // / 1080 ≈ 0.00139.
        float offset = _settings.blurSpread / source.Height();
        _bloomBlurMaterial.SetVector("offsets", new Vector4(0.0f, offset, 0.0f, 0.0f));
        RenderTextureManager.Blit(source, destination, _bloomBlurMaterial, 0); // pass 0 -> gaussian blur
    }

    public override void DoPass(PostProcessConfiguration config, RenderTextureWrapper source, int passIdx)
    {
        if (passIdx == 0)
        {
            HorizontalBloomBlur(source, _horizontalBloomTexture);
        }
        else if (passIdx == 1)
        {
            VerticalBloomBlur(_horizontalBloomTexture, _verticalBloomTexture);
        }
        else if (passIdx == 2)
        {
            // Indices 2 and 3 run a second horizontal-then-vertical round that starts from the
            // previous vertical result. Any index above 3 does nothing.
            HorizontalBloomBlur(_verticalBloomTexture, _horizontalBloomTexture);    
        }
        else if (passIdx == 3)
        {
            VerticalBloomBlur(_horizontalBloomTexture, _verticalBloomTexture);
        }
    }

    public override void Tick(PostProcessConfiguration config)
    {
        // The cast expects the configuration to hold a BlurPostEffectSettings for this effect
        // type. The stored reference is what the blur helpers read later in the frame.
        _settings = (BlurPostEffectSettings)config.GetSettings(GetType());
        AdjustVisibility(_settings.enabled);
    }

    public override void PatchCompose(PostProcessConfiguration config, Material composeMaterial)
    {
        _verticalBloomTexture.ApplyToMaterial(composeMaterial, "_BlurTexture", "_BlurTexture_ST");
    }

    public override RenderTextureWrapper GetResultRenderTexture()
    {
        return _verticalBloomTexture;
    }
}
