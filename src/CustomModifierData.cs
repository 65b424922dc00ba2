using System;
using UnityEngine;

// multipliers of a weapon's values while the modifier is on (see CustomModifier)
public class CustomModifierData : BaseData {
	public string modifier;
	public string weapon;		// empty: for any weapon without its own row
	public string shotSound;
	public string ammunitionModifier;
	public float reloadingTimeModifier = 1.0f;
	public float criticalMultiplierModifier = 1.0f;
	public float accuracyModifier = 1.0f;
	public float numPelletsModifier = 1.0f;
	public float muzzleVelocityModifier = 1.0f;
	public float damageToHumansModifier = 1.0f;
	public float damageToCoversModifier = 1.0f;
	public float damageToRobotsModifier = 1.0f;
	public float shockChanceModifier = 1.0f;
	public float shockDPSModifier = 1.0f;
	public float shockDurationModifier = 1.0f;
	public float rateOfFireModifier = 1.0f;
	public float burstNumShotsModifier = 1.0f;
	public float burstRateOfFireModifier = 1.0f;
	public float maxAmmoModifier = 1.0f;
	public float ammoClipModifier = 1.0f;
	public float heatReduceSpeedModifier = 1.0f;
	public float heatPerShotModifier = 1.0f;

	public CustomModifierData() : base() {
	}

	public WeaponData.AmmoType? GetAmmoType() {
		if (string.IsNullOrEmpty(ammunitionModifier))
			return null;
		return (WeaponData.AmmoType)Enum.Parse(typeof(WeaponData.AmmoType), ammunitionModifier, true);
	}
}
