using UnityEngine;

public class ChromaticAberrationPostEffect : PostEffect
{
    private ChromaticAberrationPostEffectSettings _settings;

    private ChromaticAberrationPostEffect()
    { }

    public override void Show()
    {
        base.Show();

        Shader.EnableKeyword("CHROMATIC_ABERRATION_ENABLED");
        Shader.DisableKeyword("CHROMATIC_ABERRATION_DISABLED");
    }

    public override void Hide()
    {
        base.Hide();

        Shader.DisableKeyword("CHROMATIC_ABERRATION_ENABLED");
        Shader.EnableKeyword("CHROMATIC_ABERRATION_DISABLED");
    }

    public override void Tick(PostProcessConfiguration config)
    {
        _settings = (ChromaticAberrationPostEffectSettings)config.GetSettings(GetType());
        AdjustVisibility(_settings.enabled);
    }

    public override void PatchCompose(PostProcessConfiguration config, Material composeMaterial)
    {
        composeMaterial.SetFloat("_Aberration", _settings.aberration);
    }
}
