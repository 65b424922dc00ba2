/*
 * Turns NGUI press and drag callbacks on this object into gestures: taps, static holds, swipes, a
 * filtered drag delta and a virtual stick vector. OnPress(true) and each OnDrag feed ProcessTouch,
 * which scales the pointer position to local units, keeps per-slot last positions and updates the
 * tap, hold and swipe state. Releasing decides tap and swipe and then resets that state. Update
 * polls for the static hold, and a consumer reads GetDelta and clears it with ResetDelta.
 */
using System;
using UnityEngine;

public class HudTouchZone : MonoBehaviour
{
    public enum KeyboardType
    {
        None = 0,
        WASD,
        Arrows
    }

    private const float MinDragSpeedToBeSwipe = 4000f;
    private const float MinSwipedTimeFractionToBeSwipe = 0.7f;
    /// <summary>
    /// Squared distances avoid a square root, so 12 times 12 means 12 local units.
    /// </summary>
    private const float MaxSqrMagnitudeToLookLikeTap = 12 * 12;
    private const float MaxPressDurationToLookLikeTap = 0.35f;
    private const float MaxSqrMagnitudeToLookLikeStaticHold = 12 * 12;
    private const float PressDurationToRecognizeStaticHold = 0.2f;
    /// <summary>
    /// Stick travel radius in local units; drags longer than this give a unit-length stick vector.
    /// </summary>
    private const float stickMoveRadius = 16f;

    public KeyboardType keyboardType = KeyboardType.None;

    public System.Action onTap;
    public System.Action<bool> onPress;
    public System.Action onStaticHold;
    public System.Action<Vector2> onSwipe;

    public bool isDynamicStick = true;
    public bool IsSwipeAvailable = true;

    Vector2 _totalDelta = Vector2.zero;
    float _pressTime;

    /// <summary>
    /// Indexed by GetInternalFingerId, so all positive touch IDs share slot 1.
    /// </summary>
    Vector2[] _pressPos = new Vector2[2];

    Vector2[] _lastPos = new Vector2[2];
    float[] _lastPosTime = new float[2];
    bool _isTapping;
    float _swipedTime;

    Vector2 _delta = Vector2.zero;

    Vector2 _screenPointToLocal;

    bool _isStaticHold = true;
    Transform _stickSprite;
    Vector2 _stickVector = Vector2.one;
    Vector3 _stickBasePosition = Vector3.zero;
    /// <summary>
    /// Weight given to new drag movement. It restarts at the settings' start value on each press
    /// and approaches 1 while dragging.
    /// </summary>
    float _dragFilterCoeff;

    bool _keyboardActive = false;
    bool _pointerActive = false;

    bool _visible = true;

    public bool IsPressed()
    {
        return _pointerActive || _keyboardActive;
    }

    public bool Visible
    {
        get
        {
            return _visible;
        }
        set
        {
            _visible = value;
            UpdateStickVisibility();
        }
    }

    public Vector2 GetDelta()
    {
        return _delta;
    }

    public void ResetDelta()
    {
        _delta = Vector2.zero;
    }

    public Vector2 GetTotalDelta()
    {
        return _totalDelta;
    }

    /// <summary>
    /// Duration is 0 when nothing is pressed, which keeps the static-hold and swipe checks from
    /// firing.
    /// </summary>
    public float GetPressDuration()
    {
        return IsPressed() ? (TimeControl.realTime - _pressTime) : 0.0f;
    }

    public Vector2 GetPressPos()
    {
        return _pressPos[0];
    }

    public Vector2 GetNormalizedStickVector()
    {
        return _stickVector;
    }

    /// <summary>
    /// The setter keeps stick visibility in step with the pointer state.
    /// </summary>
    bool pointerActive
    {
        get
        {
            return _pointerActive;
        }
        set
        {
            _pointerActive = value;
            UpdateStickVisibility();
        }
    }

    int GetInternalFingerId(int id)
    {
        // Example: IDs -1 and 0 map to slot 0, and ID 3 maps to slot 1.
        return id <= 0 ? 0 : 1;
    }

    private void Awake()
    {
        _pressPos[0] = Vector2.zero;
        _pressPos[1] = Vector2.zero;

        _lastPos[0] = Vector2.zero;
        _lastPos[1] = Vector2.zero;
        _lastPosTime[0] = 0f;
        _lastPosTime[1] = 0f;

        // Touch positions arrive in pixels. Scaling by this factor puts them in the same local
        // units as the thresholds and the stick radius.
        _screenPointToLocal = new Vector2(UIUtil.PixelsToLocal(), UIUtil.PixelsToLocal());

        GameObject stickGO = Util.QuickFindChild(this, "StickSprite");
        if ((bool)stickGO)
        {
            _stickSprite = stickGO.transform;
            _stickBasePosition = _stickSprite.localPosition;
        }
    }

    private void ProcessTouch(bool isFirst)
    {
        UICamera.MouseOrTouch touch = UICamera.currentTouch;
        Vector2 originalPos = touch.pos;
        Vector2 pos = Vector2.Scale(originalPos, _screenPointToLocal);

        int currentTouchId = UICamera.currentTouchID;
        int fingerId = GetInternalFingerId(currentTouchId);

        float curTime = TimeControl.realTime;
        float dt = curTime - _lastPosTime[fingerId];

        float pressDuration = GetPressDuration();

        if (isFirst)
        {
            // Press time is kept when a pointer is already down, so a second press doesn't restart
            // the duration.
            if (!pointerActive)
            {
                _pressTime = curTime;
            }
            if (isDynamicStick && _stickSprite)
            {
                // A dynamic stick re-centers where the press lands.
                _stickBasePosition = new Vector3(pos.x, pos.y, _stickBasePosition.z);
            }
            _dragFilterCoeff = Singleton.settings.DragFilterStart;
            _delta = Vector2.zero;
            _pressPos[fingerId] = pos;
            _totalDelta = Vector2.zero;
            _swipedTime = 0f;
            _isTapping = true;
            _isStaticHold = true;
            pointerActive = true;
        }
        else
        {
            _totalDelta = pos - _pressPos[fingerId];
            Vector2 currentDelta = pos - _lastPos[fingerId];

            // Squared speed is compared to 4000 squared. Example: 50 units in 0.01 s is 5000 per
            // second, which counts as a swipe sample and adds its dt to _swipedTime. A zero dt
            // gives infinity or NaN here, which the dt > 0 test excludes.
            float curDragSpeedSqr = currentDelta.sqrMagnitude / (dt * dt);
            bool isCurrentDeltaSwipe = IsSwipeAvailable && dt > 0f && (curDragSpeedSqr > (MinDragSpeedToBeSwipe * MinDragSpeedToBeSwipe));
            if (isCurrentDeltaSwipe)
            {
                _swipedTime += dt;
            }

            if (_isTapping)
            {
                // Once any sample breaks the 12-unit or 0.35 s limit, tapping stays false for the
                // rest of this press.
                _isTapping = (_totalDelta.sqrMagnitude < MaxSqrMagnitudeToLookLikeTap) && (pressDuration < MaxPressDurationToLookLikeTap);
            }

            if (_isStaticHold)
            {
                _isStaticHold = _totalDelta.sqrMagnitude < MaxSqrMagnitudeToLookLikeStaticHold;
            }

            if (!isCurrentDeltaSwipe || !Singleton.settings.SwipeBlocksInput)
            {
                // Swipe-speed samples are left out of the delta only when the settings say swipes
                // block input.
                _delta += currentDelta * _dragFilterCoeff;
            }
            // With a start of 0 and damping 0.5, successive samples are weighted 0, 0.5, then
            // 0.75, so the first jitter of a press is damped.
            _dragFilterCoeff = Mathf.Lerp(_dragFilterCoeff, 1.0f, Singleton.settings.DragFilterDamping);
        }

        _lastPos[fingerId] = pos;
        _lastPosTime[fingerId] = curTime;

        UpdateStick();
    }

    private void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            ProcessTouch(true);
        }
        else
        {
            if (_isTapping)
            {
                // Duration is checked again at release because the last drag sample may be older
                // than the release itself.
                if (onTap != null && GetPressDuration() < MaxPressDurationToLookLikeTap)
                    onTap.Invoke();

                _isTapping = false;
            }

            // Read before pointerActive is cleared, since the duration drops to 0 afterwards.
            float pressDuration = GetPressDuration();
            // Example: a 0.2 s press with 0.15 s at swipe speed spends 0.75 of its time swiping,
            // above 0.7, so onSwipe receives the total delta.
            bool isSwiped = (pressDuration > 0f) && ((_swipedTime / pressDuration) > MinSwipedTimeFractionToBeSwipe);
            if (isSwiped)
            {
                if (onSwipe != null)
                    onSwipe.Invoke(_totalDelta);
            }

            _dragFilterCoeff = 0.0f;

            if (_stickSprite)
            {
                _stickSprite.localPosition = _stickBasePosition;
            }
            _totalDelta = Vector2.zero;
            pointerActive = false;
            ResetDelta();
        }

        // Listeners hear press and release only after this object's state is updated.
        if (onPress != null)
            onPress.Invoke(isPressed);
    }

    private void OnDrag(Vector2 delta)
    {
        ProcessTouch(false);
    }

    private void OnDisable()
    {
        _pointerActive = false;
        ResetDelta();
    }

    private void Update()
    {
        UpdateStaticHold();
    }

    private void UpdateStaticHold()
    {
        // Fires once per press, after 0.2 s without moving 12 units. ProcessTouch re-arms it on
        // each new press.
        if (_isStaticHold && GetPressDuration() > PressDurationToRecognizeStaticHold)
        {
            if (onStaticHold != null)
                onStaticHold.Invoke();

            _isStaticHold = false;
        }
    }

    private void UpdateStick()
    {
        if (_stickSprite == null)
        {
            return;
        }

        float magnitude = _totalDelta.magnitude;
        Vector3 normalizedDelta = _totalDelta.normalized;

        // Example: a total delta of (8, 0) gives stick (0.5, 0) and puts the sprite 8 units right
        // of base. A delta of (32, 0) clamps to (1, 0) and 16 units.
        if (magnitude > stickMoveRadius)
        {
            _stickVector = normalizedDelta;
        }
        else
        {
            _stickVector.x = normalizedDelta.x * magnitude / stickMoveRadius;
            _stickVector.y = normalizedDelta.y * magnitude / stickMoveRadius;
        }

        Vector3 stickNewPos = new Vector3();
        stickNewPos.x = _stickBasePosition.x + _stickVector.x * stickMoveRadius;
        stickNewPos.y = _stickBasePosition.y + _stickVector.y * stickMoveRadius;
        stickNewPos.z = _stickBasePosition.z;

        _stickSprite.localPosition = stickNewPos;
    }

    private void UpdateStickVisibility()
    {
        if (_stickSprite == null)
        {
            return;
        }

        bool stickVisibility = false;
        // A dynamic stick shows only while pressed; a fixed one shows whenever Visible is set.
        if (isDynamicStick)
        {
            stickVisibility = Visible && pointerActive;
        }
        else
        {
            stickVisibility = Visible;
        }
        _stickSprite.renderer.enabled = stickVisibility;
    }
}
