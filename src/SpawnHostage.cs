using UnityEngine;

// A place a hostage of a hostage mission is held at (the stage's KillEnemies spawns them there).
public class SpawnHostage : MonoBehaviour
{
}
