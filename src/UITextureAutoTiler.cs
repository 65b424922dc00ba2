/*
 * Fits a texture widget inside a back widget, inset by margin on each side and offset by shift. It
 * also sets the shader's _Scale to the widget size divided by the texture's pixel size. Example: a
 * 100 by 60 back with margin 8 gives an 84 by 44 widget, and a 32 by 32 texture then gives _Scale
 * (2.625, 1.375). Start first gives the widget its own material copy, so the per-frame _Scale
 * writes stay off the shared material.
 */
using UnityEngine;

public class UITextureAutoTiler : MonoBehaviour
{
    #region public fields

    public UIWidget back;

    [CompactAttribute]
    public Vector2 margin = new Vector2(8, 8);
    [CompactAttribute]
    public Vector3 shift = new Vector3(0, 0, -5);

    #endregion
    
    UITexture _texture;

    void Awake()
    {
        _texture = GetComponent<UITexture>();
    }

    void Start()
    {
        _texture.material = new Material(_texture.material);
        Update();
    }

    void Update()
    {
        if (back != null)
        {
            UIUtil.SetSize(_texture,
                           UIUtil.GetWidth(back) - margin.x * 2,
                           UIUtil.GetHeight(back) - margin.y * 2);

            // Z is shift.z itself, not an offset from the back's z.
            Util.SetLocal(_texture.cachedTransform,
                          back.cachedTransform.localPosition.x + shift.x,
                          back.cachedTransform.localPosition.y + shift.y,
                          shift.z);
        }

        _texture.material.SetVector("_Scale", 
                                new Vector4(UIUtil.GetWidth(_texture) / _texture.mainTexture.width, 
                                            UIUtil.GetHeight(_texture) / _texture.mainTexture.height, 
                                            0, 
                                            0)
                               );
    }
}
