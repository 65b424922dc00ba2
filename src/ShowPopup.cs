/*
 * Holds a mission popup type setting and accepts OnActivate without acting on it.
 */
using UnityEngine;

public class ShowPopup : MonoBehaviour {
	public enum MissionPopupType {
		SurvivalBetweenWaves,
	}
	public MissionPopupType PopupType;

	void Awake() {
	}

	void OnActivate() {
	}
}
