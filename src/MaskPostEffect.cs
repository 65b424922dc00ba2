/*
 * Passes a mask strength and a mapping vector from MaskPostEffectSettings to the compose material;
 * GetPassCount reports zero, so it renders no passes. Tick stores the settings and sets
 * visibility, and PatchCompose reads that stored object, so Tick must run first. Show and Hide
 * toggle the MASK keyword pair.
 */
using UnityEngine;

public class MaskPostEffect : PostEffect
{
    private MaskPostEffectSettings _settings;

    private MaskPostEffect()
    { }

    public override int GetPassCount()
    {
        return 0;
    }

    public override void Show()
    {
        base.Show();

        Shader.EnableKeyword("MASK_ENABLED");
        Shader.DisableKeyword("MASK_DISABLED");
    }

    public override void Hide()
    {
        base.Hide();

        Shader.DisableKeyword("MASK_ENABLED");
        Shader.EnableKeyword("MASK_DISABLED");
    }

    public override void Tick(PostProcessConfiguration config)
    {
        _settings = (MaskPostEffectSettings)config.GetSettings(GetType());
        AdjustVisibility(_settings.enabled);
    }

    public override void PatchCompose(PostProcessConfiguration config, Material composeMaterial) 
    {
        composeMaterial.SetFloat("_MaskFactor", _settings.maskFactor);
        composeMaterial.SetVector("_MaskMapping", _settings.maskMapping);
    }
}
