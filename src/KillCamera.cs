/*
 * Temporarily takes over from the scene's game camera to watch a given character's eyes. Run adds
 * it to the game camera's object and disables that camera. It destroys itself when the game camera
 * is re-enabled or the character is gone or dead. On destroy it re-enables the game camera and
 * restarts its enable ramp.
 */
using UnityEngine;

public class KillCamera : MonoBehaviour
{
	const float localDistance   = 0f;
	const float localHeight     = 0f;
	const float positionDamping = 0f;

	Camera    _camera;
	Character _character;
	float     _dt;

	public void Init(Character character)
	{
		_character = character;
		_camera    = GetComponent<Camera>();

		Scene.Camera.enabled = false;
		camera.fieldOfView = 55;
	}

	void Update()
	{
		// Divides out the time scale so following ignores slow motion.
		_dt = Time.deltaTime / Time.timeScale;
	}

	void LateUpdate()
	{
		if (Scene.Camera.enabled || _character == null || _character.IsNotAlive())
		{
			Destroy(this);
			return;
		}

		var localDir = (Scene.Player.transform.position - _character.transform.position).normalized;

		transform.position = Vector3.Lerp(transform.position, _character.transform.position + localDir * localDistance + Vector3.up * localHeight, _dt * positionDamping);
		transform.LookAt(_character.Eyes());
	}

	void OnDestroy()
	{
		if (Scene.Exists())
		{
			Scene.Camera.enabled = true;
			Scene.Camera.ResetOnEnableDamping();
		}
	}

	public void Finish(float time)
	{
		// Calls Finish through an RTMiniScript callback after the given time.
		gameObject.AddComponent<RTMiniScript>().Charge(time, null, null, null, s => Finish());
	}

	public void Finish()
	{
		Destroy(this);
	}

	public static KillCamera Run(Character character)
	{
		if (character != null)
		{
			var camera = Scene.Camera.gameObject.AddComponent<KillCamera>();
			camera.Init(character);
			return camera;
		}
		else
		{
			return null;
		}
	}
}
