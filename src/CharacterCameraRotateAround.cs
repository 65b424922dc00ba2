/*
 * Orbits the main camera around a point at head height above a character and ends at this object's
 * own pose. Play captures the final offset and rotation from this transform. LateUpdate rotates
 * that offset by a yaw driven by rotationCurve, scales its length by the distance curve, and
 * blends the view toward the final rotation. Finish hands control back to the scene camera and
 * destroys this object.
 */
using UnityEngine;

public class CharacterCameraRotateAround : MonoBehaviour {
  public AnimationCurve rotationCurve;
  public AnimationCurve distance;

  public float duration;
  public float angle = 360;
  public float onEnableCurveSlopeFactor = 2;

  private float _time;

  private Camera _camera;
  private Transform _cameraTransform;
  private Character _character;
  private Vector3 _finalDir;
  private Quaternion _finalRot;
  private Vector3 _anchorPoint;

  void Awake() {
    // Stays idle until Play enables it; enabling triggers OnEnable, which restarts the timer.
    enabled = false;
  }

  public void Play(Character character) {
    _camera = Scene.MainCamera;
    _cameraTransform = _camera.transform;
    Scene.Camera.enabled = false;
    enabled = true;
    _character = character;
    // The orbit centre is 1.5 units above the character's position.
    _anchorPoint = character.transform.position + Vector3.up * 1.5f;
    _finalDir = transform.position - _anchorPoint;
    _finalRot = transform.rotation;
  }

  void OnEnable() {
    _time = 0.0f;
  }

  void LateUpdate() {
    float td = TimeControl.realTimeDelta;
    float t = Mathf.Clamp01(_time / duration);

    // With angle 360, a curve value of 0 gives a full turn and 1 gives none, so the curve reaching
    // 1 places the camera on the final direction.
    Quaternion r = Quaternion.Euler(0, angle * (1 - rotationCurve.Evaluate(t)), 0);
    Vector3 d = r * _finalDir;
    // The distance curve multiplies the length of the final offset.
    float newDistance = d.magnitude * distance.Evaluate(t);

    _cameraTransform.position = _anchorPoint + d.normalized * newDistance;
    // Blending by t moves from looking at the anchor to _finalRot * r, which equals _finalRot when
    // r is the identity.
    _cameraTransform.rotation = Quaternion.Lerp(
        Quaternion.LookRotation(_anchorPoint - _cameraTransform.position),
        _finalRot * r,
        t);

    _time += td;
    if (_time > duration) {
      Finish();
    }
  }

  public void Finish() {
    if (Scene.Exists()) {
      Scene.Camera.enabled = true;
      // Passes this object's slope factor to the scene camera as it regains control.
      Scene.Camera.onEnableCurveSlopeFactor = onEnableCurveSlopeFactor;
    }
    Destroy(gameObject);
  }
}
