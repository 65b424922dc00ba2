/*
 * Opens the assigned manual door when this object receives OnActivate.
 */
using UnityEngine;

public class OpenDoor : MonoBehaviour {
	public ManualDoor door;

	void OnActivate() {
		door.Open();
	}
}
