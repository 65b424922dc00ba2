/*
 * Draws a bouncing marker over an enemy during point-shooting selection, parented to the HUD. It
 * removes itself once the enemy is gone, dead or tagged, or once point-shooting fire has begun.
 */
using System;
using UnityEngine;

public class HudPointShootingHint : MonoBehaviour
{
	private Character _targetCharacter;
	private UISprite _masterUiSprite;

	public Character targetCharacter
	{
		get { return _targetCharacter; }
		set { _targetCharacter = value; }
	}

	private void Awake()
	{
		_masterUiSprite = GetComponent<UISprite>();
		Util.SetParent(_masterUiSprite.transform, Singleton.nui.hud.transform);
		_masterUiSprite.transform.localScale = new Vector3(101, 105, 0);

		gameObject.AddComponent<UIAnimationScaleRelative>().Setup(3f, 1f, 0, 0.5f, Interpolators.EasingType.BounceOut).Play();
	}

	private void LateUpdate()
	{
		// targetCharacter must be set before the first LateUpdate, or the hint destroys itself at
		// once.
		if (!_targetCharacter || (_targetCharacter && (!_targetCharacter.IsAlive() || Singleton.nui.hud.hudPointShooting.IsTagged(_targetCharacter) || Singleton.nui.hud.IsPlayerShootingWithPointShooting())))
		{
			UnityEngine.Object.Destroy (gameObject);
			return;
		}
			
		Vector3 worldPos = _targetCharacter.Eyes();
		Vector2 viewportPos = Scene.Camera.camera.WorldToViewportPoint(worldPos + Vector3.up * 0.25f);
		
		// Example: a viewport x of 0.75 on a 1280 pixel screen places the sprite 320 pixels right
		// of the HUD center.
		viewportPos = viewportPos - Vector2.one * 0.5f;

		_masterUiSprite.transform.localPosition = new Vector3(viewportPos.x * UIUtil.ScreenWidth(), viewportPos.y * UIUtil.ScreenHeight(), -5.0f);
	}
}
