using UnityEngine;

public class ColorCorrectionPostEffect : PostEffect
{
    private ColorCorrectionPostEffectSettings _settings;

    private ColorCorrectionPostEffect()
    { }

    public override void Show()
    {
        base.Show();

        Shader.EnableKeyword("COLOR_CORRECTION_ENABLED");
        Shader.DisableKeyword("COLOR_CORRECTION_DISABLED");
    }

    public override void Hide()
    {
        base.Hide();

        Shader.DisableKeyword("COLOR_CORRECTION_ENABLED");
        Shader.EnableKeyword("COLOR_CORRECTION_DISABLED");
    }

    public override void Tick(PostProcessConfiguration config)
    {
        _settings = (ColorCorrectionPostEffectSettings)config.GetSettings(GetType());
        AdjustVisibility(_settings.enabled);
    }

    public override void PatchCompose(PostProcessConfiguration config, Material composeMaterial)
    {
        composeMaterial.SetColor("_CCTint", _settings.tint);
        composeMaterial.SetFloat("_CCSaturation", _settings.saturation);
        composeMaterial.SetFloat("_CCContrast", _settings.contrast);
        composeMaterial.SetFloat("_CCBrightness", _settings.brightness);
    }
}
