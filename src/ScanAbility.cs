/*
 * An active ability whose stats start from ScanAbilityData and grow additively with each applied
 * upgrade node. When the ability is consumed, the stats are passed unchanged to the HUD's scan
 * activation.
 */
using UnityEngine;

public class ScanAbility : ActiveAbility
{
	// Attributes
	private float
		_accuracyModifier, 
		_timeSpeed, _damageModifier, 
		_weakSpotDamageModifier,
		_scanDuration, _modifierDuration;
	private ScanAbilityData _data;
	
	public ScanAbility (ScanAbilityData data) : base (data as ActiveAbilityData)
	{
		this._data = data;
		// Stats are copied into fields so that upgrades change this instance only.
		_accuracyModifier = _data.accuracyModifier;
		_timeSpeed = _data.timeSpeed;
		_damageModifier = _data.damageModifier;
		_weakSpotDamageModifier = _data.weakSpotDamageModifier;
		_scanDuration = _data.scanDuration;
		_modifierDuration = _data.modifierDuration;
	}

	/// <summary>
	/// Excluded from the active-pause display.
	/// </summary>
	public override bool IsShownInActivePause(){
		return false;
	}
	
	public override void ApplyUpgrade (UpgradeTreeData.StatNodeData upgrade)
	{
		// Every stat, including the inherited cooldown, adds the node's value. Applying the same
		// node twice adds it twice, and negative values lower the stat.
		_cooldown += upgrade.scanCooldown;
		_accuracyModifier += upgrade.scanAccuracyModifier;
		_timeSpeed += upgrade.scanTimeSpeed;
		_damageModifier += upgrade.scanDamageModifier;
		_weakSpotDamageModifier += upgrade.scanWeakSpotDamageModifier;
		_scanDuration += upgrade.scanDuration;
		_modifierDuration += upgrade.scanModifierDuration;
	}

	protected override void OnConsume(){
		Singleton.nui.hud.ActivateScan(_accuracyModifier, _timeSpeed, _damageModifier, _weakSpotDamageModifier, _scanDuration, _modifierDuration);
	}
	
}
