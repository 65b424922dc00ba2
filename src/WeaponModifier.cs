/*
 * Weapon modifiers are components on the weapon's GameObject. Each registers with that Weapon in
 * Awake through OnModifierAdd and unregisters exactly once through OnModifierDestroy, on Release
 * or OnDestroy. The base class returns 1.0 for every numeric modifier, no ammo override,
 * permission to override any ammo, and no shot sound. Subclasses override only the values they
 * change. CustomModifier reads its values from configuration; DamageBoostModifier and ScanModifier
 * remove themselves after a time; OverheatDisabledModifier cancels heat and PointShootingModifier
 * builds on it.
 */
using System;
using System.Collections.Generic;
using Zenmetor.SoundManager;
using UnityEngine;

/// <summary>
/// Every getter reads _data, so Init must run after Awake, which sets _weapon, and before any
/// getter is used.
/// </summary>
public class CustomModifier : WeaponModifier {
    CustomModifierData _data;
    
    ISoundEffect _shotEffect;
    
    public void Init(string modifierName) {
        Dictionary<string, CustomModifierData> dict;
        // Two-level lookup, first by modifier name and then by weapon name; the entry stored under
        // string.Empty serves as the fallback for weapons without their own entry.
        Singleton.data.customModifiers.TryGetValue(modifierName, out dict);
        if (dict != null) {
            dict.TryGetValue(_weapon.name, out _data);

            if (_data == null) {
                dict.TryGetValue(string.Empty, out _data);
            }
        }

        if (_data == null) {
            // With no matching data the component removes itself, and OnDestroy then unregisters
            // it from the weapon.
            Destroy(this);
            return;
        }
        
        if (_data.shotSound != string.Empty) {
            // The effect is fetched once, returned by GetShotEffect, and released in OnDestroy.
            _shotEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(_data.shotSound);
        }
    }
    
    protected override void OnDestroy() {
        if (_shotEffect != null) {
            _shotEffect.Dispose();
        }


        base.OnDestroy();
    }
    
    public override bool CanOverrideAmmunition(WeaponData.AmmoType ammoType) {
        // Only these four ammo types may be replaced by this modifier; the base class accepts any
        // type.
        return ammoType == WeaponData.AmmoType.Jacketed		||
               ammoType == WeaponData.AmmoType.Explosive	||
               ammoType == WeaponData.AmmoType.ArmorPiercing ||
               ammoType == WeaponData.AmmoType.Incendiary;
	}

    public override WeaponData.AmmoType? GetAmmunitionModifier() {
        return _data.GetAmmoType();
	}

    public override float GetReloadingTimeModifier() {
        return _data.reloadingTimeModifier;
    }
    public override float GetCriticalMultiplierModifier() {
        return _data.criticalMultiplierModifier;
    }
    public override float GetAccuracyModifier() {
        return _data.accuracyModifier;
    }
    public override float GetNumPelletsModifier() {
        return _data.numPelletsModifier;
    }
    public override float GetMuzzleVelocityModifier() {
        return _data.muzzleVelocityModifier;
    }

    public override float GetDamageToHumansModifier() {
        return _data.damageToHumansModifier;
    }
    public override float GetDamageToCoversModifier() {
        return _data.damageToCoversModifier;
    }
    public override float GetDamageToRobotsModifier() {
        return _data.damageToRobotsModifier;
    }

    public override float GetShockChanceModifier() {
        return _data.shockChanceModifier;
    }
    public override float GetShockDPSModifier() {
        return _data.shockDPSModifier;
    }
    public override float GetShockDurationModifier() {
        return _data.shockDurationModifier;
    }
    
    public override float GetRateOfFireModifier() {
        return _data.rateOfFireModifier;
    }
    public override float GetBurstNumShotsModifier() {
        return _data.burstNumShotsModifier;
    }
    public override float GetBurstRateOfFireModifier() {
        return _data.burstRateOfFireModifier;
    }

    public override float GetMaxAmmoModifier() {
        return _data.maxAmmoModifier;
    }
    public override float GetAmmoClipModifier() {
        return _data.ammoClipModifier;
    }

    public override float GetHeatReduceSpeedModifier() {
        return _data.heatReduceSpeedModifier;
    }
    public override float GetHeatPerShotModifier() {
        return _data.heatPerShotModifier;
    }
    public override ISoundEffect GetShotEffect()
    {
        return _shotEffect;
    }
}

public class DamageBoostModifier : WeaponModifier {
    /// <summary>
    /// Seconds after Awake before the boost removes itself.
    /// </summary>
    public float		actionTime				= 10.0f;
    public float        criticalMultiplierModifier  = 2.0f;
    public float        muzzleVelocityModifier  = 2.0f;
    public float        damageModifier          = 2.0f;
    public float        rateOfFireModifier      = 2.0f;
    WeaponData.AmmoType _ammunition;
    float				_startTime;
	
    public override WeaponData.AmmoType? GetAmmunitionModifier() {
        return _ammunition;
	}
	
	
    public override float GetCriticalMultiplierModifier() {
        return criticalMultiplierModifier;
    }
    public override float GetMuzzleVelocityModifier() {
        return muzzleVelocityModifier;
    }

    public override float GetDamageToHumansModifier() {
        return damageModifier;
    }
    public override float GetDamageToCoversModifier() {
        return damageModifier;
    }
    public override float GetDamageToRobotsModifier() {
        return damageModifier;
    }

    public override float GetRateOfFireModifier() {
        return rateOfFireModifier;
    }
    protected override void Awake() {
        base.Awake();
        _startTime = Time.time;
        var ammunition = new [] { WeaponData.AmmoType.ArmorPiercing, WeaponData.AmmoType.Incendiary, WeaponData.AmmoType.Explosive };
        // UnityEngine.Random.Range with ints excludes the upper bound, so the index is 0, 1 or 2
        // and each of the three types can be chosen.
        _ammunition = ammunition[UnityEngine.Random.Range(0, ammunition.Length)];
	}
	
	void Update() {
		// Measured in Time.time from Awake; removing the component triggers OnDestroy, which
		// unregisters it.
		if (Time.time - _startTime > actionTime)
			Destroy(this);
	}
}

public class OverheatDisabledModifier : WeaponModifier {
    /// <summary>
    /// Shots add no heat and cooling runs 1000 times faster.
    /// </summary>
    public override float GetHeatPerShotModifier() {
        return 0.0f;
    }
    public override float GetHeatReduceSpeedModifier() {
        return 1000.0f;
    }
}

/// <summary>
/// Inherits the heat settings. The value given to Init applies to damage against humans and robots,
/// while covers keep the base 1.0.
/// </summary>
public class PointShootingModifier : OverheatDisabledModifier {
	float	_damageModidifer;
	
	public void Init(float damageModidifer) {
		_damageModidifer = damageModidifer;
	}
	
    public override float GetDamageToHumansModifier() {
        return _damageModidifer;
    }
    public override float GetDamageToRobotsModifier() {
        return _damageModidifer;
    }
    public override float GetAccuracyModifier() {
        return 0.1f;
    }
    public override float GetMuzzleVelocityModifier() {
        return 100.0f;
    }
    public override float GetRateOfFireModifier() {
        return 5.0f;
    }
}

public class ScanModifier : WeaponModifier {
	float	_damageModidifer;
	float	_accuracy;
	float	_duration;
	
	/// <summary>
	/// Sets one damage multiplier for humans, covers and robots, a fixed accuracy value, and a
	/// lifetime in seconds.
	/// </summary>
	public void Init(float damageModidifer, float accuracy, float duration) {
		_damageModidifer = damageModidifer;
		_accuracy = accuracy;
		_duration = duration;
	}
	
    public override float GetDamageToHumansModifier() {
        return _damageModidifer;
    }
    public override float GetDamageToCoversModifier() {
        return _damageModidifer;
    }
    public override float GetDamageToRobotsModifier() {
        return _damageModidifer;
    }
    public override float GetAccuracyModifier() {
        return _accuracy;
    }
	
	void Update() {
		// Counts down with TimeControl.realTimeDelta rather than Time.deltaTime.
		_duration -= TimeControl.realTimeDelta;
		
		if (_duration < 0.0f) {
			Destroy(this);
        }
    }
}

public class WeaponModifier : MonoBehaviour {
    /// <summary>
    /// Guard so OnModifierDestroy is called at most once, even when Release is later followed by
    /// OnDestroy.
    /// </summary>
    bool _released = false;
	protected Weapon			_weapon;

    protected virtual void Awake() {
		// Expects a Weapon on the same GameObject; GetComponent returns null without one, and the
		// next call then throws.
		_weapon = GetComponent<Weapon>();
	    _weapon.OnModifierAdd(this);		
	}
	
	protected virtual void OnDestroy() {
        ReleaseImpl();
    }

    public void Release()
    {
        ReleaseImpl();
        // Unregisters immediately; the deferred Destroy later reaches OnDestroy, which the guard
        // turns into a no-op.
        Destroy(this);
    }

    private void ReleaseImpl()
    {
        if (!_released)
        {
            if (_weapon != null) {
                _weapon.OnModifierDestroy(this);
            }

            _released = true;
        }
    }

    public virtual bool CanOverrideAmmunition(WeaponData.AmmoType ammoType) {
        // Default lets the modifier replace any ammo type; subclasses can narrow this.
        return true;
    }
    public virtual WeaponData.AmmoType? GetAmmunitionModifier() {
        return null;
    }

    public virtual float GetReloadingTimeModifier() {
        // 1.0 is the default for every numeric modifier, and subclasses override only the values
        // they change.
        return 1.0f;
    }
    public virtual float GetCriticalMultiplierModifier() {
        return 1.0f;
    }
    public virtual float GetAccuracyModifier() {
        return 1.0f;
    }
    public virtual float GetNumPelletsModifier() {
        return 1.0f;
    }
    public virtual float GetMuzzleVelocityModifier() {
        return 1.0f;
    }

    public virtual float GetDamageToHumansModifier() {
        return 1.0f;
    }
    public virtual float GetDamageToCoversModifier() {
        return 1.0f;
    }
    public virtual float GetDamageToRobotsModifier() {
        return 1.0f;
    }

    public virtual float GetShockChanceModifier() {
        return 1.0f;
    }
    public virtual float GetShockDPSModifier() {
        return 1.0f;
    }
    public virtual float GetShockDurationModifier() {
        return 1.0f;
    }
    
    public virtual float GetRateOfFireModifier() {
        return 1.0f;
    }
    public virtual float GetBurstNumShotsModifier() {
        return 1.0f;
    }
    public virtual float GetBurstRateOfFireModifier() {
        return 1.0f;
    }

    public virtual float GetMaxAmmoModifier() {
        return 1.0f;
    }
    public virtual float GetAmmoClipModifier() {
        return 1.0f;
    }

    public virtual float GetHeatReduceSpeedModifier() {
        return 1.0f;
    }
    public virtual float GetHeatPerShotModifier() {
        return 1.0f;
    }

    public virtual ISoundEffect GetShotEffect()
    {
        return null;
    }
}
