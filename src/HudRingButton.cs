/*
 * A round HUD button with a required back sprite and optional ring and icon sprites. Awake records
 * each sprite's starting alpha, so disabling halves it and enabling restores it. Under simplified
 * HUD quality the ring's object is destroyed. Pressing swaps the back's shader for a brighter one,
 * which is reverted on release. The ring, when present, spins every frame, twice as fast while
 * pressed.
 */
using UnityEngine;
using System.Collections.Generic;

public class HudRingButton : UIBaseButton
{
	private UISprite _back;
	private UISprite _ring;
	private UISprite _icon;

	private float _backAlpha;
	private float _ringAlpha;
	private float _iconAlpha;


	protected override void Awake()
	{
		base.Awake();
		this.GetComponent(ref _back, "Back");
		this.TryGetComponent(ref _ring, "Ring");
		this.TryGetComponent(ref _icon, "Icon");

		if (Singleton.quality.simplifiedHudUI)
		{
			if (_ring != null)
			{
				DestroyObject(_ring.gameObject);
			}
		}

		_backAlpha = _back.alpha;
		_ringAlpha = _ring ? _ring.alpha : 0.0f;
		_iconAlpha = _icon ? _icon.alpha : 0.0f;
	}


	protected override void OnDisabled(bool disabled)
	{
		_back.alpha = _backAlpha * (disabled ? 0.5f : 1.0f);
		if (_ring != null)
		{
			_ring.alpha = _ringAlpha * (disabled ? 0.5f : 1.0f);
		}
		if (_icon != null)
		{
			_icon.alpha = _iconAlpha * (disabled ? 0.5f : 1.0f);
		}

		base.OnDisabled(disabled);

	}


	public void SetIconFillProgress(float progress)
	{
		// Progress is clamped to 0..1, so 1.3 fills the icon fully.
		_icon.fillAmount = Mathf.Clamp01(progress);
	}


	List<NUIChangeShader> _changedShaders = new List<NUIChangeShader>();


	protected override void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			var changedShader = NUIChangeShader.Apply(_back, Singleton.nui.effectsManager.selfLumShader);
			changedShader.material.SetFloat("_Multiplier", 1.5f);

			_changedShaders.Add(changedShader);
		}
		else
		{
			foreach (var changedShader in _changedShaders)
			{
				changedShader.Revert();
			}

			_changedShaders.Clear();
		}

		base.OnPress(isPressed);
	}


	private void LateUpdate()
	{
		if (_ring != null)
		{
			// The angle follows Time.time, so at 2 seconds it is -360 degrees, or -720 while
			// pressed.
			_ring.cachedTransform.localEulerAngles = new Vector3(0.0f, 0.0f, - 180.0f * Time.time * (isPressed ? 2 : 1));
		}
	}

}
