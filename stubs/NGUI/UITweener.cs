// Stand-in for NGUI's UITweener: the base of the tweens. Each frame it moves its factor from 0 to 1 over duration
// (after delay), in game time or, when ignoreTimeScale is set, in real time; shapes it by method and animationCurve,
// hands it to the tween, and when a one-shot run ends it stops and calls onFinished.
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction { Reverse = -1, Forward = 1 }
}

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
    public enum Style { Once, Loop, PingPong }

    public delegate void OnFinished(UITweener tween);

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public AnimationCurve animationCurve = Linear();
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;
    public OnFinished onFinished;

    float mFactor;
    float mSign = 1f;
    bool mStarted;
    float mStartTime;

    public AnimationOrTween.Direction direction
    {
        get { return mSign < 0f ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward; }
    }

    static AnimationCurve Linear() { return new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f)); }

    void Update()
    {
        float now = ignoreTimeScale ? Time.realtimeSinceStartup : Time.time;
        if (!mStarted)
        {
            mStarted = true;
            mStartTime = now + delay;
        }
        if (now < mStartTime) return;

        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        mFactor += (duration > 0f ? delta / duration : 1f) * mSign;

        bool finished = false;
        if (style == Style.Loop)
        {
            if (mFactor > 1f || mFactor < 0f) mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f) { mFactor = 2f - mFactor; mSign = -mSign; }
            else if (mFactor < 0f) { mFactor = -mFactor; mSign = -mSign; }
        }
        else finished = mSign > 0f ? mFactor >= 1f : mFactor <= 0f;

        mFactor = Mathf.Clamp01(mFactor);
        Sample(mFactor, finished);
        if (finished)
        {
            enabled = false;
            if (onFinished != null) onFinished(this);
        }
    }

    // applies the tween at factor (0..1) shaped by the method and the curve
    public void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        if (method == Method.EaseIn) val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
        else if (method == Method.EaseOut) val = Mathf.Sin(0.5f * Mathf.PI * val);
        else if (method == Method.EaseInOut) val = val - Mathf.Sin(val * 2f * Mathf.PI) / (2f * Mathf.PI);
        if (animationCurve != null && animationCurve.length > 0) val = animationCurve.Evaluate(val);
        OnUpdate(val, isFinished);
    }

    // runs on from where it is, forward (towards 'to') or in reverse (towards 'from')
    public void Play(bool forward)
    {
        mSign = forward ? 1f : -1f;
        enabled = true;
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    // the tween of type T on go (added if missing), set for a fresh one-shot forward run
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.mStarted = false;
        comp.mFactor = 0f;
        comp.mSign = 1f;
        comp.duration = duration;
        comp.delay = 0f;
        comp.style = Style.Once;
        comp.method = Method.Linear;
        comp.animationCurve = Linear();
        comp.onFinished = null;
        comp.enabled = true;
        return comp;
    }

    // a run of no length ends at once, at its end value
    protected void FinishIfInstant()
    {
        if (duration > 0f) return;
        Sample(1f, true);
        enabled = false;
    }
}
