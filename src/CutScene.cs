/*
 * Runs a cutscene from the CutSceneTrack components in its hierarchy, each filled with the
 * CutSceneCommand components beneath it. OnActivate gathers the valid tracks, then a coroutine
 * waits for loading, player and camera, optionally clears enemies and projectiles, stops the
 * player, begins every track and steps them each frame. When the tracks marked waitToFinish are
 * done it completes, either upward as OnTaskCompleted or directly through OnTaskPostCompleted,
 * which restores the HUD and camera.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class CutScene : MonoBehaviour {
	public bool RemoveAllEnemies = true;
	public bool RemoveAllEnemiesAfterwards;
	public bool completeTask = true;

	readonly List<CutSceneTrack> _tracks = new List<CutSceneTrack>();

	#region Lifecycle

	void OnActivate() {
		// If the player will pose, the scene is skipped and completed at once.
		if (Scene.Player.WillPose()) {
			Complete();
			return;
		}

		Util.DoForHierarchy(gameObject, false, node => {
			CutSceneTrack track = node.GetComponent<CutSceneTrack>();
			if (track != null) {
				Util.DoForHierarchy(node, false, commandNode => { TryAddCommand(commandNode, track); return false; });
				TryAddTrack(track);
			}
			return false;
		});

		StartCoroutine(CrUpdate());
	}

	IEnumerator CrUpdate() {
		while (Singleton.loader.IsLoading() || Scene.Player == null || Scene.Camera == null) {
			yield return null;
		}

		if (RemoveAllEnemies) {
			RemoveAll();
		}

		Scene.Player.Stop();

		_tracks.ForEach(track => { track.Begin(); });
		bool allFinished = false;
		while (!allFinished) {
			// Hiding the HUD on every frame keeps it hidden for the whole scene.
			HideHud(true);

			allFinished = true;
			// Walking backwards lets finished tracks be removed in place without skipping the next
			// one; tracks without waitToFinish keep stepping but never hold the loop open.
			for (int index = _tracks.Count - 1; index >= 0; --index) {
				if (!_tracks[index].Next()) {
					_tracks.RemoveAt(index);
				} else if (_tracks[index].waitToFinish) {
					allFinished = false;
				}
			}

			yield return null;
		}
		CutSceneCommandMoveCamera.CleanupInitialTrackData();

		Complete();
	}

	void Complete() {
		if (completeTask)
			SendMessageUpwards("OnTaskCompleted");
		else
			OnTaskPostCompleted();
	}

	#endregion

	/// <summary>
	/// Restores HUD and camera, lifts the cutscene pause and clears the boss name.
	/// </summary>
	void OnTaskPostCompleted() {
		HideHud(false);
		Scene.Camera.enabled = true;
		Scene.Camera.onEnableCurveSlopeFactor = 0.2f;
		TimeControl.Pause(false, TimeControl.PauseTypes.CutScene);
		if (Singleton.nui.hud != null) {
			Singleton.nui.hud.SetBossName(null);
		}

		if (RemoveAllEnemiesAfterwards) {
			RemoveAll();
		}
	}

	void RemoveAll() {
		foreach (Character character in Scene.Enemies) {
			Destroy(character.gameObject);
		}

		Util.FindObjectsOfType<AbstractProjectile>().ToList().ForEach(a => { Destroy(a.gameObject); });
	}

	void HideHud(bool hide) {
		HudScreen hud = Singleton.nui.hud;
		if (hud != null) {
			hud.Show(!hide, this);
		}
	}

	static void TryAddCommand(GameObject node, CutSceneTrack track) {
		CutSceneCommand command = node.GetComponent<CutSceneCommand>();
		if (command != null) {
			track.AddCommand(command);
		}
	}

	void TryAddTrack(CutSceneTrack track) {
		if (track.IsValid) {
			_tracks.Add(track);
		}
	}
}
