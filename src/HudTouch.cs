/*
 * Turns touches on two screen zones into camera rotation, cover actions and point-shooting taps.
 * Awake sizes the zones' box colliders from the screen size and settings, and resizes them again
 * whenever the screen size changes. UpdateSetup also applies the swipe setting. Right-zone taps
 * and swipes, and holding the right zone under hold-to-cover, move the registered player in and
 * out of cover. While pointShootingMode is on, presses on either zone are passed through
 * OnShootingPointTouch instead, and those cover actions are suppressed.
 */
using System;

using UnityEngine;

public sealed class HudTouch : HudComponent {
    
    private HudTouchZone _leftTouchZone;
    private HudTouchZone _rightTouchZone;
    
    /// <summary>
    /// When true, taps, swipes and hold-to-cover stop driving cover, and presses report their
    /// screen position through OnShootingPointTouch.
    /// </summary>
    public bool pointShootingMode { get; set; }

    private void Awake() {
        _leftTouchZone = transform.Find("Left/LeftTouchZone").GetComponent<HudTouchZone>();
        _rightTouchZone = transform.Find("Right/RightTouchZone").GetComponent<HudTouchZone>();

        _rightTouchZone.onTap += OnRightZoneTap;
        _rightTouchZone.onPress += OnAnyZonePress;
        _rightTouchZone.onSwipe += OnRightZoneSwipe;
        
        _leftTouchZone.onPress += OnAnyZonePress;

        UpdateTouchZones();
        
        Singleton.nui.windowManager.onScreenSizeChanged += UpdateTouchZones;
        
        UpdateSetup();
        
        pointShootingMode = false;
    }
    
    public bool IsPlayerLookingAround()
    {
        return _leftTouchZone.IsPressed();
    }
    public bool IsPlayerAiming()
    {
        return _rightTouchZone.IsPressed();
    }

    public Vector2 GetPlayerMovementInput()
    {
        return Vector2.zero;
    }
    
    /// <summary>
    /// Consumes the accumulated drag: each call resets the deltas it read, so a call made right
    /// after another returns only new movement. The left zone adds to the turn only under two-zone
    /// controls, and the sum is flipped on y when the axis is inverted.
    /// </summary>
    public Vector2 GetCameraRotationDeltaAndReset()
    {
        Vector2 delta = _rightTouchZone.GetDelta();
        _rightTouchZone.ResetDelta();

        if (Singleton.settings.TwoZonesControls) {
            delta += _leftTouchZone.GetDelta();
            _leftTouchZone.ResetDelta();
        }
        
        if (Singleton.settings.InvertYAxis) {
            delta.y = -delta.y;    
        }

        return delta;
    }

    public bool IsRightZonePressed()
    {
        return _rightTouchZone.IsPressed();
    }
    
    public bool IsLeftZonePressed()
    {
        return _leftTouchZone.IsPressed();
    }
    
    public bool isRightZoneEnabled {
        get {
            return _rightTouchZone.gameObject.activeSelf;
        }
        set {
            _rightTouchZone.gameObject.SetActive(value);
        }
    }

    public bool isLeftZoneEnabled {
        get {
            return _leftTouchZone.gameObject.activeSelf;
        }
        set {
            _leftTouchZone.gameObject.SetActive(value);
        }
    }

    public Vector2 GetRightZonePressPos()
    {
        return _rightTouchZone.GetPressPos();
    }
    
    /// <summary>
    /// Receives the touch position of each press on either zone while in point-shooting mode. A
    /// null value means no listener.
    /// </summary>
    public System.Action<Vector2> OnShootingPointTouch = null;

    private void OnRightZoneTap() {
        if (Singleton.settings.TapToCover && _player != null && !pointShootingMode) {
            _player.TryCoverInOut();
        }
    }

    private void OnAnyZonePress(bool isPressed) {
        if (pointShootingMode && isPressed && OnShootingPointTouch != null) {
            OnShootingPointTouch(UICamera.currentTouch.pos);
        }
    }

    private void OnRightZoneSwipe(Vector2 swipeDelta) {
        if (_player == null) return;
        if (pointShootingMode) return;
        
        // The x part of the unit swipe vector is the cosine of its angle to the horizontal, and
        // beyond ±0.6 (about 53°) the swipe counts as sideways. Example: a swipe of (4,3) gives
        // 0.8 and covers right, while (3,4) gives exactly 0.6 and does nothing.
        var dot = swipeDelta.normalized.x;        
        if (dot > 0.6f) {
            _player.CoverRight();
        }
        else if (dot < -0.6f)
        {
            _player.CoverLeft();
        }
    }

    /// <summary>
    /// Passing true moves the player into cover when it is out or leaving cover. Passing false
    /// moves it out when it is in or entering cover. Any other state is left alone.
    /// </summary>
    private void SwitchCoverState(bool cover) {
        if (_player != null) {
            if (!cover && (_player.IsCoveredIn() || _player.IsCoveringIn())) {
                _player.TryCoverOut();
            }
            else if (cover && (_player.IsCoveredOut() || _player.IsCoveringOut())) {
                _player.TryCoverIn();
            }
        }
    }

    public void UpdateSetup() {
        _rightTouchZone.IsSwipeAvailable = Singleton.settings.SwipeToChangeCover;

        UpdateTouchZones();
    }

    private void UpdateTouchZones() {
        var screenWidth = UIUtil.ScreenWidth();
        var screenHeight = UIUtil.ScreenHeight();

        // Two-zone controls split the width evenly; otherwise the right zone spans the full width
        // and the left collider gets zero width. Example: a 1920-wide screen gives 960 each, with
        // centres at -480 and +480, so the right collider extends left from its transform and the
        // left one extends right.
        float rightTouchZoneWidthPercent;

        if (Singleton.settings.TwoZonesControls) {
            rightTouchZoneWidthPercent = 0.5f;
        }
        else {
            rightTouchZoneWidthPercent = 1f;
        }

        var rightTouchZoneWidth = screenWidth * rightTouchZoneWidthPercent;
        var leftTouchZoneWidth = screenWidth * (1f - rightTouchZoneWidthPercent);

        ((_rightTouchZone.collider as BoxCollider)).center = new Vector3(-rightTouchZoneWidth / 2, 0, 0);
        ((_rightTouchZone.collider as BoxCollider)).size = new Vector3(rightTouchZoneWidth, screenHeight, 0);
        
        ((_leftTouchZone.collider as BoxCollider)).center = new Vector3( leftTouchZoneWidth / 2,  0, 0);
        ((_leftTouchZone.collider as BoxCollider)).size = new Vector3(leftTouchZoneWidth, screenHeight, 0);
    }

    private void Update() {
        if (Singleton.settings.HoldToCover && !pointShootingMode) {
            // Checked every frame. Holding the right zone passes false and leaves cover; releasing
            // it passes true and returns to cover.
            SwitchCoverState(!_rightTouchZone.IsPressed());
        }
    }

    /// <summary>
    /// Unhooks the screen-size handler only while the singleton still exists.
    /// </summary>
    private void OnDestroy() {
        if (Singleton.Exists()) {
            Singleton.nui.windowManager.onScreenSizeChanged -= UpdateTouchZones;
        }
    }
}
