/*
 * Runs its commands in order as a queue. Begin starts the head, and each Next call advances it.
 * When the head returns false, Next ends and removes it and starts the following one.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class CutSceneTrack : MonoBehaviourExt
{
  public bool waitToFinish = true;

  private readonly List<CutSceneCommand> m_Commands = new List<CutSceneCommand>();

  public void AddCommand(CutSceneCommand command)
  {
    m_Commands.Add(command);
  }

  public bool IsValid
  {
    get
    {
      return m_Commands.Count > 0;
    }
  }

  /// <summary>
  /// Needs at least one command, so check IsValid first.
  /// </summary>
  public void Begin()
  {
    m_Commands[0].Begin();
  }

  public bool Next()
  {
    if (m_Commands[0].Next() == false)
    {
      m_Commands[0].End();
      m_Commands.RemoveAt(0);
      if (IsValid)
      {
        m_Commands[0].Begin();
      }
    }
    // False once every command has run, which tells the caller the track is done.
    return IsValid;
  }

  void OnTaskPostCompleted()
  {
    // Ends whichever command is still running.
    if (IsValid)
    {
      m_Commands[0].End();
    }
  }
}
