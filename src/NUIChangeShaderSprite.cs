/*
 * Sprite form of the material swap. Init keeps the sprite and sets its override material, using
 * the shared cache for a material name or when useCache is true, and the given material as is
 * otherwise. Release clears the override and then lets the base give back the cache reference.
 */
using UnityEngine;

public class NUIChangeShaderSprite : NUIChangeShader
{
    private UISpriteCustom _sprite;
    
    public NUIChangeShaderSprite Init(UISpriteCustom sprite, string materialName)
    {   
        return Init(sprite, GetOrCreateMaterial(materialName, sprite.mainTexture));
    }

    public NUIChangeShaderSprite Init(UISpriteCustom sprite, Material material, bool useCache)
    {
        return Init(sprite, useCache ? GetOrCreateMaterial(material, sprite.mainTexture) : material);
    }

    public NUIChangeShaderSprite Init(UISpriteCustom sprite, Material material_)
    {
        _sprite = sprite;
        material = material_;
        _sprite.overrideMaterial = material_;
        return this;
    }

    protected override void Release()
    {
        if (_sprite != null)
            _sprite.overrideMaterial = null;
        base.Release();
    }
}
