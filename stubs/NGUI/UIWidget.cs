// Stand-in for NGUI's UIWidget: the base of every widget. Keeps colour, alpha, pivot and depth; its size is its
// transform's scale times relativeSize, as the callers compute it. Nothing is drawn.
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom }

    [SerializeField] Color mColor = Color.white;
    [SerializeField] Pivot mPivot = Pivot.Center;
    [SerializeField] int mDepth;
    [SerializeField] Material mMat;

    protected UIPanel mPanel;
    Transform mTrans;

    public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

    public Color color { get { return mColor; } set { mColor = value; } }
    public float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
    public int depth { get { return mDepth; } set { mDepth = value; } }

    // the alpha the widget shows with: its own times its panel's
    public float finalAlpha { get { var p = panel; return p != null ? mColor.a * p.alpha : mColor.a; } }

    public virtual Material material { get { return mMat; } set { mMat = value; } }
    // the texture of the widget's material
    public virtual Texture mainTexture
    {
        get { var m = material; return m != null ? m.mainTexture : null; }
        set { var m = material; if (m != null) m.mainTexture = value; }
    }

    // size in units of the transform's scale
    public virtual Vector2 relativeSize { get { return Vector2.one; } }

    // where the widget's top-left corner lies from its position, in units of its size
    public Vector2 pivotOffset
    {
        get
        {
            int column = (int)mPivot % 3, row = (int)mPivot / 3;
            return new Vector2(-0.5f * column, 0.5f * row);
        }
    }

    public UIPanel panel { get { if (mPanel == null) CreatePanel(); return mPanel; } }

    // joins the nearest panel above it
    protected void CreatePanel()
    {
        if (mPanel != null) return;
        mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
        if (mPanel != null) mPanel.AddWidget(this);
    }

    void OnDestroy()
    {
        if (mPanel != null) mPanel.RemoveWidget(this);
        mPanel = null;
    }
}
