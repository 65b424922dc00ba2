using System;
using UnityEngine;

/// <summary>
/// Base animation class
/// </summary>
public abstract class UIAnimation : MonoBehaviour
{
    /// <summary>
    /// For managing animation in a programmatic fashion
    /// </summary>
    public string id;

    /// <summary>
    /// Toggles when to begin the animation effect
    /// </summary>
    public bool playOnStart = false;

    /// <summary>
    /// How long we should delay before we start the actual animation
    /// </summary>
    public float delayBeforeStart = 0f;

    /// <summary>
    /// How long we should delay after starting the animation
    /// </summary>
    public float delayAfterStart = 0f;

    /// <summary>
    /// Callback sent out when an animation finishes playing
    /// </summary>
    public Action onFinish;

    /// <summary>
    /// Sets how the animation eases
    /// </summary>
    public Interpolators.EasingType easingType;

    /// <summary>
    /// How long the animation is going to be played
    /// </summary>
    public float duration = 1f;

    /// <summary>
    /// Lets us know if we should destroy the component on animation finish
    /// </summary>
    public bool destroyOnFinish = true;

    /// <summary>
    /// A custom animation curve might help us out in defining how interpolation would work
    /// </summary>
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));

    /// <summary>
    /// If the animation has to be independent of the timescale, then set this to true
    /// </summary>
    public bool ignoreTimeScale = true;

    /// <summary>
    /// If the animation should play forward and then back to the start
    /// </summary>
    public bool pingPong = false;

    /// <summary>
    /// Looping an animation
    /// </summary>
    public bool looped = false;

    /// <summary>
    /// Specifies how many times should the animation loop if set as true - looped
    /// </summary>
    [NonSerialized]
    public int loopsCount = -1;

    private float _factor;
    private float _time;
    private float _delayBeforeStart;
    private float _delayAfterStart;
    private bool _isPlaying;
    private Interpolators.Interpolator _interpolator;
    private Interpolators.EasingType _easingTypeCached;

    /// <summary>
    /// Total time taken to complete the animation
    /// </summary>
    public float totalDuration { get { return delayBeforeStart + delayAfterStart + duration; } }

    /// <summary>
    /// Current factor of this animation
    /// </summary>
    public float factor { get { return _factor; } }

    /// <summary>
    /// Whether the animation is currently playing
    /// </summary>
    public bool isPlaying { get { return _isPlaying && enabled; } protected set { _isPlaying = enabled = value; } }

    /// <summary>
    /// Returns the current interpolation method calculator
    /// </summary>
    private Interpolators.Interpolator GetInterpolator()
    {
        // The cached interpolator is fetched again only when easingType has changed since the last
        // lookup.
        if (_interpolator == null || _easingTypeCached != easingType)
        {
            _interpolator = Interpolators.GetInterpolator(easingType);
            _easingTypeCached = easingType;
        }
        return _interpolator;
    }

    /// <summary>
    /// Shorthand method to set the fields essential for playing animation in one call
    /// </summary>
    public UIAnimation Setup(float delayAfterStart_, float duration_, Interpolators.EasingType easingType_ = Interpolators.EasingType.Linear)
    {
        delayAfterStart = delayAfterStart_;
        duration = duration_;
        easingType = easingType_;
        return this;
    }

    protected abstract void OnUpdate(float factor);

    /// <summary>
    /// In-built Unity Awake callback
    /// </summary>
    private void Awake()
    {
        // Keeps Update from running until Play enables the component.
        if (!playOnStart)
            enabled = false;
    }

    /// <summary>
    /// In-built Unity Start callback
    /// </summary>
    private void Start()
    {
        if (playOnStart)
            Play();
    }

    /// <summary>
    /// A negative loopsCount loops forever and a positive one counts down each wrap, so 3 gives
    /// four plays in total.
    /// </summary>
    public UIAnimation Play(int loopsCount)
    {
        this.loopsCount = loopsCount;
        looped = true;
        return Play();
    }

    /// <summary>
    /// Plays the animation. Sets up the initial values so that animation can occur.
    /// </summary>
    public UIAnimation Play()
    {
        if (isPlaying)
            return this;
        PlayImpl();
        return this;
    }

    /// <summary>
    /// Forcefully stops the currently running animation and starts playing from scratch
    /// </summary>
    public UIAnimation ForcePlay()
    {
        // Stop applies the end value and fires OnStop and onFinish before the restart.
        Stop();
        Play();
        return this;
    }

    private void PlayImpl()
    {
        // The setter also enables the component, so Update runs each frame.
        isPlaying = true;
        _time = 0;
        _delayBeforeStart = delayBeforeStart;
        _delayAfterStart = delayAfterStart;
        OnPlay();
        // Applies the first step at once, which also consumes this frame's delta.
        Update();
    }

    /// <summary>
    /// Stops the currently running animation
    /// </summary>
    public UIAnimation Stop()
    {
        // Checks the raw flag, so a paused animation can still be stopped and finished.
        if (_isPlaying)
            StopImpl();
        return this;
    }

    /// <summary>
    /// Pauses the currently running animation
    /// </summary>
    public void Pause()
    {
        isPlaying = false;
    }

    /// <summary>
    /// Resumes the currently paused animation
    /// </summary>
    public void Resume()
    {
        isPlaying = true;
    }

    private void StopImpl()
    {
        // Snaps to the end value. With pingPong, GetFactor(duration) folds back to time 0, which
        // is the start value.
        OnUpdate(GetFactor(duration));
        isPlaying = false;
        OnStop();
        if (onFinish != null)
            onFinish();
        if (destroyOnFinish)
            Destroy(this);
    }

    protected virtual void OnPlay()
    {
    }

    protected virtual void OnStop()
    {
    }

    /// <summary>
    /// Returns the current animation factor per time passed
    /// </summary>
    public float GetFactor(float time)
    {
        // Folds time into a triangle: with duration 1, times 0.25 and 0.75 both give 0.5, and time
        // 1 gives 0.
        if (pingPong)
            time = duration - Mathf.Abs(duration - 2 * time);
        // Time is clamped to 0..duration before easing. The curve then remaps the eased value and
        // is skipped when null.
        float val = GetInterpolator()(Mathf.Clamp(time, 0f, duration), 0, 1, duration);
        return animationCurve == null ? val : animationCurve.Evaluate(val);
    }

    /// <summary>
    /// Ingame Unity Update callback
    /// </summary>
    protected virtual void Update()
    {
        if (!isPlaying)
        {
            enabled = false;
            return;
        }

        // Dividing by timeScale recovers real time: deltaTime 0.01 at timeScale 0.5 gives 0.02.
        float deltaTime = ignoreTimeScale ? Time.deltaTime / Time.timeScale : Time.deltaTime;

        // Only the part of the delta beyond the remaining delay reaches the animation: 0.01 left
        // with delta 0.03 passes on 0.02.
        if (_delayBeforeStart > 0)
        {
            _delayBeforeStart -= deltaTime;
            deltaTime = _delayBeforeStart > 0 ? 0 : -_delayBeforeStart;
        }

        if (deltaTime > 0)
        {
            // While positive, this delay swallows the whole delta. Any overshoot below zero is
            // handed back just below.
            if (_delayAfterStart > 0)
            {
                _delayAfterStart -= deltaTime;
                deltaTime = 0;
            }

            if (_delayAfterStart < 0)
            {
                deltaTime -= _delayAfterStart;
                _delayAfterStart = 0;
            }

            _time += deltaTime;

            // A wrap takes the overshoot off the next gap: duration 1, delayAfterStart 0.2 and
            // time 1.05 give a 0.15 gap. delayBeforeStart is waited only once per Play.
            if (looped && loopsCount != 0 && _time > duration)
            {
                _delayAfterStart = delayAfterStart - (_time - duration);
                _time = 0;
                if (loopsCount > 0)
                    loopsCount--;
            }

            _factor = GetFactor(_time);
            OnUpdate(_factor);
        }

        // Reached only when no wrap happened, since a wrap resets _time to 0.
        if (_time > duration)
        {
            StopImpl();
            return;
        }
    }
}
