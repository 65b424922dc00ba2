/*
 * Teleports the player to this command's position and facing once, then ends.
 */
using UnityEngine;

public sealed class CutSceneCommandTransferPlayer : CutSceneCommand
{
  public override bool Next()
  {
    Scene.Player.TeleportTo(true, this.transform.position, this.transform.forward);
    return false;
  }
}
