/*
 * Base record for one instance of damage; the constructor copies the given values and settles the
 * stun and pain chances into fixed yes/no flags at creation.
 */
using System;
using UnityEngine;

public abstract class DamageInfo
{
	public enum Type
	{
		Melee,
		Laceration,
		Bullet,
		Explosion,
		Count
	}

	public enum HitZone
	{
		Default,
		Head
	}

	public float damage;
	public float actualDamage;
	public DamageInfo.Type type;
	public WeaponData.AmmoType ammoType;
	public Character source;
	public Vector3 momentum;
	public bool stunned;
	public float stunTime;
	public bool pained;
	public DamageInfo.HitZone hitZone;
	public float ragdollChance;
	
	public DamageInfo(float damage_, DamageInfo.Type type_, WeaponData.AmmoType ammoType_, Character source_, Vector3 momentum_, float stunChance_, float stunTime_, float painChance_, float ragdollChance_)
	{
		damage = damage_;
		actualDamage = damage;
		type = type_;
		ammoType= ammoType_;
		source = source_;
		momentum = momentum_;
		// Rolled once through Util.ChancePerTime, keyed by the source and a separate name per
		// effect, so stun and pain are decided independently.
		stunned = Util.ChancePerTime(stunChance_, source_, "make_stun", 1f);
		stunTime = stunTime_;
		pained = Util.ChancePerTime(painChance_, source_, "make_pain", 1f);
		hitZone = DamageInfo.HitZone.Default;
		ragdollChance = ragdollChance_;
	}
}
