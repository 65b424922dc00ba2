/*
 * Texture-widget form of the material swap. Unlike the sprite and label forms, it replaces the
 * widget's own material instead of setting an override. Init therefore saves the previous
 * material, and Release puts it back before the base releases the cache reference.
 */
using UnityEngine;

public class NUIChangeShaderTexture : NUIChangeShader
{
    Material _prevMaterial;
    private UITexture _uiTexture;

    public NUIChangeShaderTexture Init(UITexture uiTexture, string materialName)
    {
        return Init(uiTexture, GetOrCreateMaterial(materialName, uiTexture.mainTexture));
    }

    public NUIChangeShaderTexture Init(UITexture uiTexture, Material material, bool useCache)
    {
        return Init(uiTexture, useCache ? GetOrCreateMaterial(material, uiTexture.mainTexture) : material);
    }

    public NUIChangeShaderTexture Init(UITexture uiTexture, Material material_)
    {
        _uiTexture = uiTexture;
        material = material_;
        // Read before the assignment below; reading it afterwards would save the new material
        // instead of the old one.
        _prevMaterial = _uiTexture.material;
        _uiTexture.material = material;
        return this;
    }

    protected override void Release()
    {
        if (_uiTexture != null)
            _uiTexture.material = _prevMaterial;
        base.Release();
    }
}
