/*
 * Runs a two-phase tag-and-shoot ability. Activate starts the Selecting phase with bullet time, a
 * countdown, and outlines and hint markers on enemies. Taps reported by HudTouch then mark enemies
 * into _points, one ShootingPoint per character, each counting its taps. LateUpdate switches to
 * Shooting when the countdown ends or the taps run out, pulls the player out of cover and keeps
 * the marks on screen. During Shooting, each shot the player fires damages the current point's
 * target directly and spends one count. Once _points has been empty for 0.5 seconds of game time,
 * Deactivate restores normal play. Init must be called before Activate, which uses the HudTouch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Zenmetor;
using Zenmetor.SoundManager;


public class HudPointShooting : HudComponent
{
	private const int maxShotsOnSamePoint = 2;
	private const float preShootBulletTimeScale = 0.5f;
	private const float normalBulletTimeScale = 0.2f;

	/// <summary>
	/// A tagged enemy, where count is how many shots are still owed to it. GetWorldPos uses the
	/// target's eyes rather than the stored hit position.
	/// </summary>
	public class ShootingPoint
	{
		public Character target;
		public Transform pointObject;
		public Vector3 pointLocalPos;
		public HudPointShootingMark mark;
		public int count = 1;

		public Vector2 GetViewportPos()
		{
			return Scene.Camera.camera.WorldToViewportPoint(GetWorldPos());
		}

		public Vector3 GetWorldPos()
		{
			return target.Eyes();
		}
	}

	private enum Phase
	{
		Selecting, Shooting
	}

	public System.Action onActivate;
	public System.Action onShootingPhase;
	public System.Action onDeactivate;
	private HudPointShootingTapsLeft _tapsLeft;
	private GTCountdownTimer _selectingPhaseTimer = new GTCountdownTimer();

	private HudTouch _hudTouch;

	/// <summary>
	/// Keyed by target, so repeated taps on one enemy share a single point.
	/// </summary>
	private Dictionary<Character, ShootingPoint> _points = new Dictionary<Character, ShootingPoint>();

	private HudPointShooting.Phase _phase;

	private bool _lastEnemyBulletTimeStarted = false;
	private bool _isPreparingToShoot = false;

	/// <summary>
	/// Limits damage-driven removals to one per frame; LateUpdate clears the flag at its end.
	/// </summary>
	private bool _pointWasRemovedThisFrame = false;

	private float _damageModifier = 0;
	private float _damageModifierBoss = 0;

	private UILabel _titleLabel;
	private UILabel _timeLabel;

	/// <summary>
	/// Incremented on each Activate, so callers can tell activations apart.
	/// </summary>
	private int _abilityID = 0;

	Zenmetor.SoundManager.ISoundEffect _activationEffect = null;
	Zenmetor.SoundManager.ISoundEffect _deactivationEffect = null;

	StopwatchTimer _deactivatingDelayTimer = new StopwatchTimer(StopwatchTimer.TimeType.GameTime);

	private void Awake()
	{
		gameObject.SetActive(false);

		Util.GetComponent(this, ref _tapsLeft, "TapsLeft");
		Util.GetComponent(this, ref _titleLabel, "TitleLabel");
		Util.GetComponent(this, ref _timeLabel, "TimeLabel");

		Singleton.events.onWeaponShot += OnWeaponShot;
	}

	public void Init(HudTouch hudTouch)
	{
		_hudTouch = hudTouch;
		_hudTouch.OnShootingPointTouch += OnShootingPointTouch;
	}

	public bool IsActive()
	{
		return gameObject.activeSelf;
	}

	public bool IsSelectingPhaseActive()
	{
		return gameObject.activeSelf && _phase == Phase.Selecting;
	}

	public bool IsShootingPhaseActive()
	{
		return gameObject.activeSelf && _phase == Phase.Shooting;
	}

	public int GetAbilityID()
	{
		return _abilityID;
	}

	public float SelectingPhaseLeftTime()
	{
		return _selectingPhaseTimer.LeftTime();
	}

	public ShootingPoint GetCurrentShootingPoint()
	{
		if (!IsShootingPhaseActive())
		{
			return null;
		}

		if (_points.Count == 0)
		{
			return null;
		}

		// Takes whichever entry the dictionary enumerates first.
		ShootingPoint point = _points.First().Value;
		if (point.target == null)
		{
			return null;
		}

		return point;
	}

	public int GetShootingPointsLeft()
	{
		return _points.Count;
	}

	public bool IsTagged(Character character)
	{
		return _points.ContainsKey(character);
	}

	public void Activate(float duration, int maxPoints, float damageModifier, float damageModifierBoss)
	{
		gameObject.SetActive(true);

		_phase = Phase.Selecting;
		_abilityID++;
		_tapsLeft.count = maxPoints;
		_damageModifier = damageModifier;
		_damageModifierBoss = damageModifierBoss;

		_hudTouch.pointShootingMode = true;

		// Until the tutorial reaches its final state, the selecting phase lasts 10 seconds
		// whatever duration was passed.
		if (Singleton.playerInfo.stats.tutorialState != Tutorial.FinalStateName)
		{
			duration = 10;
		}
		Singleton.timeControl.RunBulletTime(duration - 0.4f, 0.03f, 0, 0.4f, false);

		_selectingPhaseTimer.Run(duration);

		_titleLabel.gameObject.SetActive(true);

		// Each enemy that passes IsCharacterValidToMark gets a white outline and a hint marker,
		// and the hint removes itself once that enemy is tagged.
		foreach (var character in Scene.Enemies)
		{
			if (IsCharacterValidToMark(character))
			{
				Singleton.visual.ShowOutline(character.gameObject, Color.white, true);
				HudPointShootingHint hint = Util.CreateGameObject("HudPointShootingHint").GetComponent<HudPointShootingHint>();
				hint.targetCharacter = character;
			}
		}

		// The sound effect is fetched on first use and cached; OnDestroy disposes it.
		if (_activationEffect == null)
			_activationEffect = SoundManager.Instance.GetEffect("point_shooting");
		_activationEffect.Play();

		if (onActivate != null)
		{
			onActivate();
		}
	}

	private void StartShootingPhase()
	{
		_phase = Phase.Shooting;
		_timeLabel.text = String.Empty;
		_titleLabel.gameObject.SetActive(false);
		Singleton.timeControl.RunBulletTime(0, 0.5f, 0.3f, 0, 0.03f, 0.5f, false);

		// LateUpdate keeps this true until the player is covered out, then switches bullet time
		// once.
		_isPreparingToShoot = true;

		// Adds or refreshes a PointShootingModifier on every weapon with the non-boss damage
		// modifier. The boss modifier is applied per shot in OnWeaponShot.
		SwitchWeaponModifier(true);

		_lastEnemyBulletTimeStarted = false;

		if (onShootingPhase != null)
		{
			onShootingPhase();
		}
	}

	public void Deactivate()
	{
		// Returns early when already inactive, so repeated calls do nothing.
		if (!IsActive())
		{
			return;
		}

		gameObject.SetActive(false);

		if (_deactivationEffect == null)
			_deactivationEffect = SoundManager.Instance.GetEffect("point_shooting_leave");
		_deactivationEffect.Play();

		_hudTouch.pointShootingMode = false;

		// RemovePoint takes off one count per call, so a point tagged twice needs two calls before
		// its entry and mark are gone.
		while (_points.Count > 0)
		{
			RemovePoint(_points.First().Key);
		}

		if (_player != null)
		{
			_player.TryCoverIn();
		}

		_deactivatingDelayTimer.Stop();

		Singleton.timeControl.RunBulletTime(0, normalBulletTimeScale, 0f, 0.4f, normalBulletTimeScale, 1f, false);

		if (_player != null)
		{
			SwitchWeaponModifier(false);
		}

		foreach (var character in Scene.Enemies)
		{
			Singleton.visual.HideOverlays(character.gameObject);
		}

		Singleton.nui.hud.ShowCenterTip(string.Empty);

		if (onDeactivate != null)
		{
			onDeactivate();
		}
	}

	private void SwitchWeaponModifier(bool enable)
	{
		foreach (var weapon in _player.inventory.weapons)
		{
			PointShootingModifier _weaponModifier = Util.GetOrAddComponent<PointShootingModifier>(weapon.gameObject);
			if (enable)
			{
				_weaponModifier.Init(_damageModifier);
			}
			else
			{
				// Disabling also goes through GetOrAddComponent, so a weapon without the modifier
				// briefly gets one that is then destroyed.
				UnityEngine.Object.Destroy(_weaponModifier);
			}
		}
	}

	private bool IsLastEnemy()
	{
		// True when no non-null target is tagged or every non-null key is the same character.
		// Since keys are unique, this means at most one non-null target.
		Character lastCharacter = null;
		foreach (KeyValuePair<Character, ShootingPoint> pair in _points)
		{
			if (pair.Key != null)
			{
				if (lastCharacter == null)
				{
					lastCharacter = pair.Key;
				}
				else if (lastCharacter != pair.Key)
				{
					return false;
				}
			}
		}

		return true;
	}

	private void OnWeaponShot(Character character, Weapon weapon)
	{
		if (character == _player && IsShootingPhaseActive())
		{
			ShootingPoint point = GetCurrentShootingPoint();
			if (point != null)
			{
				Character target = point.target;
				int countBefore = point.count;
				if (target != null)
				{
					// Non-firearms use a mass of 0.03 and a velocity of 1000, giving an impulse of
					// magnitude 30 along the line from the player's eyes to the target's eyes.
					float bulletMass = weapon is Firearm ? (weapon as Firearm).bulletMass : .03f;
					float muzzleVelocity = weapon is Firearm ? (weapon as Firearm).muzzleVelocity : 1000;
					float damageModifier = 1f;
					if (target != null && target.IsBoss())
						damageModifier = _damageModifierBoss;

					HitInfo info = new HitInfo(
						weapon.damageToHumans * damageModifier,
						DamageInfo.Type.Bullet,
						WeaponData.AmmoType.ArmorPiercing,
						character,
						(target.Eyes() - character.Eyes()).normalized * bulletMass * muzzleVelocity,
						0f,
						0f,
						0f,
						0,
						target.Eyes(),
						target.gameObject,
						0f
						);
					
					// Damaging the target may run the onDamage handler added in
					// TryMarkScreenPoint, which removes one count itself.
					target.OnDamage(info);
				}

				// Comparing counts keeps one shot from spending two counts. Example: a point
				// tagged twice. On the first shot the damage runs the handler, the count drops to
				// 1 and the handler unsubscribes. On the second shot no handler runs, the count is
				// unchanged, so RemovePoint takes the last one.
				if (point.count == countBefore)
				{
					RemovePoint(point.target);
				}
			}

			if (IsLastEnemy() && !_lastEnemyBulletTimeStarted)
			{
				_lastEnemyBulletTimeStarted = true;
			}

			// Refilling a full clip when one or fewer rounds remain keeps the weapon firing
			// through the phase; weapons with a clip size of 0 are left alone.
			if (weapon.GetAmmoClipSize() > 0 && weapon.GetAmmoInClip() <= 1)
			{
				weapon.AddAmmo(weapon.GetAmmoClipSize());
			}
		}
	}

	private void OnShootingPointTouch(Vector2 touchScreenPoint)
	{
		if (!IsSelectingPhaseActive())
		{
			return;
		}

		Camera camera = Scene.Camera.camera;
		Vector2 viewportPoint = camera.ScreenToViewportPoint(touchScreenPoint);

		// The exact tap is tried first with obstacles blocking. If it reaches no enemy, the
		// nearest enemy within a squared viewport distance of 0.01 (about 0.1 viewport units) is
		// retried with obstacles ignored.
		bool markedObstacles = TryMarkScreenPoint(viewportPoint, false);
		if (markedObstacles)
		{
			return;
		}

		float minDist = float.MaxValue;
		Character closestCharacter = null;
		Vector2 pointPos = Vector2.zero;
		foreach(var character in Scene.Enemies)
		{
			if (!IsCharacterValidToMark(character))
			{
				continue;
			}

			// The aim point is jittered by up to 0.6 of the character's radius around 0.7 of its
			// height, so the fallback ray lands at a random spot on the body.
			Vector3 partialHeight = character.PartialHeight(0.7f) + UnityEngine.Random.insideUnitSphere * character.Radius() * 0.6f;
			Vector2 characterViewport = camera.WorldToViewportPoint(partialHeight);
			float dist = Vector2.SqrMagnitude(viewportPoint - characterViewport);
			if (dist < 0.010000001f && dist < minDist)
			{
				minDist = dist;
				closestCharacter = character;
				pointPos = characterViewport;
			}
		}

		if (closestCharacter != null)
		{
			TryMarkScreenPoint(pointPos, true);
		}
	}

	private bool TryMarkScreenPoint(Vector2 viewportPosition, bool ignoreObstacles)
	{
		Ray ray = Scene.Camera.camera.ViewportPointToRay(viewportPosition);

		RaycastHit hit;
		// With obstacles in the mask, an obstacle in front of the character ends the attempt with
		// false.
		int mask = ignoreObstacles ? Const.MaskAllHitable : (Const.MaskAllHitable | Const.MaskObstacles);
		if (Physics.Raycast(ray, out hit, float.MaxValue, mask))
		{
			if ((1 << hit.collider.gameObject.layer & Const.MaskObstacles) != 0)
			{
				return false;
			}

			Character hitCharacter = Util.FindComponentUpwards<Character>(hit.collider.gameObject);
			if (hitCharacter != null && hitCharacter != _player && hitCharacter.IsEnemy() && IsCharacterValidToMark(hitCharacter))
			{
				// Each successful mark spends a tap, including repeat taps on an enemy already
				// tagged.
				_tapsLeft.count--;

				ShootingPoint point;
				if (_points.TryGetValue(hitCharacter, out point))
				{
					point.count++;
				}
				else
				{					
					point = new ShootingPoint();
					point.target = hitCharacter;
					point.pointObject = hit.collider.transform;
					point.pointLocalPos = point.pointObject.InverseTransformPoint(hit.point);
					point.mark = HudPointShootingMark.Create();
					Util.SetParentAndReset(point.mark.transform, transform);
					point.mark.count = 0;

					// The handler is declared before it is assigned so the lambda can unsubscribe
					// itself. Any damage to the tagged character runs it, and it stays attached
					// until TryRemovePoint succeeds.
					System.Action<Character, DamageInfo> onDamage = null;
					onDamage = (Character character, DamageInfo info) => {
						if(TryRemovePoint(hitCharacter))
							point.target.onDamage -= onDamage;
					};

					point.target.onDamage += onDamage;

					_points.Add(hitCharacter, point);
				}

				point.mark.count = point.count;

				return true;
			}
		}
		return false;
	}

	private bool IsCharacterValidToMark(Character c)
	{
		return true;
	}

	private bool TryRemovePoint(Character character)
	{
		// Only the first damage-driven removal in a frame succeeds, so several hits in one frame
		// spend at most one count.
		if (_pointWasRemovedThisFrame)
		{
			return false;
		}

		RemovePoint(character);
		_pointWasRemovedThisFrame = true;

		return true;
	}

	private void RemovePoint(Character character)
	{
		ShootingPoint point;
		// Characters without a point are ignored. The mark and entry are removed only when the
		// count reaches 0.
		if (_points.TryGetValue(character, out point))
		{
			point.count--;

			if (point.count <= 0)
			{
				point.mark.Remove();
				_points.Remove(character);
			}
		}
	}

	private void LateUpdate()
	{
		if (!_player)
			return;

		if (IsSelectingPhaseActive())
		{
			// Either the countdown ending or the last tap being spent moves the ability to
			// Shooting; this is checked once per frame.
			if (!_selectingPhaseTimer.IsRunning() || _tapsLeft.count <= 0)
			{
				StartShootingPhase();
			}
		}

		if (IsSelectingPhaseActive())
		{
			// Uses the same mm:ss formatting, so 9.5 seconds left shows as "00:09".
			_timeLabel.text = (new DateTime(TimeSpan.FromSeconds(SelectingPhaseLeftTime()).Ticks).ToString("mm:ss"));
		}

		if (IsShootingPhaseActive())
		{
			// The player is pushed out of cover on every frame of the Shooting phase.
			if (_player.IsInCover() || _player.IsCoveringIn())
			{
				_player.TryCoverOut();
			}

			if (_isPreparingToShoot && _player.IsCoveredOut())
			{
				_isPreparingToShoot = false;
				Singleton.timeControl.RunBulletTime(0, normalBulletTimeScale, 0.1f, 0, 0.5f, normalBulletTimeScale, false);
			}
		}

		// Dead or missing targets are collected first because the dictionary cannot change while
		// it is enumerated. Each gets one RemovePoint per frame, so a point with a count of 2
		// takes two frames to clear.
		List<ShootingPoint> pointsToRemove = new List<ShootingPoint>();
		foreach (var pair in _points)
		{
			ShootingPoint point = pair.Value;
			if (point.target == null || point.target.IsNotAlive())
			{
				pointsToRemove.Add(point);
				continue;
			}
			
			Vector2 screen = UIUtil.ViewportPointToScreenPoint(point.GetViewportPos());
			// Each mark sits at its target's eyes in HUD space, at z -5.
			point.mark.cachedTransform.localPosition = new Vector3(screen.x, screen.y, -5); 
		}

		foreach (var point in pointsToRemove)
		{
			RemovePoint(point.target);
		}

		// Deactivation waits 0.5 seconds of game time after the last point is gone, timed by a
		// stopwatch that Deactivate stops.
		if (_phase == Phase.Shooting && _points.Count == 0)
		{
			if (!_deactivatingDelayTimer.isRunning)
				_deactivatingDelayTimer.Start();

			if (_deactivatingDelayTimer.time > 0.5f)
				Deactivate();			
		}

		_pointWasRemovedThisFrame = false;
	}

	private void OnDestroy()
	{
		// Unsubscribes from global weapon shots only while Singleton.Exists() is true, then
		// releases any cached sound effects.
		if (Singleton.Exists())
		{
			Singleton.events.onWeaponShot -= OnWeaponShot;
		}

		if (_activationEffect != null)
			_activationEffect.Dispose();
		if (_deactivationEffect != null)
			_deactivationEffect.Dispose();
	}
}
