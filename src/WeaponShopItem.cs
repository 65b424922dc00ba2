/*
 * Represents a shop entry for one weapon, read from XML as a weaponItem element that names a
 * weapon id. Ownership and equip state live in Singleton.playerInfo.weapons, and stats come from
 * the WeaponData that Singleton.data.weapons holds for that id, looked up again on every access
 * rather than cached. PurchaseForSecondPrice blocks soft-currency buys above the player's story
 * tier, spends the money and calls OnPurchase, while Give adds and equips the weapon.
 * SetupShopPlate paints a CommonShopItemPlate from this state, and the stat members turn base
 * fields, current fields and the player's summed upgrade node into display numbers.
 */
using System.Xml.Serialization;
using Zenmetor.Localization;
using System;
using System.Reflection;
using UnityEngine;

[XmlTypeAttribute(TypeName = "weaponItem")]
public class WeaponShopItem : CommonShopItem
{
	/// <summary>
	/// Key into Singleton.data.weapons and the player's weapon list; every lookup in this class
	/// goes through it.
	/// </summary>
	[XmlAttribute("weapon")]
	public string weapon;

	[XmlAttribute("lockedTextId")]
	public string lockedTextId;

	public WeaponShopItem()
	{
	}

	public override string GetShopPrefabPath()
	{
		return "WeaponShopItemPlate";
	}

	/// <summary>
	/// other is the target: its fields are passed by ref next to this item's values, and other must
	/// be a WeaponShopItem or the as cast yields null.
	/// </summary>
	public override void Override( ShopConfigItem other )
	{
		base.Override( other );

		WeaponShopItem item = other as WeaponShopItem;
		OverrideValue( ref item.lockedTextId, lockedTextId );
		OverrideValue( ref item.weapon, weapon );
	}

	/// <summary>
	/// A fresh instance receives this item's values through Override, so Clone depends on Override
	/// covering every field.
	/// </summary>
	public override ShopConfigItem Clone()
	{
		var clone = new WeaponShopItem(); 
		Override( clone );
		return clone;
	}

	public int tier
	{
		get { return GetWeaponData().tier; }
	}

    /// <summary>
    /// An owned weapon is always shown; otherwise the base class decides.
    /// </summary>
    public override bool readyToShow
    {
		get { return IsBought() ? true : base.readyToShow; }
	}

    /// <summary>
    /// Adds the weapon only when it is not already owned, then equips it either way, so giving a
    /// duplicate just equips it.
    /// </summary>
    public override void Give()
    {
        if( !Singleton.playerInfo.weapons.HasWeapon( weapon ) )
        {
            Singleton.playerInfo.weapons.AddWeapon( weapon );
        }
        
        Equip();
    }

	/// <summary>
	/// Each stat starts on a new line, so the text begins with a line break.
	/// </summary>
	public override string GetShopDescription()
	{
		string res = string.Empty;
		
		// Attribute names are matched by reflection against field names on WeaponData and the
		// upgrade summary.
		res += "\nAccuracy: " + GetUpgradedAttributeValue( "accuracy", "accuracyAdd" );
		// Shows the base value and the gain from upgrades, e.g. baseDPS 360 and upgradedDPS 420
		// give "DPS: 360 (+60)".
		res += "\nDPS: " + baseDPS + " (+" + (upgradedDPS - baseDPS) + ")";
		res += "\nFirepower: " + baseFirepower + " (+" + (upgradedFirepower - baseFirepower) + ")";

		return res;
	}

	public override void Equip()
    {
        Singleton.playerInfo.weapons.EquipWeapon( this.weapon );
    }

	public bool IsPurchased()
	{
		return Singleton.playerInfo.weapons.HasWeapon( this.weapon );
	}
	
	public override bool IsEquipped()
	{
		return Singleton.playerInfo.weapons.IsEquipped( weapon );
	}
	
	public override bool IsBought()
	{
		return Singleton.playerInfo.weapons.HasWeapon( this.weapon );
	}

	public override bool CanBeBought()
	{
		return !IsBought();
	}

	public override bool CanBeEquipped()
	{
		// Needs the weapon owned and not already equipped.
		return IsBought() && !IsEquipped();
	}

	public override bool CanBeUpgraded()
	{
		return IsBought() && true;
	}

    /// <summary>
    /// Zero or a negative price2 means no second price is offered.
    /// </summary>
    public bool IsSecondPriceAvailable()
    {
        return price2 > 0;
    }

    public bool IsDefaultPriceAvailable()
    {
        return price > 0;
    }

	/// <summary>
	/// The tier check runs before any money is examined. Spending happens only after IsEnoughMoney
	/// passes, and OnPurchase runs only when SpendMoney also reports success.
	/// </summary>
	public void PurchaseForSecondPrice()
	{
		// Soft currency is limited by story progress: a tier 3 weapon with storyTier 2 shows the
		// popup and returns without spending.
		if (currency2 == "soft" && tier > Singleton.playerInfo.missions.storyTier)
		{
			// Each currency symbol is wrapped in its color code and then reset to white, so the
			// popup text after it keeps the normal color.
			string scColor   = UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white);
			string scColorSc = UIUtil.ToNGUIString(UIUtil.HcColor) + UIUtil.HcSymbol + UIUtil.ToNGUIString(Color.white);
				
			Singleton.nui.ShowInfoPopup( Strings.GetString( "OOPS!" ),
					                     Strings.GetStringFormat( "You must reach Tier {0} to buy this weapon with {1}. You can buy Tier {0} weapons with {2} at this time.", 
					                                              this.tier, 
					                                              scColor, 
					                                              scColorSc ) );
			return;
		}
		
		bool success = false;
        
		if ( Singleton.playerInfo.stats.IsEnoughMoney( this.currency2, this.price2 ) )
		{
			success = Singleton.playerInfo.stats.SpendMoney( this.currency2, this.price2, id, GetCategory(), "DEBIT_IN_APP_PURCHASE" );
		}
        
		// Covers both a failed balance check and a SpendMoney call that returns false.
		if( !success )
		{
			Singleton.nui.ShowNotEnoughMoney( currency2, price2 );
		}
		else
		{
			OnPurchase(); 
		}       
    }

	public override void RefreshState()
	{
		this.onStateChange();
	}

	/// <summary>
	/// TryGetValue leaves res at its default when the id is absent from Singleton.data.weapons, and
	/// that default is what gets returned.
	/// </summary>
	public WeaponData GetWeaponData()
	{
		WeaponData res;
		Singleton.data.weapons.TryGetValue( this.weapon, out res );
		
		return res;
	}
	
	public override string GetUpgradeTreeId()
	{
		return GetWeaponData().upgradeTreeId;
	}
	
	public override string GetUpgradeTreeEntity()
	{
		return this.weapon;
	}
	
	public override void Check()
	{
	}
	
	/// <summary>
	/// Status precedence is Equipped, then Bought, then FOR SALE, and only Equipped gets the blue
	/// status background.
	/// </summary>
	public override void SetupShopPlate( BaseShopItemPlate plate_ )
	{
		base.SetupShopPlate( plate_ );

		CommonShopItemPlate plate = plate_ as CommonShopItemPlate;

		bool isEquipped = this.IsEquipped();
		bool isBought = this.IsBought();
		if ( isEquipped )
		{
			plate.statusLabel.text = Strings.GetString("Equipped");
			plate.SetStatusBackBlue( true );
		}
		else if ( isBought )
		{
			plate.statusLabel.text = Strings.GetString("Bought");
			plate.SetStatusBackBlue( false );
		}
		else
		{
			plate.statusLabel.text = Strings.GetString("FOR SALE");
			plate.SetStatusBackBlue( false );
		}
		// Owned weapons show their upgrade count instead of prices. For unowned ones only the
		// soft-price label is set, to the second price when there is one, and the hard-price label
		// is left as is.
		if ( isBought )
		{
			plate.alternativeLabel.text = Strings.GetStringFormat("UPGRADES:\n{0}", this.formattedUpgrades);
			plate.priceHardLabel.text = string.Empty;
			plate.priceSoftLabel.text = string.Empty;
		}
		else
		{
			plate.priceSoftLabel.text = this.IsSecondPriceAvailable() ? UIUtil.FormatCurrencyString (this.price2, this.currency2, true ) : string.Empty;
		}
		
        bool isTemporary = (GetWeaponData().operation == WeaponData.OperationType.TwoHanded);
        bool forAllTiers = (this.currency == "rp");
        // The badge appears for two-handed weapons or weapons priced in "rp", and is hidden
        // whenever the item is on sale.
        plate.tempBlock.SetActive((isTemporary || forAllTiers) && !IsOnSale());
        // When both cases apply, "ALL TIERS" wins over "EXPERIMENTAL".
        plate.tempLabel.text = forAllTiers ? Strings.GetString("ALL TIERS") : Strings.GetString("EXPERIMENTAL");
        plate.UpdateColor(forAllTiers);
        plate.SetTier( this.tier );
		// Power is compared only when the player owns weapons. For example, 120 against an
		// equipped weapon with 100 passes true, and with no weapons the flag is false.
		if ( Singleton.playerInfo.weapons.EnumerateWeapons().Length > 0 )
		{
            WeaponShopItem equippedWeapon = Singleton.shopData.GetWeaponShopItemByWeapon( Singleton.playerInfo.weapons.GetEquippedWeapon() );
            int power = this.power;    
            plate.SetPower( true, power, power >= equippedWeapon.power );
		}
		else
		{
			plate.SetPower( true, this.power, false );
		}
	}
	
	#region RAF
	/// <summary>
	/// The field named attributeName is read by reflection and converted via its string form to
	/// double and then float. A name with no matching field yields 0.
	/// </summary>
	public float GetBaseAttributeValue( string attributeName )
	{
		WeaponData w = GetWeaponData();
		FieldInfo fieldInfo = w.GetType().GetField( attributeName );
		return ( fieldInfo != null ) ? ( float )System.Convert.ToDouble( fieldInfo.GetValue( w ).ToString() ) : 0.0f;
	}

	/// <summary>
	/// Adds the field named attributeUpgradeName from the player's summed upgrade node to the base
	/// value, and adds 0 when that field is absent.
	/// </summary>
	public float GetUpgradedAttributeValue( string attributeName, string attributeUpgradeName )
	{
		WeaponData w = this.GetWeaponData();
		UpgradeTreeData.WeaponNodeData upgradeSummary = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade( this.weapon );
		FieldInfo upgradeFieldInfo = upgradeSummary.GetType().GetField( attributeUpgradeName );		

		return GetBaseAttributeValue( attributeName ) + ( ( upgradeFieldInfo != null ) ? float.Parse( upgradeFieldInfo.GetValue( upgradeSummary ).ToString() ) : 0.0f );
	}
	
	/// <summary>
	/// Average damage over the three target kinds times shots per second, truncated to int. For
	/// example, damage 30, 60 and 90 average 60, and rate 2 with a burst of 3 gives 6, so 360.
	/// </summary>
	public int baseDPS
	{
		get
		{
			WeaponData wd = this.GetWeaponData();
			float totalDmg =  ( wd.damageToHumansBase + wd.damageToRobotsBase + wd.damageToCoversBase ) / 3;
			// A burst count of zero or below counts as single shots.
			float totalRof = wd.rateOfFireBase * ( ( wd.burstNumShotsBase > 0 ) ? wd.burstNumShotsBase : 1 );
	
			return ( int ) ( totalDmg * totalRof );
		}
	}

	/// <summary>
	/// Same formula as baseDPS on the non-Base fields, and GetShopDescription shows the difference
	/// between the two.
	/// </summary>
	public int upgradedDPS
	{
		get
		{
			WeaponData wd = this.GetWeaponData();
			float dmgHum = wd.damageToHumans;
			float dmgRob = wd.damageToRobots;
			float dmgCov = wd.damageToCovers;
			float rateOfFire = wd.rateOfFire;
			float burstNumShots = wd.burstNumShots;

			float totalDmg =  ( dmgHum + dmgRob + dmgCov ) / 3;
			float totalRof = rateOfFire * ( ( burstNumShots > 0 ) ? burstNumShots : 1 );
	
			return ( int )( totalDmg * totalRof );
		}
	}

	/// <summary>
	/// Scales base DPS by pellet count and by how many shots the heat reduction covers per shot,
	/// then divides by accuracyBase + 1. For example, DPS 360 with 1 pellet, ratio 2 and
	/// accuracyBase 0.5 gives 480.
	/// </summary>
	public int baseFirepower
	{
		get
		{
			WeaponData wd = this.GetWeaponData();
			float totalDmg =  ( wd.damageToHumansBase + wd.damageToRobotsBase + wd.damageToCoversBase ) / 3;
			float totalRof = wd.rateOfFireBase * ( ( wd.burstNumShotsBase > 0 ) ? wd.burstNumShotsBase : 1 );
			// Pairs the non-Base heatReduceSpeedUsual with the base heatPerShotBase.
			float hpsPerHps = wd.heatReduceSpeedUsual / wd.heatPerShotBase;

			return ( int )( totalDmg * totalRof * wd.numPelletsBase * hpsPerHps / ( wd.accuracyBase + 1 ) );
		}
	}

	/// <summary>
	/// Same formula as baseFirepower on the non-Base fields, plus the summed upgrade node's
	/// heatReduceSpeedAdd on the heat reduction.
	/// </summary>
	public int upgradedFirepower
	{
		get
		{
			WeaponData wd = this.GetWeaponData();
			UpgradeTreeData.WeaponNodeData wud = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade( this.weapon );
			float accuracy = wd.accuracy;			
			float dmgHum = wd.damageToHumans;
			float dmgRob = wd.damageToRobots;
			float dmgCov = wd.damageToCovers;
			float rateOfFire = wd.rateOfFire;
			float burstNumShots = wd.burstNumShots;
			float heatReduceSpeed = wd.heatReduceSpeedUsual + wud.heatReduceSpeedAdd;
			float heatPerShot = wd.heatPerShot;
			float numPellets = wd.numPellets;

			float totalDmg =  ( dmgHum + dmgRob + dmgCov ) / 3;
			float totalRof = rateOfFire * ( ( burstNumShots > 0 ) ? burstNumShots : 1 );
			float hpsPerHps = heatReduceSpeed / heatPerShot;

			return ( int )( totalDmg * totalRof * numPellets * hpsPerHps / ( accuracy + 1 ) );
		}
	}
	
	#region CALC
	/// <summary>
	/// Sum of the three damages divided by coeff, e.g. 30 + 60 + 90 = 180 with coeff 3 gives 60.
	/// </summary>
	public static float GetDamage( float damageToHumans, float damageToRobots, float damageToCovers, float coeff )
	{
		return ( damageToHumans + damageToRobots + damageToCovers ) / coeff;
	}
	
	/// <summary>
	/// 3 whenever a second price exists; otherwise 2.4 for "hard" currency and 2.3 for any other.
	/// </summary>
	public float magicDamageCoeff
	{
		get
		{
			if ( price2 > 0 )
				return 3f;
	
			return ( this.currency == "hard" ) ? 2.4f : 2.3f;
		}
	}

	public float damageBase
	{
		get 
		{
			WeaponData wd = this.GetWeaponData();
			return GetDamage( wd.damageToHumansBase, wd.damageToRobotsBase, wd.damageToCoversBase, magicDamageCoeff );
		}
	}

	public float damage
	{
		get 
		{
			WeaponData wd = this.GetWeaponData();
			return GetDamage( wd.damageToHumans, wd.damageToRobots, wd.damageToCovers, magicDamageCoeff );
		}
	}

	public float damageMax { get; set; }

	/// <summary>
	/// Applies the node's per-target damage additions to the current damages before scaling, and
	/// the Without variant below subtracts them instead.
	/// </summary>
	public float GetDamageWithUpgrade( UpgradeTreeData.WeaponNodeData u )
	{
		WeaponData wd = this.GetWeaponData();
		return GetDamage( ( wd.damageToHumans + u.damageToHumansAdd ), ( wd.damageToRobots + u.damageToRobotsAdd ), ( wd.damageToCovers + u.damageToCoversAdd ), magicDamageCoeff );
	}

	public float GetDamageWithoutUpgrade( UpgradeTreeData.WeaponNodeData u )
	{
		WeaponData wd = this.GetWeaponData();
		return GetDamage( ( wd.damageToHumans - u.damageToHumansAdd ), ( wd.damageToRobots - u.damageToRobotsAdd ), ( wd.damageToCovers - u.damageToCoversAdd ), magicDamageCoeff );
	}
	
	/// <summary>
	/// Maps the raw value to 0–100: raw 0 gives 100, 1.65 gives 50, and 3.3 or more gives 0, while
	/// negative values clamp to 100.
	/// </summary>
	public static int GetAccuracy( float accuracy )
	{
		return Mathf.RoundToInt( ( 1 - Mathf.Clamp01( accuracy / 3.3f ) ) * 100 );
	}
			
	public float accuracyBase
	{
		get 
		{
			WeaponData wd = this.GetWeaponData();
			return WeaponShopItem.GetAccuracy( wd.accuracyBase );
		}
	}

	public float accuracy
	{
		get 
		{
			WeaponData wd = this.GetWeaponData();
			return WeaponShopItem.GetAccuracy( wd.accuracy );
		}
	}

	public int accuracyMax { get; set; }

	public float GetAccuracyWithUpgrade( UpgradeTreeData.WeaponNodeData u )
	{
		WeaponData wd = this.GetWeaponData();
		return GetAccuracy( wd.accuracy + u.accuracyAdd );
	}

	public float GetAccuracyWithoutUpgrade( UpgradeTreeData.WeaponNodeData u )
	{
		WeaponData wd = this.GetWeaponData();
		return GetAccuracy( wd.accuracy - u.accuracyAdd );
	}
	
	/// <summary>
	/// Returns its input unchanged, yet every rate-of-fire getter routes through it like the other
	/// stats.
	/// </summary>
	public static float GetRateOfFire( float rateOfFire )
	{
		return rateOfFire;
	}
	
	public float rateOfFireBase
	{
		get 
		{
			WeaponData wd = this.GetWeaponData();
			return WeaponShopItem.GetRateOfFire( wd.rateOfFireBase );
		}
	}

	public float rateOfFire
	{
		get 
		{
			WeaponData wd = this.GetWeaponData();
			return WeaponShopItem.GetRateOfFire( wd.rateOfFire );
		}
	}

	public float rateOfFireMax { get; set; }

	public float GetRateOfFireWithUpgrade( UpgradeTreeData.WeaponNodeData u )
	{
		WeaponData wd = this.GetWeaponData();
		return WeaponShopItem.GetRateOfFire( wd.rateOfFire + u.rateOfFireAdd );
	}

	public float GetRateOfFireWithoutUpgrade( UpgradeTreeData.WeaponNodeData u )
	{
		WeaponData wd = this.GetWeaponData();
		return WeaponShopItem.GetRateOfFire( wd.rateOfFire - u.rateOfFireAdd );
	}

	/// <summary>
	/// For example, heat 0.2 per shot at rate 10 with reduction 1 gives 1 / (2 - 1) = 1. When
	/// reduction exceeds heat produced, the negative result clamps to 0, and an exact balance
	/// divides by zero to positive infinity, which Max keeps.
	/// </summary>
	public static float GetOverheatTime( float heatPerShot, float rateOfFire, float heatReduceSpeed )
	{
		return Mathf.Max( 0f, 1 / (heatPerShot * rateOfFire - heatReduceSpeed) );
	}
	
	public float overheatTimeBase
	{
		get
		{
			WeaponData wd = this.GetWeaponData();
			return WeaponShopItem.GetOverheatTime( wd.heatPerShotBase, wd.rateOfFireBase, wd.heatReduceSpeedUsualBase );
		}
	}

	public float overheatTime
	{
		get
		{
			WeaponData wd = this.GetWeaponData();
			return WeaponShopItem.GetOverheatTime( wd.heatPerShot, wd.rateOfFire, wd.heatReduceSpeedUsual );
		}
	}

	public float overheatTimeMax { get; set; }

	public float GetOverheatTimeWithUpgrade( UpgradeTreeData.WeaponNodeData u )
	{
		WeaponData wd = this.GetWeaponData();
		return GetOverheatTime( ( wd.heatPerShot + u.heatPerShotAdd ), ( wd.rateOfFire + u.rateOfFireAdd ), ( wd.heatReduceSpeedUsual + u.heatReduceSpeedAdd ) );
	}

	public float GetOverheatTimeWithoutUpgrade( UpgradeTreeData.WeaponNodeData u )
	{
		WeaponData wd = this.GetWeaponData();
		return GetOverheatTime( ( wd.heatPerShot - u.heatPerShotAdd ), ( wd.rateOfFire - u.rateOfFireAdd ), ( wd.heatReduceSpeedUsual - u.heatReduceSpeedAdd ) );
	}

	public int powerBase
	{
		get
		{
			WeaponData wd = this.GetWeaponData();
			return wd.powerBase;
		}
	}

	public int power
	{
		get
		{
			WeaponData wd = this.GetWeaponData();
			return wd.power;
		}
	}

	public int powerMax { get; set; }

	/// <summary>
	/// Returns float even though power and powerAdd feed an integer-looking sum.
	/// </summary>
	public float GetPowerWithUpgrade( UpgradeTreeData.WeaponNodeData u )
	{
		return ( this.power + u.powerAdd );
	}

	public float GetPowerWithoutUpgrade( UpgradeTreeData.WeaponNodeData u )
	{
		return ( this.power - u.powerAdd );
	}
	#endregion
	#region SHOP
	/// <summary>
	/// The empty first argument leaves a leading space, e.g. power 12345 becomes " 12,345" under a
	/// culture with comma grouping.
	/// </summary>
	public string formattedPower
	{
		get
		{
			return string.Format( "{0} {1:#,###0}", string.Empty, power );
		}
	}

	/// <summary>
	/// Shows summed nodes over the maximum, e.g. "3/10".
	/// </summary>
	public string formattedUpgrades
	{
		get
		{
			UpgradeTreeData.WeaponNodeData upgradeSummary = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade( this.weapon );
    		return string.Format( "{0}/{1}", upgradeSummary.summedNodes, upgradeSummary.summedNodesMax );
		}
	}

	public float upgradeProgress
	{
		get
		{
			UpgradeTreeData.WeaponNodeData upgradeSummary = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade( this.weapon );
    		// The float cast avoids integer division, so 3 of 10 nodes gives 0.3, and the result
    		// is clamped to 0–1.
    		return Mathf.Clamp01( ( float )upgradeSummary.summedNodes / upgradeSummary.summedNodesMax );    
		}
	}
	#endregion
	#endregion
}
