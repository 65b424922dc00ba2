/*
 * Places and sizes the crosshair on the HUD and shows weapon heat through shader parameters on a
 * circular bar. While the weapon is overheated, it swaps the cross for an overheat label with a
 * cooldown countdown. LateUpdate runs the auto-snap, which eases the sight's viewport position
 * toward an enemy near screen center. Update reads that value, so the crosshair trails the snap by
 * one frame. OnLayout must run before Update to give _screenSize a non-zero size. Damage events
 * play a hit animation, and shots by the registered player play a scale pulse.
 */
using UnityEngine;


public class HudOverheatIndicator : HudComponent
{
	private UITexture _circleBar;
	private UISprite _cross;
	private UISprite _cross2;
	private Transform _aim;
	private UILabel _timeLabel;
	private UILabel _overheatLabel;

	private float _heatValue;
	/// <summary>
	/// Starting as true makes the first Update sync the labels and cross with the weapon's real
	/// state, and keeps auto-snap off until then.
	/// </summary>
	private bool _cachedIsOverheat = true;
	
	private Vector3 _screenSize;

	private Vector4 _sharpness;
	private Vector4 _threshold;

	private Vector2 _sightViewportPosition = Vector2.zero;

	private GameObject _snappedTarget;
	private UIAnimationList _onHitAnimations = new UIAnimationList(4);

	/// <summary>
	/// This is a squared viewport distance. 0.005 gives a radius of about 0.071 viewport units, and
	/// the in-cover factor of 0.25 halves that to about 0.035.
	/// </summary>
	public float autoSnapSqrDist = 0.005f;
	public float autoSnapInCoverSqrFactor = 0.25f;
	/// <summary>
	/// The current target's distance is divided by this value squared, so values above 1 make an
	/// enemy harder to leave once snapped; 1 has no effect.
	/// </summary>
	public float autoSnapExitFactor = 1f;
	public float autoSnapSightDamping = 10.0f;

	private float _barSizeSmoothed = 0;

	private UIAnimation _onShotAnimation;

	public Vector2 GetSightViewportPosition()
	{
		return _sightViewportPosition;
	}

	private void Awake()
	{
		Util.GetComponent(this, ref _aim, "Aim");
		Util.GetComponent(_aim, ref _circleBar, "Circle");
		Util.GetComponent(_aim, ref _cross, "Cross");
		Util.GetComponent(_aim, ref _cross2, "Cross2");
		Util.GetComponent(this, ref _timeLabel, "TimeLabel");
		Util.GetComponent(this, ref _overheatLabel, "OverheatLabel");

		Singleton.events.onDamage += OnDamage;

		_onShotAnimation = _cross.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(1.2f, 1.0f, 0f, 0.2f, Interpolators.EasingType.Linear);
		_onShotAnimation.destroyOnFinish = false;
		_onHitAnimations.PopulateFrom(_cross2.gameObject);
	}

	private void OnDestroy()
	{
		// Unsubscribing is skipped once Singleton.Exists() is false.
		if (Singleton.Exists())
		{
			Singleton.events.onDamage -= OnDamage;
		}
	}

	public override void OnLayout()
	{
		_screenSize = new Vector3(UIUtil.ScreenWidth(), UIUtil.ScreenHeight(), 0f);
	}

	private void OnDamage(Character damager, Character victim, DamageInfo info)
	{
		// Damage dealt by any Player triggers it, but only while the cross is visible and no hit
		// animation is already running.
		if (damager is Player && _cross.gameObject.activeSelf && !_onHitAnimations.IsPlaying())
		{
			_onHitAnimations.Play();
		}
	}
	
	private void AutoSnapUpdate()
	{
		// Distances are measured from screen center, not from the current sight. With no
		// candidate, the sight eases back to center.
		Vector2 newSightViewportPosition = new Vector2(0.5f, 0.5f);
		Vector2 sightPos = newSightViewportPosition;

		GameObject lastSnappedTarget = null;
		if (Singleton.settings.AutoSnap && !_cachedIsOverheat)
		{
			float minSqrDist = float.MaxValue;
			foreach (var character in Scene.Enemies)
			{
				Vector3 viewportPartialHeight = Scene.MainCamera.WorldToViewportPoint(character.PartialHeight(0.7f));
				float dist = Vector2.SqrMagnitude(sightPos - new Vector2(viewportPartialHeight.x, viewportPartialHeight.y));
				if (_snappedTarget == character.gameObject)
				{
					dist /= autoSnapExitFactor * autoSnapExitFactor;
				}
				float factor = (character is Human && (character as Human).IsCoveredIn()) ? autoSnapInCoverSqrFactor : 1.0f;
				if (dist < autoSnapSqrDist * factor && dist < minSqrDist)
				{
					newSightViewportPosition = viewportPartialHeight;
					lastSnappedTarget = character.gameObject;
					minSqrDist = dist;
				}
			}
		}

		// With a damping of 10 at 60 fps, each frame covers about a sixth of the remaining
		// distance.
		_sightViewportPosition = Vector2.Lerp(_sightViewportPosition, newSightViewportPosition, Time.deltaTime * autoSnapSightDamping);
		_snappedTarget = lastSnappedTarget;
	}

	private void LateUpdate()
	{
		AutoSnapUpdate();
	}
	
	private void Update()
	{
		if (_player == null)
		{
			return;
		}

		Weapon weapon = _player.inventory.weapon;

		Vector2 viewportPos = GetSightViewportPosition();
		viewportPos -= new Vector2(0.5f, 0.5f);
		// Example: a viewport x of 0.6 on a 1280 pixel screen gives a local x of 0.1 × 1280 = 128
		// pixels right of center.
		_aim.localPosition = Vector3.Scale(viewportPos, _screenSize);

		if (_cachedIsOverheat != weapon.IsOverheat())
		{
			_cachedIsOverheat = weapon.IsOverheat();
			_overheatLabel.gameObject.SetActive(_cachedIsOverheat);
			_timeLabel.gameObject.SetActive(_cachedIsOverheat);
			_cross.gameObject.SetActive(!_cachedIsOverheat);
		}

		float aimValueDegrees = 300;
		if (!_cachedIsOverheat)
		{
			// Example: a 1° spread at a 60° field of view on a 720 pixel screen gives 1 × 2 / 60 ×
			// 720 / 0.5 = 48. While overheated, the target size is 300.
			aimValueDegrees = weapon.GetSpreadAngle() * 2 / Scene.MainCamera.fieldOfView * UIUtil.ScreenHeight() / 0.5f;
		}

		_barSizeSmoothed = Mathf.Lerp(_barSizeSmoothed, aimValueDegrees, Time.deltaTime * 10);
		
		// Dividing by the texture width turns the wanted size into a scale for the whole aim
		// object, the crosses included.
		float scale = _barSizeSmoothed / UIUtil.GetWidth(_circleBar);
		_aim.localScale = new Vector3(scale, scale, 1);
		
		_heatValue = Mathf.Lerp(_heatValue, Mathf.Clamp01(weapon.GetHeatFactor()), Time.deltaTime * 10);
		// The 1.05 factor lets full heat push threshold.x to -0.05. sharpness.x climbs from 9 to
		// 100 as x goes from 0.6 to 0.7, for example 54.5 at x = 0.65.
		float x = _heatValue * 1.05f;

		_threshold.x = 1 - x;
		_sharpness.x = Mathf.Lerp(9, 100, Mathf.Clamp01((x - 0.6f) * 10));
		_threshold.y = Mathf.Lerp(_threshold.y, _cachedIsOverheat ? 0 : 0.97f, Time.deltaTime * 10);
		_sharpness.y = 100;

		_circleBar.material.SetVector("_Threshold", _threshold);
		_circleBar.material.SetVector("_Sharpness", _sharpness);

		if (_cachedIsOverheat)
		{
			// Formatted to one decimal, so 2.34 seconds prints as "2.3".
			_timeLabel.text = weapon.GetOverheatReduceTimeLeft().ToString("0.0");
		}
	}

	private void OnWeaponShot(Character c)
	{
		_onShotAnimation.ForcePlay();
	}

	protected override void OnPlayerRegistered()
	{
		if (_player != null)
		{
			_player.onWeaponShot += OnWeaponShot;
		}
	}

	protected override void OnPlayerUnregistered()
	{
		if (_player != null)
		{
			_player.onWeaponShot -= OnWeaponShot;
		}
	}
}
