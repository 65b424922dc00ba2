using UnityEngine;

/// <summary>
/// Cut scene step: Begin once, Next repeatedly until it returns false, then End.
/// </summary>
public abstract class CutSceneCommand:MonoBehaviourExt
{ 
  public virtual void Begin()
  {
  }

	// return if has not yet ended
  public abstract bool Next();

  public virtual void End()
  {
  }
}
