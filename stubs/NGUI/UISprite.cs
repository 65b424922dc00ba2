// Stand-in for NGUI's UISprite: keeps its atlas, sprite name and fill amount; its material is the atlas's.
using UnityEngine;

public class UISprite : UIWidget
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName = "";
    [SerializeField] float mFillAmount = 1f;

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; } }
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }

    public override Material material
    {
        get { return mAtlas != null && mAtlas.spriteMaterial != null ? mAtlas.spriteMaterial : base.material; }
        set { base.material = value; }
    }

    // sizes the sprite to whole pixels of its picture; the stand-in's pictures are blank placeholders of unknown
    // size, so the size the sprite was given stands for its picture's and is only rounded to whole pixels
    public void MakePixelPerfect()
    {
        Vector3 s = cachedTransform.localScale;
        cachedTransform.localScale = new Vector3(Mathf.Round(s.x), Mathf.Round(s.y), s.z);
    }
}
