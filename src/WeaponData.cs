/*
 * Describes a weapon as loaded data plus upgrade-adjusted values. Serialized fields hold base
 * stats, and most effective properties add the matching value from upgradeSumNode, the player's
 * summed upgrades for this weapon's name. RefreshUpgrades must run before any effective property
 * is read, because the node starts null and every getter except heatReduceSpeedUsual dereferences
 * it. Subclasses implement Create to build the runtime weapon, and TypeExtension maps the enums to
 * sprite, localized and shop group names.
 */
using System;
using UnityEngine;

public abstract class WeaponData : BaseData
{
	public enum Type
	{
		Stunner,
		Pistol,
		Shotgun,
		Smg,
		Assault,
		Machinegun,
		Sniper,
		Plasma,
		Railgun
	}

	public enum CartridgeType
	{
		NoCartridge,
		PistolCartridge,
		SMGCartridge,
		AssaultRifleCartridge,
		SniperRifleCartridge,
		MGCartridge,
		ShotgunShell
	}

	public enum AmmoType
	{
		Jacketed,
		ArmorPiercing,
		Incendiary,
		Electric,
		Cryo,
		Explosive,
		Plasma,
		Railgun,
		Cannon
	}

	public enum OperationType
	{
		OneHanded,
		TwoHanded,
		DualWield
	}

	public const WeaponData.AmmoType DefaultAmmunition = WeaponData.AmmoType.Jacketed;

	// Serialized
	//-----------
	public string name;
	public int tier;
	public WeaponData.Type type;
	public WeaponData.CartridgeType cartridge;
	public WeaponData.OperationType operation;
	public string modelPath;
	public string modelTexturePath;
	public string modelTextureNormalMapPath;
	public string modelTextureGlowMaskPath;
	public string modelGlowColor;
	public bool isAutomatic;
	public AmmoType ammunitionBase;
	public string shotSound = string.Empty;
	public string reloadingSound = string.Empty;

	// Base data
	public float damageToHumansBase; // deprecated
	public float damageToCoversBase; // deprecated
	public float damageToRobotsBase; // deprecated
	public float shockChanceBase;
	public float shockDPSBase;
	public float shockDurationBase;
	public int powerBase;
	public float bluedFactor;
	public float reloadingTimeBase = 1.0f;
	public float criticalMultiplierBase = 1.0f;
	public float accuracyBase = 3.0f;
	public float rateOfFireBase = 2.0f;
	public int numPelletsBase = 1;
	public float muzzleVelocityBase = 150.0f;

	// Burst shot
	public int burstNumShotsBase = 1;
	public float burstRateOfFireBase = 1.0f;

	// Overheatig
	public float heatPerShotBase = 0.03f;
	public float heatReduceSpeedUsualBase = 0.3f;
	public float heatReduceSpeedOverheatBase = 0.3f;
	public float heatReduceSpeedInCoverMultiplier = 2.0f;

	// Ammo tier
	public int maxAmmoBase = -1;
	public int ammoClipBase = -1;

	// Visual Effect
	public float maxAutofireDistance = float.PositiveInfinity;

	// upgrade tree id
	public string upgradeTreeId = "tree1";

	// shop screen pos and angle
	public string shopScreenOnListPos1 = string.Empty;
	public string shopScreenPos1 = string.Empty;
	public string shopScreenAngle1 = string.Empty;
	public string shopScreenOnListPos2 = string.Empty;
	public string shopScreenPos2 = string.Empty;
	public string shopScreenAngle2 = string.Empty;
	public float stunChanceBase;
	public float stunTimeBase;
	public float painChanceBase;
	
	// Field values including upgrades
	//--------------------------------
	public UpgradeTreeData.WeaponNodeData upgradeSumNode { get; private set; }

	public WeaponData.AmmoType ammunition {
		get {
			var ammo = this.upgradeSumNode.GetAmmoType();
			// An upgrade that names an ammo type replaces the base one; otherwise ammunitionBase
			// is used.
			return ammo.HasValue ? ammo.Value : this.ammunitionBase;
		}
	}
	public float reloadingTime {
		get { return this.reloadingTimeBase + this.upgradeSumNode.reloadingTimeAdd; }
	}
	public float criticalMultiplier {
		get { return this.criticalMultiplierBase + this.upgradeSumNode.criticalMultiplierAdd; }
	}
	public float accuracy {
		// Clamped at zero, e.g. a base of 3 with an upgrade of -4 gives 0 rather than -1.
		get { return Mathf.Max(0, this.accuracyBase + this.upgradeSumNode.accuracyAdd); }
	}
	public float rateOfFire {
		// Unlike accuracy, the remaining sums are not clamped, so a large negative upgrade can
		// yield a zero or negative value.
		get { return this.rateOfFireBase + this.upgradeSumNode.rateOfFireAdd; }
	}
	public int numPellets {
		get { return this.numPelletsBase + this.upgradeSumNode.numPelletsAdd; }
	}
	public float muzzleVelocity {
		get { return this.muzzleVelocityBase + this.upgradeSumNode.muzzleVelocityAdd; }
	}	
	public float damageToHumans {
		get { return this.damageToHumansBase + this.upgradeSumNode.damageToHumansAdd; }
	}
	public float damageToCovers {
		get { return this.damageToCoversBase + this.upgradeSumNode.damageToCoversAdd; }
	}
	public float damageToRobots {
		get { return this.damageToRobotsBase + this.upgradeSumNode.damageToRobotsAdd; }
	}
	public float shockChance {
		get { return this.shockChanceBase + this.upgradeSumNode.shockChanceAdd; }
	}
	public float shockDPS {
		get { return this.shockDPSBase + this.upgradeSumNode.shockDPSAdd; }
	}
	public float shockDuration {
		get { return this.shockDurationBase + this.upgradeSumNode.shockDurationAdd; }
	}
	public int power {
		get { return this.powerBase + this.upgradeSumNode.powerAdd; }
	}
	public int burstNumShots {
		get { return this.burstNumShotsBase + this.upgradeSumNode.burstNumShotsAdd; }
	}
	public float burstRateOfFire {
		get { return this.burstRateOfFireBase + this.upgradeSumNode.burstRateOfFireAdd; }
	}
	public int maxAmmo {
		// maxAmmoBase and ammoClipBase default to -1, and the upgrade addition applies to that
		// value too, e.g. -1 plus 0 stays -1.
		get { return this.maxAmmoBase + this.upgradeSumNode.maxAmmoAdd; }
	}
	public int ammoClip {
		get { return this.ammoClipBase + this.upgradeSumNode.ammoClipAdd; }
	}
	public float heatPerShot {
		get { return this.heatPerShotBase + this.upgradeSumNode.heatPerShotAdd; }
	}
	public float heatReduceSpeedUsual {
		get { return this.heatReduceSpeedUsualBase; } // reduction does not affect usual speed
	}
	public float heatReduceSpeedOverheat {
		get { return this.heatReduceSpeedOverheatBase + this.upgradeSumNode.heatReduceSpeedAdd; }
	}
	public float stunChance {
		// These three add upgrade fields that lack the Add suffix, but they combine with the base
		// the same way.
		get { return this.stunChanceBase + this.upgradeSumNode.stunChance; }
	}
	public float stunTime {
		get { return this.stunTimeBase + this.upgradeSumNode.stunTime; }
	}
	public float painChance {
		get { return this.painChanceBase + this.upgradeSumNode.painChance; }
	}
	
	/// <summary>
	/// Each concrete weapon data class builds its runtime Weapon here.
	/// </summary>
	public abstract Weapon Create();

	public override void Check ()
	{
		CheckResourcePath(modelPath);
		// A texture path containing commas is treated as a list and each trimmed entry is checked;
		// the normal map path is always checked as one entry.
		if(modelTexturePath != null && modelTexturePath.Contains(",")){
			foreach(string i in Util.Split(modelTexturePath, ",")){
				CheckResourcePath(i.Trim(), true);
			}
		} else {
			CheckResourcePath(modelTexturePath, true);
		}
		CheckResourcePath(modelTextureNormalMapPath, true);
		// The glow mask is split on commas whenever it is set, so a single path is handled as a
		// one-item list; a null value skips the check.
		if(modelTextureGlowMaskPath != null){
			foreach(string i in Util.Split(modelTextureGlowMaskPath, ",")){
				CheckResourcePath(i.Trim(), true);
			}
		}

	}
	
	public void RefreshUpgrades() {
		// Replaces the whole summary node, looked up by this weapon's name.
		this.upgradeSumNode = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(this.name);
	}
}

public static class TypeExtension {
	/// <summary>
	/// Appends Type to the enum name, e.g. Pistol becomes PistolType.
	/// </summary>
	public static string ToSpriteName(this WeaponData.Type t) {
		// Assuming that the spritename matches the EnumName
		return t.ToString() + "Type";
	}

	/// <summary>
	/// Only SMG, Shotgun, Railgun, Plasma and Machinegun have localized names; Stunner, Pistol,
	/// Assault and Sniper return the unlocalized text Unknown type, and plural picks the plural
	/// key.
	/// </summary>
	public static string ToLocalizedName(this WeaponData.Type t, bool plural = false) {
		switch(t) {
		case WeaponData.Type.Smg:
			return plural ? Zenmetor.Localization.Strings.GetString("SMGs") : Zenmetor.Localization.Strings.GetString("SMG");
		case WeaponData.Type.Shotgun:
			return plural ? Zenmetor.Localization.Strings.GetString("Shotguns") : Zenmetor.Localization.Strings.GetString("Shotgun");
		case WeaponData.Type.Railgun:
			return plural ? Zenmetor.Localization.Strings.GetString("Railguns") : Zenmetor.Localization.Strings.GetString("Railgun");
		case WeaponData.Type.Plasma:
			return plural ? Zenmetor.Localization.Strings.GetString("Plasmaguns") : Zenmetor.Localization.Strings.GetString("Plasmagun");
		case WeaponData.Type.Machinegun:
			// Machinegun is shown under the Minigun keys.
			return plural ? Zenmetor.Localization.Strings.GetString("Miniguns") : Zenmetor.Localization.Strings.GetString("Minigun");
		default:
			return "Unknown type";
		}
	}

	public static string ToLocalizedName(this WeaponData.AmmoType t) {
		// Each of the nine ammo types maps to its own localization key, so the fallback text is
		// reached only by values outside the enum.
		switch(t) {
		case WeaponData.AmmoType.ArmorPiercing:
			return  Zenmetor.Localization.Strings.GetString("Armor Piercing");
		case WeaponData.AmmoType.Cannon:
			return Zenmetor.Localization.Strings.GetString("Cannon");
		case WeaponData.AmmoType.Cryo:
			return Zenmetor.Localization.Strings.GetString("Cryo");
		case WeaponData.AmmoType.Electric:
			return Zenmetor.Localization.Strings.GetString("Electic");
		case WeaponData.AmmoType.Explosive:
			return Zenmetor.Localization.Strings.GetString("Explosive");
		case WeaponData.AmmoType.Incendiary:
			return Zenmetor.Localization.Strings.GetString("Incendiary");
		case WeaponData.AmmoType.Jacketed:
			return Zenmetor.Localization.Strings.GetString("Jacketed");
		case WeaponData.AmmoType.Plasma:
			return Zenmetor.Localization.Strings.GetString("Plasma");
		case WeaponData.AmmoType.Railgun:
			return Zenmetor.Localization.Strings.GetString("Railgun");
		default:
			return "Unknown type";
		}
	}

	public static string ToShopGroupName(this WeaponData.Type t) {
		// Assuming that the group names match the enum names in the data files. If not, this needs to be rewritten
		return t.ToString();
	}
}
