/*
 * Opens or closes the assigned door once, then ends by returning false; a missing door just ends
 * the command.
 */
using UnityEngine;

public sealed class CutSceneCommandOpenDoor : CutSceneCommand
{
    public ManualDoor Door;
    public bool Open = true;

  public override bool Next()
  {
    if (this.Door != null)
    {
        if (this.Open)
        {
            this.Door.Open();
        }
        else
        {
            this.Door.Close();
        }
    }
    return false;
  }
}
