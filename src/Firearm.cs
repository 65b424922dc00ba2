/*
 * Runs a projectile-firing weapon. Init caches the FirearmData, resets spread and burst count, and
 * registers the weapon with the scene's projectile manager; OnDestroy unregisters it. The public
 * callback OnCreateProjectile does per-shot bookkeeping: ammo, heat, burst count, camera feedback
 * and events. OnCollideProjectile resolves a hit into impulse, character or destructible damage,
 * elemental status effects and hit effects. CanShoot and IsTriggered gate firing on clip, heat,
 * burst and cooldown state.
 */
using UnityEngine;
using System.Linq;

public class Firearm : Weapon
{
	private FirearmData _data;
	private float _cooldownTime;
	private int _burstShotsLeft;
	private float _currSpreadAngle;

	public FirearmData data { get { return _data; } }
	public float tracerProgressiveDistance { get { return _data.tracerProgressiveDistance; } }
	public float tracerProgressiveWidth { get { return _data.tracerProgressiveWidth; } }
	public float tracerWidth { get { return _data.tracerWidth; } }
	public float tracerLengthScale { get { return _data.tracerLengthScale; } }
	/// <summary>
	/// Burst mode means more than one shot per burst.
	/// </summary>
	public bool burstModeEnabled { get { return burstNumShots > 1; } }
	public float bulletMass { get { return _data.bulletMass; } }

	public override void OnReloadBegins()
	{
		if (reloadEffect != null){
			reloadEffect.Play(GetMuzzle(0).position);
		}
	}

	public override void OnReloadCycle()
	{
	}

	public override float GetSpreadAngle()
	{
		return _currSpreadAngle;
	}

	public override float GetTimeToNextShot()
	{
		return _cooldownTime;
	}

	public override Weapon Init(WeaponData data)
	{
		base.Init(data);

		_data = data as FirearmData;
		_currSpreadAngle = accuracy;
		// A negative burst count is stored as 0.
		_burstShotsLeft = Mathf.Max(burstNumShots, 0);
		Scene.ProjectileManager.AddFirearm(this);

		return this;
	}

	protected override void OnDestroy()
	{
		if (Scene.inst && Scene.ProjectileManager)
		{
			Scene.ProjectileManager.RemoveFirearm(this);
		}

		base.OnDestroy();
	}

	/// <summary>
	/// Returns the angle in degrees between v1 and v2, assuming unit vectors. Out-of-range dot
	/// products become 0 or 180, and the sign comes from the cross product against axis. For v1 =
	/// x, v2 = z and axis = y, the result is -90; parallel vectors stay positive.
	/// </summary>
	public static float GetAngle(Vector3 v1, Vector3 v2, Vector3 axis)
	{
		float f = Vector3.Dot(v1, v2);

		if (f > 1)
		{
			f = 0;
		}
		else if (f < -1)
		{
			f = 180;
		}
		else
		{
			f = 180 / Mathf.PI * Mathf.Acos(f);
		}

		Vector3 cross = Vector3.Cross(v1, v2);
		if (!Mathf.Approximately(cross.sqrMagnitude, 0))
		{
			f *= Mathf.Sign(Vector3.Dot(cross, axis));
		}

		return f;
	}

	protected override void Update()
	{
		// Spread is reset to base accuracy every frame before the base update runs.
		_currSpreadAngle = accuracy;
		base.Update();
	}
	
	private bool fireTrigger{ get{ return owner.IsActuallyShooting(this); } }
	/// <summary>
	/// True mid-burst, which keeps firing without the owner's trigger. With burstNumShots 3, a
	/// count of 2 left gives true; 3 or 0 left gives false.
	/// </summary>
	private bool burstTrigger{ get{ return burstModeEnabled && BurstShotsLeft < burstNumShots && BurstShotsLeft > 0; } }

	public override bool CanShoot(){
		bool canShoot = true;

		canShoot &= gameObject.activeSelf;
		// A negative clip size allows shooting regardless of ammo. Otherwise both the clip size
		// and the ammo in the clip must be positive.
		canShoot &= GetAmmoClipSize () < 0 || (GetAmmoClipSize () > 0 && GetAmmoInClip() > 0);
		canShoot &= !IsOverheat();
		
		return canShoot;
	}

	public override bool IsTriggered()
	{
		// Automatic weapons skip the cooldown check.
		return (burstTrigger || fireTrigger) && (isAutomatic || CooldownTime <= 0);
	}
	
	public int BurstShotsLeft{ get{ return _burstShotsLeft; } set{ _burstShotsLeft = value; } }
	public float CooldownTime{ get{ return _cooldownTime; } set{ _cooldownTime = value; } }
	public Vector3 ShootingTo { get{ return owner.ShootingTo(); } }

	/// <summary>
	/// Dual wield gives two barrels, except for a Player in a one-hand mode. Non-Player dual
	/// wielders always get 2.
	/// </summary>
	public int NumBarrels{ get {
			if (operation == WeaponData.OperationType.DualWield)
			{
				if (owner as Player)
				{
					return (owner as Player).dualWieldMode == Player.DualWieldMode.BothHands ? 2 : 1;
				}
				
				return 2;
			}
			return 1;
		}
	}

	public override Transform GetMuzzle(int barrelID)
	{
		if (operation == WeaponData.OperationType.DualWield && owner as Player)
		{
			switch ((owner as Player).dualWieldMode)
			{
			case Player.DualWieldMode.LeftHand:
				// In LeftHand mode, indices 0 and 1 are swapped before asking the owner for the
				// muzzle.
				barrelID = barrelID == 0 ? 1 : 0;
				break;
			}
		}
		
		return owner.GetMuzzle(this, barrelID);
	}

	public void OnCreateProjectile(int projectileId)
	{
		if (owner as Player)
		{
			Scene.Camera.OnWeaponShot();
			switch (cartridge){
			case WeaponData.CartridgeType.SniperRifleCartridge:
				Scene.Camera.Shake(0.3f, 0.055f, 50, 2.5f);
				Scene.Camera.Flinch(0.4f, new Vector3(Random.Range(-1.0f, -2.0f), Random.Range(-1.0f, 1.0f), 0));
				break;

			case WeaponData.CartridgeType.ShotgunShell:
				Scene.Camera.Shake(new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(-1.0f, 1.0f), -1), 0.33f, 0.0575f, 20, 2.5f);
				break;
			}
		}
		
		SpentAmmo(1);
		AddHeat(1);
		
		// Burst mode
		_burstShotsLeft--;
		// Clamped at zero so that burstTrigger stays false once a burst ends.
		_burstShotsLeft = _burstShotsLeft < 0 ? 0 : _burstShotsLeft;

		if (owner != null)
		{
			owner.OnWeaponShot();
		}

		Singleton.events.onWeaponShot.Invoke(owner as Character, this);

		if (shotEffect != null)
		{
			shotEffect.Play(GetMuzzle(0).position);
		}
	}

	public void OnCollideProjectile(GameObject hitObject, ref RaycastHit hit, ref Vector3 projectilePos, ref Vector3 projectileVel)
	{
		Character shooter = owner as Character;
		float coverDamage = damageToCovers;

		// A point-shooting player's projectile returns before any impulse, damage or effect.
		if ((shooter as Player) != null && (shooter as Player).isPointShooting)
		{
			return;
		}

		// Apply impact force
		Rigidbody rb = hitObject.rigidbody
			? hitObject.rigidbody : Util.FindComponentInParents<Rigidbody>(hitObject);
		
		if (rb && !rb.isKinematic)
		{
			// Adds momentum divided by the target's mass. A bulletMass of 0.01 at speed 400
			// against a mass of 2 adds 2 units/s.
			rb.velocity += projectileVel * _data.bulletMass / rb.mass;
		}

		// damage
		HitInfo info = new HitInfo(0, DamageInfo.Type.Bullet, ammunition, shooter,
			    projectileVel * _data.bulletMass, _data.stunChance, _data.stunTime, _data.painChance * Scene.Mission.PainMod(),
			    criticalMultiplier,
			    projectilePos, hitObject);
		
		switch (ammunition){
		case WeaponData.AmmoType.Explosive:
			// Explosive ammo has a chance to cause a radius-1 blast of shockDPS*shockDuration at
			// the impact point, whether or not a character was hit.
			if (shockDPS > 0 && shockDuration > 0 && Util.Chance(shockChance)){
				Util.ExplosionDealsDamage(shockDPS*shockDuration,
				                          0,
				                          0,
				                          projectilePos,
				                          1,
				                          0,
				                          shooter,
				                          null,
				                          1,
				                          c => true,
				                          null);
			}
			break;
		}
		
		Character character = Util.FindComponentUpwards<Character>(hitObject);
		if (character != null)
		{
			float health = 0;
			
			// On the ballistics path, damage comes from the shooter and the hit feedback stays 0.
			// Otherwise the fixed robot or human damage applies, and the feedback is actualDamage
			// divided by healthTotal.
			if (shooter.IsBallisticsUsed()){
				info.damage = shooter.ProjectileDamage(character, null);
				character.OnDamage(info);

			} else if (character.IsRobot()){
				info.damage = damageToRobots;
				character.OnDamage(info);
				health = info.actualDamage / character.healthTotal;
				
			} else {
				info.damage = damageToHumans;
				character.OnDamage(info);
				health = info.actualDamage / character.healthTotal;
			}
			
			// Evaluated after OnDamage has run. When true, it forces the shock effects below
			// regardless of chance.
			bool kills = character.health <= info.damage;
			switch (ammunition)
			{
				// Shock (per hit)
				case WeaponData.AmmoType.Electric:
					if (shockDPS > 0 && shockDuration > 0)
					{
						if (Util.Chance(shockChance) || kills)
						{
							// Each damage type of the effect is one percent of shockDPS*numPellets
							// times the matching stat. For example, 10 DPS with 8 pellets and
							// damageToHumans 25 gives 20.
							float totalDamage = shockDPS * numPellets;
							character.gameObject.AddComponent<ElectroShock>().Init(projectilePos, shockDuration, 0.01f*totalDamage*damageToHumans, 0.01f*totalDamage*damageToRobots, 0.01f*totalDamage*damageToCovers, ammunition, shooter);
						}
					}
				break;
				
				case WeaponData.AmmoType.Cryo:
					if (shockDPS > 0 && shockDuration > 0)
					{
						if (Util.Chance(shockChance) || kills)
						{
							float totalDamage = shockDPS * numPellets;
							character.gameObject.AddComponent<CryoShock>().Init(projectilePos, shockDuration, 0.01f*totalDamage*damageToHumans, 0.01f*totalDamage*damageToRobots, 0.01f*totalDamage*damageToCovers, ammunition, shooter);
						}
					}
				break;
			}
			
			Scene.Camera.ShowHitFeedback(health, 0.33f);
		}

		// Destructibles are only looked up when no Character was found.
		Destructible destructible = character == null ? Util.FindComponentUpwards<Destructible>(hitObject) : null;
		if (destructible != null)
		{
			if (shooter.IsBallisticsUsed()){
				coverDamage = shooter.ProjectileDamage(null, destructible);
			}
			
			info.damage = coverDamage;
			// Priority decides whether cover damage lands before or after the hit effects are
			// spawned. CanBeDamaged is checked each time.
			if (destructible.CanBeDamaged(info) && destructible.GetDestructiblePriority() == Destructible.Priority.BeforeEffects)
			{
				destructible.OnDamage(info);
			}
		}
		
		bool localHitFx = character ? character.localHitEffects : false;
		// effects hits to environment or to a grounded characters
		Scene.EffectsManager.OnHit(character, hit.collider, hit.point, hit.normal, projectileVel, false, info, this);

		if (destructible != null)
		{
			if (destructible.CanBeDamaged(info) && destructible.GetDestructiblePriority() == Destructible.Priority.AfterEffects)
			{
				destructible.OnDamage(info);
			}
			
			switch (ammunition)
			{
				case WeaponData.AmmoType.Incendiary:
					if (shockDPS > 0 && shockDuration > 0)
					{
						if (Util.Chance(shockChance))
						{
							float totalDamage = shockDPS * numPellets;
							destructible.gameObject.AddComponent<ThermalShock>().Init(projectilePos, shockDuration, 0.01f*totalDamage*damageToHumans, 0.01f*totalDamage*damageToRobots, 0.01f*totalDamage*damageToCovers, ammunition, shooter);
						}
					}
				break;
			}
		}

		// If hit on nothing... fire
		if (character == null && destructible == null && shooter.IsBallisticsUsed()){
			shooter.ProjectileDamage(null, null, true);
		}
	}
}
