/*
 * Damage record for an explosion that adds its epicenter, radius and originating consumable; the
 * base always gets Jacketed ammo and a ragdoll chance of 100.
 */
using System;
using UnityEngine;

public class ExplosionInfo : DamageInfo
{
	public Consumable consumable;
	public Vector3 epicenter;
	public float radius;
	
	public ExplosionInfo(float damage_, DamageInfo.Type type_, Character source_, Vector3 momentum_, float stunChance_, float stunTime_, float painChance_, Vector3 epicenter_, float radius_, Consumable consumable_) : base(damage_, type_, WeaponData.AmmoType.Jacketed, source_, momentum_, stunChance_, stunTime_, painChance_, 100f)
	{
		consumable = consumable_;
		epicenter = epicenter_;
		radius = radius_;
	}
}
