/*
 * Shakes the scene camera with fixed parameters whenever this object receives OnEffect.
 */
using UnityEngine;

public class ShakeCamera : MonoBehaviour {
	void OnEffect() {
		Scene.Camera.Shake(2.0f, 0.3f, 5, 2);
	}
}
