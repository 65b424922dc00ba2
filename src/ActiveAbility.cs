using UnityEngine;

//----------------------------------------------------------------------------
// An ability of the player (scan, point shooting): owned once, it is not used up but recharges for
// `_cooldown` seconds after each use.

public class ActiveAbility : Consumable
{
	protected float _cooldown;

	private float _lastUseTime;
	private bool _used;

	public ActiveAbility(ActiveAbilityData data) : base(data)
	{
		_cooldown = data.cooldown;
	}

	public override bool IsShownInActivePause()
	{
		return true;
	}

	public override bool IsReadyToConsume()
	{
		return count > 0 && GetRechargeProgress() >= 1f;
	}

	public override float GetRechargeProgress()
	{
		if (!_used || _cooldown <= 0f)
			return 1f;

		return Mathf.Clamp01((Time.time - _lastUseTime) / _cooldown);
	}

	protected override void OnConsumed()
	{
		_used = true;
		_lastUseTime = Time.time;
	}
}
