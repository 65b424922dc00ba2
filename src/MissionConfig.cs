/*
 * Holds mission settings for spawning statics and a maxUnits value defaulting to -1; its
 * OnActivate does nothing.
 */
using UnityEngine;

public class MissionConfig : MonoBehaviour 
{ 
  public bool spawnStatics = true;
  public int maxUnits = -1;

  private void OnActivate()
  {
  }
}
