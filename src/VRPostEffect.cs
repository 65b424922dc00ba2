/*
 * Blurs the incoming image at quarter resolution and uses the result as a mask when composing,
 * together with an alternative texture and the threshold, smoothness and border settings. Init
 * registers two quarter-size textures and creates the blur material. Tick stores the settings that
 * the blur helpers and PatchCompose both read, so it must run before either. DoPass runs a
 * horizontal blit into the first texture, then a vertical blit into the second, which PatchCompose
 * binds as _MaskTexture.
 */
using UnityEngine;

public class VRPostEffect : PostEffect
{
    private const string SEPARABLE_BLUR_SHADER = "Renneren/Post Effect/Separable Gaussian Blur";
    private const int PASS_COUNT = 2;

    private Material _separableBlurMaterial;

    private RenderTextureWrapper _verticalBloomTexture;
    private RenderTextureWrapper _horizontalBloomTexture;

    private VRPostEffectSettings _settings;

	public VRPostEffect()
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

        // Integer division truncates: 1920 x 1080 gives 480 x 270, and a width of 1366 gives 341.
        _horizontalBloomTexture = RenderTextureManager.RegisterRenderTextureDemand(new PostEffectTextureRequirement(screenWidth / 4,
                                                                                                                    screenHeigh / 4,
                                                                                                                    RTAA_METHOD.NONE,
                                                                                                                    false,
                                                                                                                    RenderTextureFormat.ARGB32));



        // Receives the vertical pass and is sampled as the mask. Unlike the horizontal texture, it
        // is registered with RTAA_METHOD.X2 and the flag set to true.
        _verticalBloomTexture = RenderTextureManager.RegisterRenderTextureDemand(new PostEffectTextureRequirement(screenWidth / 4,
                                                                                                                  screenHeigh / 4,
                                                                                                                  RTAA_METHOD.X2,
                                                                                                                  true,
                                                                                                                  RenderTextureFormat.ARGB32));

        _separableBlurMaterial = new Material(Shader.Find(SEPARABLE_BLUR_SHADER));
    }

    public override void DoPass(PostProcessConfiguration config, RenderTextureWrapper source, int passIdx)
    {
        // Any index other than 0 or 1 does nothing.
        if (passIdx == 0)
        {
            HorizontalBloomBlur(source, _horizontalBloomTexture);
        }
        else if (passIdx == 1)
        {
            VerticalBloomBlur(_horizontalBloomTexture, _verticalBloomTexture);
        }
    }

    private void HorizontalBloomBlur(RenderTextureWrapper source, RenderTextureWrapper destination)
    {
        // Offsets are measured against the quarter-size texture, so one blurSpread step spans four
        // screen pixels. For example, blurSpread 2 gives 2 / 480 ≈ 0.0042 in UV.
        float offset = _settings.blurSpread / source.Width();
        _separableBlurMaterial.SetVector("offsets", new Vector4(offset, 0.0f, 0.0f, 0.0f));
        
        RenderTextureManager.Blit(source, destination, _separableBlurMaterial, 0);
    }

    private void VerticalBloomBlur(RenderTextureWrapper source, RenderTextureWrapper destination)
    {
        float offset = _settings.blurSpread / source.Height();
        _separableBlurMaterial.SetVector("offsets", new Vector4(0.0f, offset, 0.0f, 0.0f));
        RenderTextureManager.Blit(source, destination, _separableBlurMaterial, 0); // pass 0 -> gaussian blur
    }

    public override void Show()
    {
        // Show switches the keywords before calling base.Show, whereas Hide calls base.Hide first.
        Shader.EnableKeyword("VR_ENABLED");
        Shader.DisableKeyword("VR_DISABLED");

        base.Show();
    }

    public override void Hide()
    {
        base.Hide();

        Shader.DisableKeyword("VR_ENABLED");
        Shader.EnableKeyword("VR_DISABLED");
    }

    public override void Tick(PostProcessConfiguration config)
    {
        _settings = (VRPostEffectSettings)config.GetSettings(GetType());
        AdjustVisibility(_settings.enabled);
    }

    public override void PatchCompose(PostProcessConfiguration config, Material composeMaterial) 
    {
        composeMaterial.SetTexture("_AlternativeTexture", _settings.alternativeTexture);

        _verticalBloomTexture.ApplyToMaterial(composeMaterial, "_MaskTexture", "_MaskTexture_ST");
        composeMaterial.SetFloat("_Threshold1", _settings.threshold);
        composeMaterial.SetFloat("_Threshold2", _settings.smoothness);
        composeMaterial.SetFloat("_BorderThickness", _settings.borderThickness);
        composeMaterial.SetColor("_BorderColor", _settings.borderColor);
    }
}
