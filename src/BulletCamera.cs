/*
 * Runs a temporary slow-motion shot that follows a bullet. Init disables the scene camera and
 * starts bullet time for LifeTime real seconds. LateUpdate moves this camera from the start toward
 * the end position while it keeps looking at the end. OnDestroy restores the scene camera and
 * stops bullet time, and a static flag reports whether such a camera is active. Init must run
 * before the first LateUpdate, since it sets the path and the lifetime.
 */
using UnityEngine;

public class BulletCamera : MonoBehaviour {
  private const float LifeTime = 2.75f;
  private const float TimeScale = 0.25f;

  private const float FadeInTime = 0.25f;
  private const float FadeOutTime = 1.50f;

  private Camera _camera;

  private Vector3 _startPos;
  private Vector3 _endPos;

  private float _lifeTimeLeft;
  private static bool _isBulletCameraExists = false;

  public static bool isBulletCameraExists
  {
    get { return _isBulletCameraExists; }
  }

  public void Init(Vector3 startPos, Vector3 endPos) {
    _camera = GetComponent<Camera>();

    Scene.Camera.enabled = false;
    camera.fieldOfView = 50f;

    Singleton.timeControl.RunBulletTime(LifeTime, TimeScale, FadeInTime, FadeOutTime, true);
    
    _lifeTimeLeft = LifeTime;

    _startPos = startPos;
    _endPos = endPos;

    _isBulletCameraExists = true;
  }

  void LateUpdate() {
    // Counts unscaled real time, so the slow motion this camera starts does not lengthen the shot.
    _lifeTimeLeft -= TimeControl.realTimeDelta;
    if (_lifeTimeLeft <= 0f) {
      Destroy(this);
      return;
    }

    float t = Mathf.Clamp01(1f - _lifeTimeLeft / LifeTime);
    // The square root front-loads the motion; for example, t = 0.25 already covers half the path.
    transform.position = Vector3.Lerp(_startPos, _endPos, Mathf.Pow(t, 0.5f));
    // Adds an offset of up to 2 units backing away from the end along the path, growing as t^1.5.
    // The fade constants serve only as exponents here.
    transform.position += Vector3.Lerp(Vector3.zero, 2f * (_startPos - _endPos).normalized, Mathf.Pow(t, FadeOutTime));
    // Adds a lift of up to 2 units that grows as t^0.25, so most of the rise happens early.
    transform.position += Vector3.Lerp(Vector3.zero, 2f * Vector3.up, Mathf.Pow(t, FadeInTime));
    transform.rotation = Quaternion.LookRotation((_endPos - transform.position).normalized);
  }

  void OnDestroy() {
    _isBulletCameraExists = false;
    if (Scene.Exists()) {
      Scene.Camera.enabled = true;
      Scene.Camera.ResetOnEnableDamping();
    }
    Singleton.timeControl.StopBulletTime();
  }
}
