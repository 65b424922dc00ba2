/*
 * On OnActivate, waits initialDelay seconds, then broadcasts OnEffect down this hierarchy and
 * starts every child particle system with emission on.
 */
using UnityEngine;

public class Effect : MonoBehaviour {
	public float initialDelay;

	void OnActivate() {
		Invoke("Play", initialDelay);
	}

	void Play() {
		BroadcastMessage("OnEffect", SendMessageOptions.DontRequireReceiver);
		foreach (var particleSystem in GetComponentsInChildren<ParticleSystem>()) {
			particleSystem.enableEmission = true;
			particleSystem.Play();
		}
	}
}
