/*
 * Activates the referenced object on OnActivate and, when liveSpan is non-negative, destroys it
 * after that many seconds.
 */
using UnityEngine;

public class ShowObject : MonoBehaviour {
	public GameObject what;
	public float liveSpan = -1.0f;

	void Awake() {
	}

	void OnActivate() {
		what.SetActive(true);

		if (liveSpan >= 0) {
			Destroy(what, liveSpan);
		}
	}
}
