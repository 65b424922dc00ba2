// Stand-in for NGUI's UITexture: a widget showing one texture; keeps its texture, material, shader and uv rect.
using UnityEngine;

public class UITexture : UIWidget
{
    [SerializeField] Texture mTexture;
    [SerializeField] Shader mShader;
    [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

    // the texture is the widget's own; setting it leaves the (maybe shared) material alone
    public override Texture mainTexture
    {
        get { return mTexture != null ? mTexture : base.mainTexture; }
        set { mTexture = value; }
    }

    public Shader shader
    {
        get { if (mShader != null) return mShader; var m = material; return m != null ? m.shader : null; }
        set { mShader = value; }
    }

    public Rect uvRect { get { return mRect; } set { mRect = value; } }
}
