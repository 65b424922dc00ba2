/*
 * A sprite with a replaceable material: material returns the override when one is set, otherwise
 * the base sprite material.
 */
using UnityEngine;

public class UISpriteCustom : UISprite
{
    private Material _overrideMaterial;

    public override Material material
    {
        get
        {
            return _overrideMaterial != null ? _overrideMaterial : base.material;
        }
    }

    public Material overrideMaterial
    {
        get
        {
            return _overrideMaterial;
        }
        set
        {
            // The widget leaves its panel and gets a new one, so it is registered again under the
            // new material.
            if (mPanel != null) mPanel.RemoveWidget(this);
            mPanel = null;

            _overrideMaterial = value;
            CreatePanel();
        }
    }
}
