/*
 * Base for cameras that temporarily replace the scene camera to frame a character. Init stores the
 * character and disables the scene camera. LateUpdate eases the field of view toward fov and
 * removes the component once the scene camera is re-enabled or the character is gone. Finish(time)
 * defers that removal through an RTMiniScript callback.
 */
using UnityEngine;

public abstract class CharacterCamera : MonoBehaviour {
  protected Camera _camera;
  protected Character _character;
  public float fov;

  protected void Init(Character character) {
    _character = character;
    _camera = GetComponent<Camera>();
    Scene.Camera.enabled = false;
  }

  virtual protected void LateUpdate() {
    if (Scene.Camera.enabled || _character == null) {
      // Destroy is deferred, so the rest of this method still runs this frame.
      Destroy(this);
    }
    float td = TimeControl.realTimeDelta;

    // Real-time easing: at 60 fps about a sixth of the remaining gap closes each frame.
    _camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, fov, td * 10f);
  }

  void OnDestroy() {
    if (Scene.Exists()) {
      Scene.Camera.enabled = true;
    }
  }

  public void Finish(float time) {
    gameObject.AddComponent<RTMiniScript>().Charge(time,
        null,
        null,
        null,
        s => Finish());
  }

  public virtual void Finish() {
    Destroy(this);
  }
}
