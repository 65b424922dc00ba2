/*
 * A universal action that exposes a sound name plus loop and 3D flags as its settings.
 */
using Zenmetor.SoundManager;
using UnityEngine;

public class PlaySound : UniversalAction {
	public bool loop;
	public bool is3d;
	public string sound = string.Empty;

	#region Implementation of UniversalAction

	protected override void Play() {
	}

	#endregion
}
