/*
 * Makes the scene camera follow a character. Each frame it eases the camera toward a point given
 * in the character's local space and turns it to face a second local point. Run adds and
 * configures the component on the scene camera's object.
 */
using UnityEngine;

public class CharacterCameraLookAt : CharacterCamera {
  public float posDamping = 5.0f;
  public float rotationDamping = 5.0f;
  public Vector3 posLocal;
  public Vector3 lookAtLocal;

  override protected void LateUpdate() {
    base.LateUpdate();

    float td = TimeControl.realTimeDelta;

    // Both points are local to the character, so the shot turns with it.
    Vector3 pos = _character.transform.TransformPoint(posLocal);
    Quaternion rot = Quaternion.LookRotation(_character.transform.TransformPoint(lookAtLocal) - pos);

    // Damping multiplied by the real delta gives smoothing that bullet time does not slow down.
    transform.position = Vector3.Lerp(transform.position, pos, td * posDamping);
    transform.rotation = Quaternion.Lerp(transform.rotation, rot, td * rotationDamping);

    // Repeats the base class's field-of-view easing, so fov converges twice as fast per frame.
    _camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, fov, td * 10f);
  }

  public static CharacterCameraLookAt Run(Character character, Vector3 posLocal, Vector3 lookAtLocal, float fov) {
    if (character != null) {
      CharacterCameraLookAt instance = Scene.Camera.gameObject.AddComponent<CharacterCameraLookAt>();
      instance.Init(character);
      instance.posLocal = posLocal;
      instance.lookAtLocal = lookAtLocal;
      instance.fov = fov;
      return instance;
    }

    // A null character adds nothing and returns null.
    return null;
  }
}
