// Stand-in for NGUI's UILabel: keeps its text, font, line settings and effect; its printed size is estimated
// (each character half as wide as the font size, wrapped at lineWidth) since nothing is drawn.
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect { None, Outline }

    const float CharWidth = 0.5f;
    static readonly Regex ColorTags = new Regex(@"\[([0-9a-fA-F]{6}|-)\]");

    [SerializeField] UIFont mFont;
    [SerializeField] string mText = "";
    [SerializeField] int mLineWidth;
    [SerializeField] bool mMultiline = true;
    [SerializeField] int mMaxLineCount;
    [SerializeField] bool mShrinkToFit;
    [SerializeField] Effect mEffectStyle = Effect.None;
    [SerializeField] Color mEffectColor = Color.black;
    [SerializeField] Vector2 mEffectDistance = Vector2.one;

    public string text { get { return mText; } set { mText = value ?? ""; } }
    public int lineWidth { get { return mLineWidth; } set { mLineWidth = value; } }
    public bool multiLine { get { return mMultiline; } set { mMultiline = value; } }
    public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = value; } }
    public bool shrinkToFit { get { return mShrinkToFit; } set { mShrinkToFit = value; } }
    public Effect effectStyle { get { return mEffectStyle; } set { mEffectStyle = value; } }
    public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }
    public Vector2 effectDistance { get { return mEffectDistance; } set { mEffectDistance = value; } }

    public override Material material
    {
        get { return mFont != null && mFont.material != null ? mFont.material : base.material; }
        set { base.material = value; }
    }

    // printed size in units of the font size (the label's scale)
    public override Vector2 relativeSize
    {
        get
        {
            float scale = cachedTransform.localScale.x;
            float maxWidth = mLineWidth > 0 && scale > 0f ? mLineWidth / scale : float.MaxValue;
            float width = 0f;
            int lines = 0;
            foreach (var line in ColorTags.Replace(mText, "").Split('\n'))
            {
                float w = line.Length * CharWidth;
                lines += mMultiline && w > maxWidth ? Mathf.CeilToInt(w / maxWidth) : 1;
                width = Mathf.Max(width, Mathf.Min(w, maxWidth));
            }
            if (!mMultiline) lines = 1;
            else if (mMaxLineCount > 0 && lines > mMaxLineCount) lines = mMaxLineCount;
            return new Vector2(width, lines);
        }
    }
}
