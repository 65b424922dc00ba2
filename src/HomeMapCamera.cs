/*
 * Moves the home map camera. Each frame it eases toward an anchor transform that the view can
 * swap, and it adds a smoothed offset that follows the current finger drag. With OnEnable
 * registering it as NGUI's generic event handler, it receives every press and drag. ProcessTouch
 * accumulates the total drag and a running mean of drag speed. On release, a fast and long enough
 * horizontal swipe raises onChangeTier with -1 or +1, and onPress reports both press and release.
 */
using System;
using UnityEngine;

public class HomeMapCamera : MonoBehaviour
{
    /// <summary>
    /// Total drag length, in the scaled touch units built in Awake, that a release must exceed
    /// before it can change tier.
    /// </summary>
    const float minDragToChangeTier = 50f;

    public Action<bool> onPress;
    public Action<int> onChangeTier;
    public float positionDamping = 10.0f;
    public float rotationDamping = 10.0f;
    public float shiftDamping = 10.0f;
    public float changeTierDragThreshold = 0.1f;
    public float maxDrag = 1f;
    public float dragSensitivity = 1f;
    public bool dragEnabled = true;
    private Transform _anchor;
    /// <summary>
    /// Per-axis factor applied to raw touch positions, so drag amounts and thresholds are compared
    /// in these scaled units.
    /// </summary>
    private Vector2 _screenPointToLocal;

    private float _lastTouchTime;
    private Vector2 _lastTouchPos;
    private float _dragTime;

    private Vector3 _shiftSmoothed;
    private Vector2 _dragSpeedMean;
    private int _dragSpeedN;
    private Vector2 _dragDelta;

    Vector3 _position;
    Quaternion _rotation;
    bool _temp;

    public PostProcessManager postProcessManager { get; private set; }


    void Awake()
    {
        _screenPointToLocal = new Vector2(UIUtil.PixelsToLocal(), UIUtil.PixelsToLocal());

        _position = transform.position;
        _rotation = transform.rotation;
        _anchor = transform;

        postProcessManager = GetComponentInChildren<PostProcessManager>();
        postProcessManager.enabled = Singleton.quality.PostEffects;
    }

    public void SetAnchor(Transform anchor)
    {
        _anchor = anchor;
    }

    void LateUpdate()
    {
        // _position and _rotation are smoothed copies that trail the anchor; the transform itself
        // is written from them at the end.
        _position = Vector3.Lerp(_position, _anchor.position, Time.deltaTime * positionDamping);
        _rotation = Quaternion.Lerp(_rotation, _anchor.rotation, Time.deltaTime * rotationDamping);

        // Example: a drag delta of (300, 0) with sensitivity 0.01 gives 3, which is clamped to
        // maxDrag 1. The camera then eases one unit along its left side, because the shift is
        // subtracted.
        float dragClampedX = Mathf.Clamp(_dragDelta.x * dragSensitivity, -maxDrag, maxDrag);
        float dragClampedY = Mathf.Clamp(_dragDelta.y * dragSensitivity, -maxDrag, maxDrag);
        var shiftTarget = transform.right * dragClampedX + transform.up * dragClampedY;
        _shiftSmoothed = Vector3.Lerp(_shiftSmoothed, shiftTarget, Time.deltaTime * shiftDamping);
        transform.position = _position - _shiftSmoothed;

        transform.rotation = _rotation;
    }

    public bool InMove()
    {
        // True until the smoothed position matches the anchor on all three axes within
        // Mathf.Approximately.
        return !Mathf.Approximately(_position.x, _anchor.position.x) ||
            !Mathf.Approximately(_position.y, _anchor.position.y) ||
            !Mathf.Approximately(_position.z, _anchor.position.z);
    }

    void OnEnable()
    {
        // Disabling this component releases the handler in OnDisable, which stops all press and
        // drag input along with the smoothing.
        UICamera.genericEventHandler = gameObject;
    }

    void OnDisable()
    {
        UICamera.genericEventHandler = null;
    }

    void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            ProcessTouch(true);
        }
        else
        {
            float dragSpeedMax = _dragDelta.magnitude / _dragTime;

            // Dragging right (positive mean x speed) asks for the previous tier (-1), dragging
            // left for the next one (+1). The tutorial blocks tier changes.
            if (Mathf.Abs(_dragSpeedMean.x) > changeTierDragThreshold && _dragDelta.magnitude > minDragToChangeTier && onChangeTier != null && !Tutorial.IsRunning())
                onChangeTier(_dragSpeedMean.x > 0 ? -1 : 1);

            // All drag state is reset after each release, so the shift target in LateUpdate
            // returns to zero and the view springs back.
            _dragSpeedMean = Vector2.zero;
            _dragSpeedN = 0;
            _dragDelta = Vector2.zero;
        }

        if (onPress != null)
            onPress(isPressed);
    }

    void OnDrag(Vector2 drag)
    {
        ProcessTouch(false);
    }

    void ProcessTouch(bool first)
    {
        var touch = UICamera.currentTouch;

        var pos = Vector2.Scale(touch.pos, _screenPointToLocal);
        float time = TimeControl.realTime;
        float dt = time - _lastTouchTime;

        // A new press, or any event while dragging is disabled, restarts the accumulators, so no
        // drag offset builds up.
        if (first || !dragEnabled)
        {
            _dragSpeedMean = Vector2.zero;
            _dragSpeedN = 0;
            _dragDelta = Vector2.zero;
            _dragTime = 0f;
            _temp = false;
        }
        else
        {
            var deltaPos = pos - _lastTouchPos;
            var currentSpeed = deltaPos / dt;
            // Incremental mean. For example, a mean of 100 over 1 sample plus a current speed of
            // 200 gives (100*1+200)/2 = 150 with N = 2.
            _dragSpeedMean = (_dragSpeedMean * _dragSpeedN + currentSpeed) / (_dragSpeedN + 1);
            _dragSpeedN++;

            _dragDelta += deltaPos;
            _dragTime += dt;
        }

        _lastTouchPos = pos;
        _lastTouchTime = time;
    }
}
