/*
 * Base for actions whose Play runs at cutscene Begin, on an OnEffect message, or on OnActivate
 * only when no CutSceneTrack or Effect parent will trigger it instead.
 */
using UnityEngine;

public abstract class UniversalAction : CutSceneCommand {
	void OnActivate() {
		var cutSceneTrack = Util.FindComponentInParents<CutSceneTrack>(gameObject);
		var effect = Util.FindComponentInParents<Effect>(gameObject);
		if (cutSceneTrack == null && effect == null) {
			Play();
		}
	}

	#region Implementation of CutSceneCommand

	public override void Begin() {
		Play();
	}

	public override bool Next() {
		return false;
	}

	#endregion

	void OnEffect() {
		Play();
	}

	protected abstract void Play();
}
