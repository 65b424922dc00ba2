/*
 * Base for commands that walk a character, supplied by the subclass, to the point
 * Util.SamplePosition gives for this command's position, at Speed. The command lasts while the
 * character moves and stops it on End; with no character it ends on its first call.
 */
using UnityEngine;

public abstract class CutSceneCommandMoveCharacter : CutSceneCommand
{
  protected abstract Character Character { get; }
  public float Speed = 3;

  private Character m_Character;

  public override void Begin()
  {
    m_Character = Character;
    if (m_Character != null)
    {
      m_Character.MoveTo(Util.SamplePosition(transform.position), Speed);
    }
  }

  public override void End()
  {
    base.End();
    if (m_Character != null)
    {
      m_Character.Stop();
    }
  }

  public override bool Next()
  {
    if (m_Character == null)
    {
      return false;
    }
    return m_Character.IsMoving();
  }
}
