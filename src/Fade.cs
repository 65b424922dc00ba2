/*
 * On OnEffect, fades the shared screen fader in (inOrOut true) or out over duration seconds in the
 * chosen color.
 */
using UnityEngine;

public class Fade : MonoBehaviour {
	public bool inOrOut = true;
	public float duration = 3.0f;
	public Color color = Color.white;

	void OnEffect() {
		if (inOrOut) {
			Singleton.nui.fader.FadeIn(duration, color);
		} else {
			Singleton.nui.fader.FadeOut(duration, color);
		}
	}
}
