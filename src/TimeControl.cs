/*
 * Central clock that owns Unity's time scale. Pauses are tracked per reason in a static bit mask.
 * A bullet-time sequence fades the scale from a start value down to a slow value, holds it, then
 * fades to an end value. Update advances the bullet-time countdown in real time and records real
 * and game time deltas for other code. LateUpdate applies pending scale and fixed-timestep changes
 * to Unity's Time. Static state survives scene loads and is reset by Restart. Bullet time writes
 * the requested scale only while no pause is set.
 */
using UnityEngine;
using Zenmetor.SoundManager;

public class TimeControl : MonoBehaviour {
  public enum PauseTypes {
    Dialog = 1,
    Loading = 2,
    CutScene = 3,
    Misc = 4,
  }

  private const float bulletTimeDelay = 20f;
  /// <summary>
  /// Small but nonzero, so Update's division by Time.timeScale stays finite while paused.
  /// </summary>
  private const float PAUSE_TIME_SCALE = 0.001f;
  private const float minRangeForIdleEnemyForSlowMotion = 10f;

  private const float defaultBulletTimeDuration = 1.25f;
  private const float defaultBulletTimeFadeOutDuration = 0.5f;
  private const float defaultBulletTimeFadeInDuration = 0.25f;
  private const float bulletTimeDefaultTimeScale = 0.1f;
  private const float defaultTimeScale = 1f;
  private const bool defaultSounding = true;

  private static bool _updateScale = false;
  private static bool _updateFixedDeltaTime = false;
  private static int _pauseMask = 0;

  private float _bulletTimeTimeScale = bulletTimeDefaultTimeScale;
  private float _bulletTimeStartTimeScale = defaultTimeScale;
  private float _bulletTimeEndTimeScale = defaultTimeScale;
  private float _bulletTimeLeft = 0f;
  private float _bulletTimeDuration;
  private float _bulletTimeFadeOutDuration;
  private float _bulletTimeFadeInDuration;
  private ISoundEffect _slomoEnterEffect;

  private static float _timeScale = defaultTimeScale;
  /// <summary>
  /// A negative value means the timestep has not yet been read; the getter caches
  /// Time.fixedDeltaTime on first use.
  /// </summary>
  private static float _physicsFixedTimestep = -1f;

  public static void Pause(bool pause, PauseTypes type) {
    if (pause) {
      // Each type owns bit 1 << value. For example, pausing Dialog (bit 2) and Loading (bit 4)
      // gives mask 6, and unpausing Dialog leaves 4, so time stays paused.
      _pauseMask |= 1 << (int)type;
    } else {
      _pauseMask &= ~(1 << (int)type);
    }
    // Reapplied on every call, so unpausing resets the requested scale to 1 even if TimeScale had
    // set another value.
    Pause(_pauseMask > 0);
  }

  private static void Pause(bool pauseOrNot) {
    _timeScale = pauseOrNot ? PAUSE_TIME_SCALE : defaultTimeScale;
    _updateScale = true;
    _updateFixedDeltaTime = true;
  }

  public static bool IsPaused() {
    return _pauseMask > 0;
  }

  public static bool IsPaused(PauseTypes type) {
    return (_pauseMask & (1 << (int)type)) > 0;
  }

  public static void TimeScale(float scale) {
    _timeScale = scale;
    // Only the scale is marked; the fixed timestep is left unchanged.
    _updateScale = true;
  }

  public static float Scale {
    get { return _timeScale; }
  }

  public static float PhysicsFixedTimestep {
    get {
      float timestep;
      if (_physicsFixedTimestep >= 0f) {
        timestep = _physicsFixedTimestep;
      } else {
        timestep = Time.fixedDeltaTime;
        _physicsFixedTimestep = timestep;
      }
      return timestep;
    }

    set {
      _physicsFixedTimestep = value;
      _updateScale = true;
      _updateFixedDeltaTime = true;
    }
  }

  public static float realTime
  {
    get;
    private set;
  }

  public static float realTimeDelta
  {
    get;
    private set;
  }

  public static float gameTime
  {
    get;
    private set;
  }

  public static float gameTimeDelta
  {
    get;
    private set;
  }

  public static float unityTime
  {
    get { return Time.time; }
  }

  void LateUpdate() {
    if (_updateScale) {
      Time.timeScale = _timeScale;
      if (_updateFixedDeltaTime) {
        // While paused the physics step shrinks by the same factor as time; for example, 0.02
        // becomes 0.00002, so physics steps per real second stay the same as in unpaused play.
        Time.fixedDeltaTime = PhysicsFixedTimestep * (IsPaused() ? PAUSE_TIME_SCALE : defaultTimeScale);
        _updateFixedDeltaTime = false;
      }

      // The flag clears once Unity reports the requested scale; otherwise the scale is reapplied
      // next frame.
      if (Mathf.Abs(Time.timeScale - _timeScale) < 0.0001f) {
        _updateScale = false;
      }
    }
  }

  public bool IsBulletTime() {
    return _bulletTimeLeft > 0f;
  }

  void OnDestroy() {
    if (_slomoEnterEffect != null) {
      _slomoEnterEffect.Dispose();
    }
  }

  private void Update() {
    // Dividing the scaled delta by the scale recovers the real elapsed time; despite its name,
    // this value is a delta.
    float clampedTimeScale = Time.deltaTime / Time.timeScale;

    // The countdown freezes during any pause.
    if (_bulletTimeLeft > 0f && !IsPaused()) {
      _bulletTimeLeft -= clampedTimeScale;
      if (_bulletTimeLeft < 0f) {
        _bulletTimeLeft = 0f;
      }

      
      // Phases follow countdown order: fade-in, hold, fade-out. Example: duration 1.25, fade-in
      // 0.25 and fade-out 0.5 start the countdown at 2.0. Above 1.75 the scale fades in, and at
      // 1.875 fadeInRange is 0.5, giving the midpoint between the slow and start scales.
      if (_bulletTimeLeft > _bulletTimeDuration + _bulletTimeFadeOutDuration) {
        float fadeInRange = (_bulletTimeLeft - _bulletTimeDuration - _bulletTimeFadeOutDuration) / _bulletTimeFadeInDuration;
        TimeScale(Mathf.Lerp(_bulletTimeTimeScale, _bulletTimeStartTimeScale, fadeInRange));
      } else if (_bulletTimeLeft < _bulletTimeFadeOutDuration) {
        // fadeOutRange falls from 1 to 0, moving the scale from the slow value to the end value.
        float fadeOutRange = _bulletTimeLeft / _bulletTimeFadeOutDuration;
        TimeScale(Mathf.Lerp(_bulletTimeEndTimeScale, _bulletTimeTimeScale, fadeOutRange));
      } else {
        TimeScale(_bulletTimeTimeScale);
      }
    }

    realTimeDelta = clampedTimeScale;
    realTime += realTimeDelta;
    // Game time stops while any pause is set, and real time keeps running.
    gameTimeDelta = IsPaused() ? 0f : realTimeDelta;
    gameTime += gameTimeDelta;
  }

  public void RunBulletTime() {
    RunBulletTime(defaultBulletTimeDuration, bulletTimeDefaultTimeScale);
  }

  public void RunBulletTime(float duration) {
    RunBulletTime(duration, bulletTimeDefaultTimeScale);
  }

  public void RunBulletTime(float duration, float timeScale) {
    RunBulletTime(duration, timeScale, defaultBulletTimeFadeInDuration, defaultBulletTimeFadeOutDuration);
  }

  public void RunBulletTime(float duration, float timeScale, float fadeInDuration, float fadeOutDuration) {
    RunBulletTime(duration, timeScale, fadeInDuration, fadeOutDuration, _timeScale, defaultTimeScale, defaultSounding);
  }

  public void RunBulletTime(float duration, float timeScale, float fadeInDuration, float fadeOutDuration, bool playSound) {
    RunBulletTime(duration, timeScale, fadeInDuration, fadeOutDuration, _timeScale, defaultTimeScale, playSound);
  }

  public void RunBulletTime(float duration, float timeScale, float fadeInDuration, float fadeOutDuration, float startTimeScale, float endTimeScale, bool playSound) {
    // The sound plays only when entering bullet time, not when restarting a run already in
    // progress.
    if (playSound && !IsBulletTime()) {
      if (_slomoEnterEffect == null) {
        _slomoEnterEffect = SoundManager.Instance.GetEffect("slow_mo_simple");
      }
      _slomoEnterEffect.Play();
    }
    _bulletTimeDuration = duration;
    _bulletTimeFadeInDuration = fadeInDuration;
    _bulletTimeFadeOutDuration = fadeOutDuration;
    // Calling again restarts the full countdown, including a new fade-in.
    _bulletTimeLeft = _bulletTimeDuration + _bulletTimeFadeOutDuration + _bulletTimeFadeInDuration;
    _bulletTimeTimeScale = timeScale;
    // Through the shorter overloads this is the current requested scale, so the fade-in starts
    // from where time already is.
    _bulletTimeStartTimeScale = startTimeScale;
    _bulletTimeEndTimeScale = endTimeScale;
  }

  public void ModifyCurrentBulletTimeScale(float timeScale) {
    _bulletTimeTimeScale = timeScale;
  }

  public void StopBulletTime() {
    if (IsBulletTime()) {
      // Jumps to the start of the fade-out, so time eases back instead of snapping.
      _bulletTimeLeft = _bulletTimeFadeOutDuration;
    }
  }

  public void StopBulletTime(float endTimeScale) {
    _bulletTimeEndTimeScale = endTimeScale;
    StopBulletTime();
  }

  public void ThisIsMassEffect() {
  }

  private void OnLevelWasLoaded(int level) {
    Util.DoRarely(this, "bullet_time_delay", bulletTimeDelay);
  }

  public void ThisIsSparta(float distanceToEvent) {
    float newRange = Mathf.Pow(Mathf.Clamp01((distanceToEvent - 5f) / bulletTimeDelay), 0.75f);
    float newMinRange = minRangeForIdleEnemyForSlowMotion * (1f - newRange) + 5f * newRange;
  }

  public static void Restart() {
    // Clears the pending-update flag, so Unity's Time.timeScale itself stays as is until the next
    // TimeScale or Pause call.
    _updateScale = false;
    _timeScale = defaultTimeScale;
    _pauseMask = 0;
    _physicsFixedTimestep = -1f;
    realTime = 0f;
    gameTime = 0f;
  }
}
