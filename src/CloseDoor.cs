/*
 * Closes the assigned manual door when this object receives OnActivate.
 */
using UnityEngine;

public class CloseDoor : MonoBehaviour {
	public ManualDoor door;

	void OnActivate() {
		door.Close();
	}
}
