/*
 * Destroys the referenced GameObject when this object receives OnActivate.
 */
using UnityEngine;

public class DestroyObject : MonoBehaviour {
	public GameObject what;

	void Awake() {
	}

	void OnActivate() {
		Destroy(what);
	}
}
