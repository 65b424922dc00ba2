/*
 * Damage record for a direct hit that adds a critical modifier, an impact point and an optional
 * hit object; the ragdoll chance is 100 unless the caller passes one.
 */
using System;
using UnityEngine;

public class HitInfo : DamageInfo
{
	public float criticalMod;
	public Vector3 hitPoint;
	public GameObject hitObject;
	
	public HitInfo(float damage_, DamageInfo.Type type_, WeaponData.AmmoType ammoType_, Character source_, Vector3 momentum_, float stunChance_, float stunTime_, float painChance_, float criticalMod_, Vector3 hitPoint_, GameObject hitObject_ = null, float ragdollChance_ = 100f) : base(damage_, type_, ammoType_, source_, momentum_, stunChance_, stunTime_, painChance_, ragdollChance_)
	{
		criticalMod = criticalMod_;
		hitPoint = hitPoint_;
		hitObject = hitObject_;
	}
}
