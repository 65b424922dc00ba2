/*
 * Label form of the material swap. Init stores the label and sets its override material, taken
 * from the shared cache for a name or when useCache is true, and used as given otherwise. Release
 * clears the override before the base drops the cache reference.
 */
using UnityEngine;

public class NUIChangeShaderLabel : NUIChangeShader
{
    private UILabelCustom _label;

    public NUIChangeShaderLabel Init(UILabelCustom label, string materialName)
    {
        return Init(label, GetOrCreateMaterial(materialName, label.mainTexture));
    }

    public NUIChangeShaderLabel Init(UILabelCustom label, Material material, bool useCache)
    {
        return Init(label, useCache ? GetOrCreateMaterial(material, label.mainTexture) : material);
    }

    public NUIChangeShaderLabel Init(UILabelCustom label, Material material_)
    {
        _label = label;
        material = material_;
        _label.overrideMaterial = material_;
        return this;
    }

    protected override void Release()
    {
        if (_label != null)
            _label.overrideMaterial = null;
        base.Release();
    }
}
