/*
 * Disables the scene camera component on Begin, then places the camera at this command's position
 * and rotation once and ends.
 */
using UnityEngine;

public sealed class CutSceneCommandTransferCamera : CutSceneCommand
{
  public override void Begin()
  {
    base.Begin();
    Scene.Camera.enabled = false;
  }

  public override bool Next()
  {
    Scene.Camera.transform.position = this.transform.position;
    Scene.Camera.transform.rotation = this.transform.rotation;
    return false;
  }
}
