/*
 * Shows a tip made of a bobbing arrow, a speech bubble with a speaker portrait, and an optional
 * dark overlay with a cut-out around the target. Create puts the tip under the UI camera, and
 * every SetTarget overload feeds the longest one. That overload stores the target, sizes the
 * bubble through SetText, then places the tip through RefreshLayout, so text must be measured
 * before layout. Awake has to run before the first SetTarget, because it finds the child parts by
 * path. Update re-runs RefreshLayout while a transform target moves, and bobs the arrow along its
 * pointing axis.
 */
using System.Collections.Generic;
using Zenmetor;
using UnityEngine;


/// <summary>
/// TutorialTip will make a window appear with a message hovering next to a GameObject
/// It is used to try to draw the user attention to a feature.
/// </summary>
public class TutorialTip : NUIElement
{
    private const float textMarginL = 0f; //text L margin
    /// <summary>
    /// Subtracted twice when SetText computes the wrap width, and added once to the bubble width.
    /// </summary>
    private const float textMarginR = 60f;//text R margin
    private const float textMarginV = 40f; //text V margin: 20+20=40f
    /// <summary>
    /// Extra gap added beyond half the bubble's extent when RefreshLayout pushes the bubble away
    /// from the arrow.
    /// </summary>
    private const float bubbleOffset = 60f;
    /// <summary>
    /// Used by overloads that take no distance; RefreshLayout uses it as the starting offset from
    /// the target.
    /// </summary>
    private const float defaultDistance = 20f;
    /// <summary>
    /// Means only the screen width limits the text. The main SetTarget also uses it when maxWidth
    /// is zero or negative.
    /// </summary>
    private const int defaultMaxWidth = int.MaxValue;
    /// <summary>
    /// Multiplied by 0.5714 before it is applied, so 80 becomes a font size of about 45.7.
    /// </summary>
    private const int defaultTextSize = 80;
    private const Tutorial.Speakers defaultSpeaker = Tutorial.Speakers.Kim;
    /// <summary>
    /// Margin kept between the bubble and the screen edge when RefreshLayout clamps the bubble.
    /// </summary>
    private const float screenOffset = 30f; // to avoid texture gets behind screen bounces
    /// <summary>
    /// Interval for the periodic second-window lookup. Each SetTarget resets it to 0.3, and each
    /// lookup doubles it up to 5: 0.3, 0.6, 1.2, 2.4, 4.8, 5.
    /// </summary>
    private float _secondWindowCheckDelay = 0.3f;
    private Transform _arrow;
    private UISprite _arrow1;
    private UISprite _arrow2;
    private UISprite _back;
    private UILabel _label;
    private Transform _bubble;
    private UISprite _speakerTexture;
    /// <summary>
    /// Full-screen overlay. Awake scales it to the screen, so its child pieces use scales and
    /// positions measured in screen fractions.
    /// </summary>
    private Transform _blackBack;
    private Transform _backUp;
    private Transform _backDown;
    private Transform _backLeft;
    private Transform _backRight;


    private Tutorial.Speakers _speaker;
	private Transform _targetTransform;
	/// <summary>
	/// A Vector4 is passed straight to the overlay material. A string is resolved to a rectangle
	/// from time to time by RefreshLayout.
	/// </summary>
	private object _secondWindow = null;  // window name or coordinate rectangle
	/// <summary>
	/// Holds the position that was passed in. While a transform target is set, RefreshLayout
	/// overwrites it with that transform's position converted into UI-camera space.
	/// </summary>
	private Vector3 _targetPosition;
    private Side _side;
    private float _distance;
    private string _defaultText;
    private int _maxWidth;
    private Camera _layerCamera;

    /// <summary>
    /// Holds the animation components added by PlayAppearAnimation. They are stopped and dropped
    /// before a new set is built.
    /// </summary>
    private List<UIAnimation> _anims = new List<UIAnimation>(16);

    //===============================================================================
    public TutorialTip()
    {
    }
    
    //-------------------------------------------------------------------------------
    public static TutorialTip Create()
    {
        var tip = Create<TutorialTip>();
        // Parents the tip under the UI camera, so the local offsets set in RefreshLayout are
        // measured in that space.
        Util.SetParentAndReset(tip.cachedTransform, Singleton.nui.uiCamera.transform);
        return tip;
    }

    //-------------------------------------------------------------------------------
    public void SetTarget(Vector3 position, Side side)
    {
        SetTarget(position, side, defaultDistance);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(Vector3 position, Side side, bool darkEffect)
    {
        SetTarget(position, side, defaultDistance, darkEffect);
    }

    //-------------------------------------------------------------------------------
    public void SetTarget(Transform t, Side side)
    {
        SetTarget(t, side, defaultDistance);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(Transform t, Side side, bool darkEffect)
    {
        SetTarget(t, side, defaultDistance, darkEffect);
    }
    
    //-------------------------------------------------------------------------------
    public void SetTarget(Vector3 position, Side side, float distance)
    {
        // Overloads without text pass null, which hides the bubble in the main overload and leaves
        // only the arrow and overlay.
        SetTarget(null, position, null, side, distance, defaultMaxWidth, defaultTextSize);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(Vector3 position, Side side, float distance, bool darkEffect)
    {
        SetTarget(null, position, null, side, distance, defaultMaxWidth, defaultTextSize, darkEffect);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(Transform transform, Side side, float distance)
    {
        SetTarget(null, Vector3.zero, transform, side, distance, defaultMaxWidth, defaultTextSize);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(Transform transform, Side side, float distance, bool darkEffect)
    {
        SetTarget(null, Vector3.zero, transform, side, distance, defaultMaxWidth, defaultTextSize, darkEffect);
    }

    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Vector3 position, Side side)
    {
        SetTarget(text, position, null, side, defaultDistance, defaultMaxWidth, defaultTextSize);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Vector3 position, Side side, bool darkEffect)
    {
        SetTarget(text, position, null, side, defaultDistance, defaultMaxWidth, defaultTextSize, darkEffect);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Transform transform, Side side)
    {
        SetTarget(text, Vector3.zero, transform, side, defaultDistance, defaultMaxWidth, defaultTextSize);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Transform transform, Side side, bool darkEffect)
    {
        SetTarget(text, Vector3.zero, transform, side, defaultDistance, defaultMaxWidth, defaultTextSize, darkEffect);
    }


    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Vector3 position, Side side, float distance, int maxWidth, int textSize)
    {
        SetTarget(text, position, null, side, distance, maxWidth, textSize, defaultSpeaker);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Vector3 position, Side side, float distance, int maxWidth, int textSize, bool darkEffect)
    {
        SetTarget(text, position, null, side, distance, maxWidth, textSize, defaultSpeaker, null, darkEffect);        
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Transform transform, Side side, float distance, int maxWidth, int textSize)
    {
        SetTarget(text, Vector3.zero, transform, side, distance, maxWidth, textSize, defaultSpeaker);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Transform transform, Side side, float distance, int maxWidth, int textSize, bool darkEffect)
    {
        SetTarget(text, Vector3.zero, transform, side, distance, maxWidth, textSize, defaultSpeaker, null, darkEffect);
    }

    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Vector3 position, Side side, float distance, int maxWidth, int textSize, Tutorial.Speakers speaker)
    {
        SetTarget(text, position, null, side, distance, maxWidth, textSize, speaker);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Vector3 position, Side side, float distance, int maxWidth, int textSize, Tutorial.Speakers speaker, bool darkEffect)
    {
        SetTarget(text, position, null, side, distance, maxWidth, textSize, speaker, null, darkEffect);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Transform transform, Side side, float distance, int maxWidth, int textSize, Tutorial.Speakers speaker)
    {
        SetTarget(text, Vector3.zero, transform, side, distance, maxWidth, textSize, speaker);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Transform transform, Side side, float distance, int maxWidth, int textSize, Tutorial.Speakers speaker, bool darkEffect)
    {
        SetTarget(text, Vector3.zero, transform, side, distance, maxWidth, textSize, speaker, null, darkEffect);
    }

    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Vector3 position, Transform t, Side side, float distance, int maxWidth, int textSize)
    {
        SetTarget(text, position, t, side, distance, maxWidth, textSize, defaultSpeaker);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Vector3 position, Transform t, Side side, float distance, int maxWidth, int textSize, bool darkEffect)
    {
        SetTarget(text, position, t, side, distance, maxWidth, textSize, defaultSpeaker, null, darkEffect);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Vector3 position, Transform t, Side side, float distance, int maxWidth, int textSize, Tutorial.Speakers speaker)
    {
        // Passes a null layer camera and leaves darkEffect at its default of true, so overloads
        // that take no darkEffect still request the dark overlay.
        SetTarget(text, position, t, side, distance, maxWidth, textSize, speaker, null);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Vector3 position, Transform t, Side side, float distance, int maxWidth, int textSize, Tutorial.Speakers speaker, bool darkEffect)
    {
        SetTarget(text, position, t, side, distance, maxWidth, textSize, speaker, null, darkEffect);
    }
    //-------------------------------------------------------------------------------
    public void SetTarget(string text, Vector3 position, Transform t, Side side, float distance, int maxWidth, int textSize, Tutorial.Speakers speaker, Camera layerCamera, bool darkEffect = true, object scndWindow = null)
    {
        // The appear animation replays only when the transform target changes, or when there is no
        // transform and the position differs. Re-targeting the same transform with new text
        // updates the text without replaying.
        var moved = _targetTransform != t || (t == null && _targetPosition != position);
        if (maxWidth <= 0) {
            maxWidth = defaultMaxWidth;
        }
        
        // Activates the tip first, because PlayAppearAnimation does nothing on an inactive object.
        Show(true);
        // Stops the tweens left from a previous call before the layout changes underneath them.
        StopAllAnimations();
        // Goes through the property, so the portrait sprite is reloaded only when the speaker
        // actually changes.
        this.speaker = speaker;
        _targetTransform = t;
        _secondWindow = scndWindow;
        // Restarts the second-window lookup at its fast interval for the new target.
        _secondWindowCheckDelay = 0.3f;
        _targetPosition = position;
        _side = side;
        _distance = distance;
        // Has to be stored before SetText, which reads _maxWidth to limit the wrap width.
        _maxWidth = maxWidth;

        UIUtil.SetFontSize(_label, textSize * 0.5714f);

        // Runs before RefreshLayout, which clamps the bubble using the back size that SetText
        // sets.
        SetText(text);

        _bubble.gameObject.SetActive(!string.IsNullOrEmpty(text));
        // The overlay appears only when it is requested, the current scene is not the game scene,
        // and the quality setting allows it.
        _blackBack.gameObject.SetActive(darkEffect && !Singleton.game.isGameScene && Singleton.quality.canCreateTutorialDarkEffect);

        // Used by RefreshLayout only for targets that are off the GUI layer when no Scene exists.
        _layerCamera = layerCamera;

        RefreshLayout();
        
        if (moved) {
            PlayAppearAnimation();
        }
    }

    /// <summary>
    /// Any speaker other than Kim gets the Maddox portrait, and the sprite is resized after each
    /// change.
    /// </summary>
    private Tutorial.Speakers speaker 
    {    
        get { return _speaker; }
        set{ 
            if( _speaker != value){
                _speaker = value;
                _speakerTexture.spriteName = _speaker == Tutorial.Speakers.Kim ? "TutorialHeadKim" : "TutorialHeadMaddox";
                UIUtil.ResizeToSpriteSize(_speakerTexture);
            }
        }
    }    

    protected void GetComponent<T>(out T component, string path) where T : Component
    {
        // Pre-set to null because a C# ref argument must be definitely assigned before the call.
        component = null;
        GetComponent(ref component, path);
    }

    //-------------------------------------------------------------------------------
	/// Use this for initialization
	private void Awake() 
    {
        _defaultText = Zenmetor.Localization.Strings.GetString("Tap Here");
        GetComponent(out _arrow, "Arrows");
        GetComponent(out _arrow1, "Arrows/Arrow1");
        GetComponent(out _back, "Bubble/Back");
        GetComponent(out _label, "Bubble/Label");
        GetComponent(out _speakerTexture, "Bubble/Speaker");
        // The bubble is the parent of Back, so moving _bubble also moves the back, label and
        // portrait together.
        _bubble = _back.cachedTransform.parent;

        GetComponent(out _blackBack, "BlackBack");
        GetComponent(out _backLeft, "BlackBack/left");
        GetComponent(out _backRight, "BlackBack/right");
        GetComponent(out _backUp, "BlackBack/up");
        GetComponent(out _backDown, "BlackBack/down");

        speaker = defaultSpeaker;
        // Sets the overlay's scale to the screen size, so a child scale of 1 spans the whole
        // screen and local positions run from -0.5 to 0.5.
        Util.SetScaleX(_blackBack, UIUtil.ScreenWidth());
        Util.SetScaleY(_blackBack, UIUtil.ScreenHeight());
        // Stays hidden until SetTarget enables it.
        _blackBack.gameObject.SetActive(false);
	}
    
    //-------------------------------------------------------------------------------
    public void Hide()
    {
        Show(false);
    }

    //-------------------------------------------------------------------------------
    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }
    
    //-------------------------------------------------------------------------------
    private void SetText(string text)
    {
        _label.text = text;        
        // Space reserved on the left of the bubble for the portrait plus 42 units of padding.
        var f = UIUtil.GetWidth(_speakerTexture) + 42f;
        var txtSize = UIUtil.GetTextSize(_label);
        var maxTextWidth = Mathf.Min(UIUtil.ScreenWidth() - textMarginR - 100f, _maxWidth);
        // For a 1024-wide screen with a 100-wide portrait: maxTextWidth = min(1024-60-100,
        // MaxValue) = 864, f = 142, and innerWidth = 864-60-142 = 662. A wider label is then
        // wrapped at 662.
        var innerWidth = maxTextWidth - textMarginR - f;
        if (txtSize.x > innerWidth) {
            _label.lineWidth = (int)(innerWidth);
        }

        // Measures again after wrapping, because wrapped lines change the height.
        txtSize = UIUtil.GetTextSize(_label);
        
        // Shrinks the font so the text height fits 220 units. A measured height of 440 halves the
        // font, and heights of 220 or less leave it unchanged.
        UIUtil.SetFontSize(_label, UIUtil.GetFontSize(_label) * Mathf.Min(1f, 220f/txtSize.y));
        
        // The back is as wide as the text plus the right margin and the portrait area, and always
        // 300 units high.
        UIUtil.SetSize(_back, txtSize.x + textMarginR + f, 300f);
        // Puts the portrait at the back's bottom-left corner, nudged right by 9828/f (about 69
        // when f is 142) and up by 17. The z of -1 draws it in front of the back.
        _speakerTexture.cachedTransform.localPosition = new Vector3(-UIUtil.GetWidth(_back) * 0.5f + UIUtil.GetWidth(_speakerTexture) * 0.5f + 9828f / f, 
                                                                    -UIUtil.GetHeight(_back) * 0.5f + UIUtil.GetHeight(_speakerTexture) * 0.5f + 17, 
                                                                    -1f);
        // Starts the label just past the portrait area reserved by f.
        Util.SetLocalX(_label.cachedTransform, -UIUtil.GetWidth(_back) * 0.5f + f);
    }

    //-------------------------------------------------------------------------------
    private void RefreshLayout()
    {
        //-------------------------------
        float rotationZ = 0;
        // The rotation also sets the push direction: Bottom gives shiftDown (0,-1) and puts the
        // tip below the target, Right gives (1,0), Top gives (0,1) and Left gives (-1,0).
        switch (_side)
        {
            case Side.Bottom:  rotationZ =   0f; break;
            case Side.Right:   rotationZ =  90f; break;
            case Side.Top:     rotationZ = 180f; break;
            case Side.Left:    rotationZ = 270f; break;

        }
        // True when the tip sits above or below the target; vertical extents are then used for
        // offsets.
        bool horisontally = _side == Side.Top || _side == Side.Bottom;
        float offset = _distance;

        //-------------------------------
        if (_targetTransform)
        {
            // A GUI-layer target is already in UI-camera space. Half its BoxCollider extent is
            // added, so the arrow starts at the collider edge: a distance of 20 with an 80-high
            // box on the Bottom side gives an offset of 60.
            if (_targetTransform.gameObject.layer == Const.LayerGui)
            {
                _targetPosition = _targetTransform.position;
                    
                // adjust horisontal position
                // Calculate the distance between the center of tip and the edge of the target = size of target collider:
                var box = _targetTransform.collider as BoxCollider;
                if (box != null)
                {                
                    offset += horisontally ? box.size.y / 2 : box.size.x / 2;
                }                
            }
            else if(Scene.Exists())
            {
                // Projects the target through the main scene camera to viewport coordinates, then
                // into UI-camera world space. The Vector2 cast drops the depth, which is then
                // chosen below.
                var worldPos = (Vector2)Singleton.nui.uiCamera.cachedCamera.ViewportToWorldPoint(Scene.MainCamera.WorldToViewportPoint(_targetTransform.position));

                // Define some depth value for UI camera to place UI without clipping:
                var z = Singleton.nui.hud != null ? Singleton.nui.hud.cachedTransform.position.z : 0;
                _targetPosition = new Vector3(worldPos.x, worldPos.y, z);
            }
            else if(_layerCamera)
            {
                var worldPos = (Vector2)Singleton.nui.uiCamera.cachedCamera.ViewportToWorldPoint(_layerCamera.WorldToViewportPoint(_targetTransform.position));
                var z = Singleton.nui.hud != null ? Singleton.nui.hud.cachedTransform.position.z : 0;
                _targetPosition = new Vector3(worldPos.x, worldPos.y, z);
            }
        }
        
        //-------------------------------
        var shiftDown =  -(Quaternion.Euler(0f, 0f, rotationZ) * new Vector3(0f, 1f, 0f));
        // Places the tip at the target, then moves it offset units along shiftDown and 50 units
        // toward the camera in parent space.
        transform.position = _targetPosition;
        transform.localPosition += shiftDown * offset;
        transform.localPosition += new Vector3(0f, 0f, -50f);

        // Rotates the arrow by the same angle, so its up axis, which the bobbing in Update uses,
        // turns with the side.
        _arrow.localEulerAngles = new Vector3(0, 0, rotationZ);
        
        //-------------------------------
        float halfW = UIUtil.GetWidth(_back);
        float halfH = UIUtil.GetHeight(_back);
        // Pushes the bubble's centre further out by half its extent along the push direction plus
        // bubbleOffset.
        var off = shiftDown * ((horisontally ? halfH / 2 : halfW / 2) + bubbleOffset);
        var targetLocalPosition = transform.localPosition; 
        float bubbleLimitX = UIUtil.ScreenWidth() * 0.5f - (halfW * 0.5f + screenOffset);
        float bubbleLimitY = UIUtil.ScreenHeight() * 0.5f - (halfH * 0.5f + screenOffset);
        // Clamps the bubble centre inside the screen, then converts it back to an offset from the
        // tip. For a 1024-wide screen and a 400-wide bubble, the limit is 512-230 = 282; a tip at
        // x 400 on the Right side gives 400+260, clamped to 282, so finalX is -118.
        var finalX = Mathf.Clamp(off.x + targetLocalPosition.x, -bubbleLimitX, bubbleLimitX) - targetLocalPosition.x;
        var finalY = Mathf.Clamp(off.y + targetLocalPosition.y, -bubbleLimitY, bubbleLimitY) - targetLocalPosition.y;
       _bubble.localPosition= new Vector3(finalX, finalY, off.z);

        //-------------------------------
        if (_blackBack != null)
        {
            // Recomputes only when the tip has moved. The overlay is counter-shifted by the tip's
            // local position, which keeps it fixed relative to the UI camera.
            if (!Mathf.Approximately(_blackBack.localPosition.x, -transform.localPosition.x) ||
                !Mathf.Approximately(_blackBack.localPosition.y, -transform.localPosition.y))
            {

                Util.SetLocalX(_blackBack, -transform.localPosition.x);
                Util.SetLocalY(_blackBack, -transform.localPosition.y);

                // The target rectangle in viewport fractions (min x, min y, max x, max y); the
                // default covers the whole screen.
                Vector4 coordinates = new Vector4(0, 0, 1, 1);

                var box1 = _targetTransform != null ? _targetTransform.collider as BoxCollider : null;
                if (box1 != null)
                {
                    // Box size divided by screen size turns into a viewport fraction. A 200-wide
                    // box at viewport x 0.5 on a 1000-wide screen gives x 0.4 and z 0.6.
                    var position = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(_targetTransform.position);
                    coordinates.x = position.x - box1.size.x / (2 * UIUtil.ScreenWidth());
                    coordinates.y = position.y - box1.size.y / (2 * UIUtil.ScreenHeight());
                    coordinates.z = coordinates.x + box1.size.x / UIUtil.ScreenWidth();
                    coordinates.w = coordinates.y + box1.size.y / UIUtil.ScreenHeight();

                    // Each piece is scaled to the width or height of the strip between one side of
                    // the target rectangle and the screen edge. With z 0.6, _backRight gets scale
                    // 0.4 at local x -0.3.
                    Util.SetScaleX(_backRight, 1 - coordinates.z); Util.SetScaleY(_backRight, 1);
                    Util.SetLocalX(_backRight, (1 - coordinates.z) / 2f - 0.5f); Util.SetLocalY(_backRight, 0);

                    Util.SetScaleX(_backLeft, coordinates.x); Util.SetScaleY(_backLeft, 1);
                    Util.SetLocalX(_backLeft, -(coordinates.x / 2f - 0.5f)); Util.SetLocalY(_backLeft, 0);

                    Util.SetScaleY(_backUp, 1 - coordinates.w); Util.SetScaleX(_backUp, 1);
                    Util.SetLocalY(_backUp, -((1 - coordinates.w) / 2f - 0.5f)); Util.SetLocalX(_backUp, 0);

                    Util.SetScaleY(_backDown, coordinates.y); Util.SetScaleX(_backDown, 1);
                    Util.SetLocalY(_backDown, (coordinates.y) / 2f - 0.5f); Util.SetLocalX(_backDown, 0);

                }
                else
                {
                    // Without a BoxCollider, all four pieces collapse to zero scale, and the
                    // shader keeps the full-screen rectangle.
                    Util.SetScale(_backRight, 0, 0, 0);
                    Util.SetScale(_backLeft, 0, 0, 0);
                    Util.SetScale(_backUp, 0, 0, 0);
                    Util.SetScale(_backDown, 0, 0, 0);
                }
                // The shader gets the target rectangle as _Vector and the second rectangle as
                // _Vector2. A string second window sends zeros here until the periodic lookup
                // below fills it.
                _blackBack.renderer.material.SetVector("_Vector", coordinates);
                _blackBack.renderer.material.SetVector("_Vector2", _secondWindow is Vector4?((Vector4)_secondWindow):new Vector4());
            }
        }
        
        //-------------------------------
        // every N seconds this load does GUI measurements and updates the background texture
        if (Util.DoRarely(this, "second_dark_effect", _secondWindowCheckDelay) && _secondWindow != null && ! (_secondWindow is Vector4)) {
            var rect = new Vector4(0, 0, 0, 0);
            var s = _secondWindow as string;
            // An empty name, or no active MissionsScreen, leaves the rectangle all zeros.
            if (s != string.Empty) {
                var missionscreen = Singleton.nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
                if (missionscreen != null)
                {
                    rect = missionscreen.GetMapIconWindowForClass(s);
                }
            }
            _blackBack.renderer.material.SetVector("_Vector2", rect);

            // Doubles the interval after each lookup, so a screen that opens late is still found
            // while the checks grow rarer.
            _secondWindowCheckDelay += _secondWindowCheckDelay;
            if (_secondWindowCheckDelay > 5f) {
                _secondWindowCheckDelay = 5f;
            }
        }
    }

    private void Update()
    {
        // stabilization with target motion
	    if (_targetTransform != null) {
            // Refreshes when the target's hasChanged flag is set, and every 0.25 s in any case as
            // a fallback.
            if (_targetTransform.hasChanged || Util.DoRarely(this, "TIPUP", 0.25f)) {
                RefreshLayout();
            }
        }
        
        // animate arrow location:
	    const float dist = 10;
	    const float period = 9f;

        // Moves between 0 and 10 units; sin(realTime·9) repeats every 2π/9, about 0.70 s.
        var shift = (Mathf.Sin(TimeControl.realTime * period) + 1) * 0.5f * dist;
        _arrow.localPosition = _arrow.up * shift;
    }
    
    //-------------------------------------------------------------------------------
    //-[ANIMATION]------------------------------------------------------------------
    //-------------------------------------------------------------------------------
    private void StopAllAnimations()
    { 
        // Skips null entries before calling Stop, then empties the list.
        _anims.ForEach(a => { if (a!=null) a.Stop(); });
        _anims.Clear();
    }

    //-------------------------------------------------------------------------------
    public void PlayAppearAnimation()
    {
        // Returns without adding tweens while the tip is inactive.
        if (!gameObject.activeSelf)
        {
            return;
        }
        StopAllAnimations();
        // With both arrows active, the same alpha and scale tweens go on each arrow, with a third
        // argument of 0 on the first arrow and 0.2 on the second. Otherwise only the first arrow
        // is tweened, starting from a scale of 2 instead of 7.
        if (_arrow2 != null && _arrow2.gameObject.activeSelf) {
            _anims.Add(_arrow1.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1, 0, 0.35f, Interpolators.EasingType.ExponentialOut));
            _anims.Add(_arrow2.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1, 0.2f, 0.35f, Interpolators.EasingType.ExponentialOut));
            _anims.Add(_arrow1.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(7, 7), Vector2.one, 0, 0.45f, Interpolators.EasingType.ExponentialOut));
            _anims.Add(_arrow2.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(7, 7), Vector2.one, 0.2f, 0.45f, Interpolators.EasingType.ExponentialOut));
        } else {
            _anims.Add(_arrow1.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(2, 2), Vector2.one, 0, 0.45f, Interpolators.EasingType.ExponentialOut));
            _anims.Add(_arrow1.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1, 0, 0.35f, Interpolators.EasingType.ExponentialOut));
        }
        // The back gets a linear alpha tween and a scale tween whose first vector is 0.001 wide by
        // 1 high.
        _anims.Add(_back.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1, 0, 0.1f, Interpolators.EasingType.Linear));
        _anims.Add(_back.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1), Vector2.one, 0, 0.2f, Interpolators.EasingType.Linear));
        
        _anims.Add(_label.gameObject.AddComponent<UIAnimationTypingText>().Setup((0.1f), (0.3f), Interpolators.EasingType.Linear));
        // Util.GetOrAddComponent is used for the distortion, while the other tweens go through
        // AddComponent on every call.
        _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_label.gameObject)).Setup((0.2f), (0.3f), Interpolators.EasingType.Linear));

        // Starts every tween only after the whole list is built.
        _anims.ForEach(a => a.Play());
    }

    public bool isArrowVisible
    {
        // Reads and sets only the first arrow's enabled flag; Update keeps moving the arrow
        // transform either way.
        get { return _arrow1.enabled; }
        set { _arrow1.enabled = value; }
    }

    /// <summary>
    /// Names where the tip sits relative to its target; RefreshLayout turns each value into a
    /// rotation and push direction.
    /// </summary>
    public enum Side
    {
        Top,
        Right,
        Bottom,
        Left
    }
}
