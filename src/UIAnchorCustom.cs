using UnityEngine;

/// <summary>
/// Attaching this script to a widget (such as a UILabel) will anchor it to the specified point on the screen.
/// The script can also anchor the widget to edges of virtually any object, be it a panel or another widget.
/// </summary>

[AddComponentMenu("NGUI/UI/Anchor(Custom)")]
[ExecuteInEditMode]
public class UIAnchorCustom : MonoBehaviour
{
    public enum Side
    {
        BottomLeft,
        Left,
        TopLeft,
        Top,
        TopRight,
        Right,
        BottomRight,
        Bottom,
        Center,
    }

    public enum OffsetType
    {
        Relative,
        Absolute,
    };

    /// <summary>
    /// Screen region to which the object will be anchored.
    /// </summary>

    public Side side = Side.Center;
    /// <summary>
    /// Set in Start: true only on the listed Windows platforms with shader level below 40.
    /// </summary>
    bool mNeedsHalfPixelOffset = false;

    /// <summary>
    /// Whether the final position will be pixel-perfect. Objects that get anchored, usually should be pixel perfect.
    /// </summary>

    public bool halfPixelOffset = true;

    /// <summary>
    /// Whether to position the widget only once and then remove this component.
    /// </summary>

    public bool runOnlyOnce = false;

    /// <summary>
    /// Offset applied to the anchored position.
    /// </summary>

    public Vector2 offset = Vector2.zero;

    /// <summary>
    /// Type of offset to be applied.
    /// </summary>

    public OffsetType offsetType = OffsetType.Relative;

    /// <summary>
    /// Camera used to determine the anchor bounds. Only relevant when the container is not specified.
    /// </summary>

    public Camera uiCamera;

    /// <summary>
    /// If you don't want to anchor to a panel, you can instead specify the bounds to be used for the anchoring,
    /// such as a UITexture, UISlicedSprite, or another widget that's designed to serve as a container.
    /// </summary>

    public UIWidget widgetContainer;

    /// <summary>
    /// If you don't want to anchor to a widget, you can instead specify the bounds via a panel.
    /// </summary>

    public UIPanel panelContainer;

    Transform mTrans;
    Animation mAnim;
    Rect mRect = new Rect();
    UIRoot mRoot;

    void Awake () {
        mTrans = transform;
        mAnim = animation;
    }

    void Start ()
    {
        mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
        mNeedsHalfPixelOffset = (Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.XBOX360 ||
            Application.platform == RuntimePlatform.WindowsWebPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor);

        if (mNeedsHalfPixelOffset)
        {
            mNeedsHalfPixelOffset = (SystemInfo.graphicsShaderLevel < 40);
        }

        if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        Update();
    }

    void Update ()
    {
        // Anchoring is skipped while an animation plays so the two do not fight over position.
        if (mAnim != null && mAnim.enabled && mAnim.isPlaying)
            return;

        bool isWidget = false;

        // Priority order: panel first, then widget, then camera. With none of them, nothing moves.
        if (panelContainer != null)
        {
            if (panelContainer.clipping == UIDrawCall.Clipping.None)
            {
                // Panel is not clipped -- use the screen dimensions
                float ratio = (mRoot != null) ? (float)mRoot.activeHeight / Screen.height * 0.5f : 0.5f;
                // Example: activeHeight 640, Screen.height 1280 and width 1920 give ratio 0.25 and
                // xMin -480.
                mRect.xMin = -Screen.width * ratio;
                mRect.yMin = -Screen.height * ratio;
                mRect.xMax = -mRect.xMin;
                mRect.yMax = -mRect.yMin;
            }
            else
            {
                // Panel is clipped -- use the clipping rect
                Vector4 cr = panelContainer.clipRange;
                // clipRange holds the centre in x,y and the size in z,w; this turns it into a
                // corner-based rect.
                mRect.x = cr.x - cr.z * 0.5f;
                mRect.y = cr.y - cr.w * 0.5f;
                mRect.width = cr.z;
                mRect.height = cr.w;
            }
        }
        else if (widgetContainer != null)
        {
            Transform wt = widgetContainer.cachedTransform;
            Vector3 scale = wt.localScale;
            Vector3 center = wt.localPosition;
            Vector3 size = widgetContainer.relativeSize;
            Vector3 pivotOffset = widgetContainer.pivotOffset;
            pivotOffset.y--;

            pivotOffset.x *= widgetContainer.relativeSize.x * scale.x;
            pivotOffset.y *= widgetContainer.relativeSize.y * scale.y;

            mRect.x = center.x + pivotOffset.x;
            mRect.y = center.y + pivotOffset.y;
            mRect.width = size.x * scale.x;
            mRect.height = size.y * scale.y;
        }
        else if (uiCamera != null)
        {
            // The camera pixel rect is in screen space, so the result is converted through the
            // camera below.
            isWidget = true;
            mRect = uiCamera.pixelRect;
        }
        else return;

        // Screen position, 0 being at the center
        float cx = (mRect.xMin + mRect.xMax) * 0.5f;
        float cy = (mRect.yMin + mRect.yMax) * 0.5f;
        Vector3 v = new Vector3(cx, cy, 0f);

        if (side != Side.Center)
        {
            if (side == Side.Right || side == Side.TopRight || side == Side.BottomRight) v.x = mRect.xMax;
            else if (side == Side.Top || side == Side.Center || side == Side.Bottom) v.x = cx;
            else v.x = mRect.xMin;

            if (side == Side.Top || side == Side.TopRight || side == Side.TopLeft) v.y = mRect.yMax;
            else if (side == Side.Left || side == Side.Center || side == Side.Right) v.y = cy;
            else v.y = mRect.yMin;
        }

        float width = mRect.width;
        float height = mRect.height;

        if (offsetType == OffsetType.Relative)
        {
            // Relative offsets are fractions of the rect size: 0.1 on a width of 800 adds 80.
            v.x += offset.x * width;
            v.y += offset.y * height;
        }
        else
        {
            if (offsetType == OffsetType.Absolute)
            {
                v.x += offset.x;
                v.y += offset.y;
            }
        }

        if (isWidget)
        {
            if (uiCamera.orthographic)
            {
                v.x = Mathf.Round(v.x);
                v.y = Mathf.Round(v.y);

                // The half-pixel shift needs both the public flag and the platform check from
                // Start.
                if (halfPixelOffset && mNeedsHalfPixelOffset)
                {
                    v.x -= 0.5f;
                    v.y += 0.5f;
                }
            }

            // Since the screen can be of different than the native size, we need to convert it to viewport space
            v.z = uiCamera.WorldToScreenPoint(mTrans.position).z;
            // z comes from the object's current screen depth, so the conversion keeps its distance
            // from the camera.
            v = uiCamera.ScreenToWorldPoint(v);
        }
        else
        {
            v.x = Mathf.Round(v.x);
            v.y = Mathf.Round(v.y);

            if (panelContainer != null) v = panelContainer.cachedTransform.TransformPoint(v);
            else if (widgetContainer != null)
            {
                Transform parent = widgetContainer.cachedTransform.parent;
                if (parent != null) v = parent.TransformPoint(v);
            }

            v.z = mTrans.position.z;
        }

        // The transform is written only when the position actually changes.
        if (mTrans.position != v) mTrans.position = v;
        // The component is destroyed only in play mode; in the editor it keeps anchoring.
        if (runOnlyOnce && Application.isPlaying) Destroy(this);
    }
}
