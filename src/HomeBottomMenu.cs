/*
 * Slides a home-screen bottom menu's background group into place. Awake looks up four sprites by
 * child path and takes the back group from the left back sprite's parent. It also narrows each of
 * the four sprites by a pixel. Start then gives both grid sprites the distortion material.
 * PlayAppear either replays an entry animation on the whole element when the expanded state is
 * unchanged, or moves only the back group between its two heights.
 */
using UnityEngine;

public class HomeBottomMenu : NUIElement
{
    #region private fields

    private UISprite _backLeft;
    private UISprite _backRight;
    private UISprite _gridLeft;
    private UISprite _gridRight;
    /// <summary>
    /// Local y of the back group when expanded; the collapsed position is y 0.
    /// </summary>
    private const float ExpandedY = 200f;
    #endregion

    #region public fields

    public Material distortionMaterial;
    #endregion


    GameObject _back;

    public static HomeBottomMenu Create()
    {
        return NUIElement.Create<HomeBottomMenu>();
    }

    void Awake()
    {
        GetComponent<UISprite>(ref _backLeft, "Back/Left");
        GetComponent<UISprite>(ref _backRight, "Back/Right");
        GetComponent<UISprite>(ref _gridLeft, "Grid/Left");
        GetComponent<UISprite>(ref _gridRight, "Grid/Right");

        _back = _backLeft.cachedTransform.parent.gameObject;

        UIUtil.FixSpriteBleedingByMakingWidthSmallerOnOnePixel(_backLeft);
        UIUtil.FixSpriteBleedingByMakingWidthSmallerOnOnePixel(_backRight);
        UIUtil.FixSpriteBleedingByMakingWidthSmallerOnOnePixel(_gridLeft);
        UIUtil.FixSpriteBleedingByMakingWidthSmallerOnOnePixel(_gridRight);
    }

    void Start()
    {
        NUIChangeShader.Apply(_gridLeft, distortionMaterial);
        NUIChangeShader.Apply(_gridRight, distortionMaterial);
    }

    private bool _expanded;

    public void PlayAppear(bool expanded)
    {
        PlayAppear(expanded, 0.7f);
    }

    /// <summary>
    /// Same state: the back snaps to its target and the whole object gets a move-here animation
    /// with a -500 argument. New state: only the back moves from where it is now to the target,
    /// starting after 0.2 s.
    /// </summary>
    public void PlayAppear(bool expanded, float duration)
    {
        var pos = new Vector3(0, expanded ? ExpandedY : 0, 0);

        UIAnimation anim;
        if (_expanded == expanded)
        {
            _back.transform.localPosition = pos;
            anim = gameObject.AddComponent<UIAnimationMoveHere>()
                .Setup(0, -500, 0, duration, Interpolators.EasingType.QuinticOut);
        }
        else
        {
             anim = _back.AddComponent<UIAnimationMoveAbsolute>()
                .Setup(_back.transform.localPosition, pos,
                    0.2f, duration, 
                    Interpolators.EasingType.QuinticOut);
        }

        // Stored before playing, so the next call compares against the state this call moves to.
        _expanded = expanded;
        anim.Play();
        
    }
}
