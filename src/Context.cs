using UnityEngine;

// Put on a collider that stands for another object of the level (a part of a building, of a car...): things that
// hit the collider (a blood splash) are about the referenced object.
public class Context : MonoBehaviour
{
	public GameObject Reference;
}
