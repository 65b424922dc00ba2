/*
 * Walks the scene's player using the shared move-character logic.
 */
using UnityEngine;

public sealed class CutSceneCommandMovePlayer : CutSceneCommandMoveCharacter
{
  protected override Character Character
  {
    get
    {
      return Scene.Player;
    }
  }
}
