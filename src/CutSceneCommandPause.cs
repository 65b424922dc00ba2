/*
 * Sets or clears the cut-scene pause in a single call, then ends.
 */
using UnityEngine;

public sealed class CutSceneCommandPause : CutSceneCommand
{
  public bool Pause = true;

  public override bool Next()
  {
    TimeControl.Pause(Pause, TimeControl.PauseTypes.CutScene);
    return false;
  }
}
