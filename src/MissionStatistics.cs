/*
 * Collects one mission's combat statistics by listening to global game events and adding up
 * per-weapon, per-consumable and per-enemy counts in keyed dictionaries, plus plain counters.
 * OnMissionStarted subscribes the handlers and starts a game-time stopwatch, and OnMissionExit
 * undoes both. Every handler ignores anything the player did not cause, except the kill handler,
 * which also counts kills by other damagers. Merge adds another instance's public numeric fields
 * and dictionaries into this one by reflection. GlobalStatistics extends it with lifetime counters
 * and per-ad-type bookkeeping.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public class MissionStatistics {

	/// <summary>
	/// Tracks whether the handlers are currently attached, so repeated start or exit calls do not
	/// attach them twice or detach them when they are not attached.
	/// </summary>
	bool _subscribed;
	public int scansUsed;
	public int weakSpotHits;

	public int informantKills;
	public int humansKilled;
	public int robotsKilled;
	public int pointShootingKills;
	public int killsByDrone;

	/// <summary>
	/// Private, so Merge does not visit it, and missionTime is a property; mission times are
	/// therefore not summed when stats are merged.
	/// </summary>
	StopwatchTimer _missionTimer = new StopwatchTimer( StopwatchTimer.TimeType.GameTime );

	public float missionTime
	{
		get { return _missionTimer.time; }
	}

	/// <summary>
	/// Sums across every (victim name, weapon name) key, so kills of the same enemy with different
	/// weapons all count.
	/// </summary>
	public int totalEnemyKills {
		get { return numEnemyKills.Values.Sum(); }
	}

	public int totalEnemyHits {
		get { return numEnemyHits.Values.Sum(); }
	}

	public int totalShots {
		get { return numWeaponShots.Values.Sum(); }
	}

	/// <summary>
	/// Hits divided by shots, or 0 when nothing was fired; for example 30 hits from 40 shots gives
	/// 0.75.
	/// </summary>
	public float accuracy {
		get { return totalShots != 0 ? ( ( float ) totalEnemyHits / totalShots ) : 0; }
	}

	public float totalDamageDone {
		get { return weaponDamage.Values.Sum(); }
	}

	public XmlDictionary<string, int> numWeaponShots = new XmlDictionary<string, int>();
	public XmlDictionary<string, float> weaponDamage = new XmlDictionary<string, float>();
	public XmlDictionary<string, int> numConsumablesUsed = new XmlDictionary<string, int>();
	/// <summary>
	/// Keyed by (victim name, weapon name); kills by a non-player damager use an empty weapon name.
	/// </summary>
	public XmlDictionary<KeyValuePair<string, string>, int> numEnemyHits = new XmlDictionary<KeyValuePair<string, string>, int>();
	public XmlDictionary<KeyValuePair<string, string>, int> numEnemyKills = new XmlDictionary<KeyValuePair<string, string>, int>();

	public void OnMissionStarted() {
		Subscribe( true );
		_missionTimer.Start();
	}

	public void OnMissionExit() {
		Subscribe( false );
		_missionTimer.Stop();
	}

	/// <summary>
	/// Each event field is passed by ref because += and -= build a new delegate, which must be
	/// written back into that field.
	/// </summary>
	void Subscribe( bool subscribe ) {
		if ( _subscribed == subscribe )
			return;

		var e = Singleton.events;
		Subscribe( ref e.onWeaponShot, OnWeaponShot, subscribe );
		Subscribe( ref e.onConsumed, OnConsumableUsed, subscribe );
		Subscribe( ref e.onDamage, OnDamage, subscribe );
		Subscribe( ref e.onKill, OnKill, subscribe );
		Subscribe( ref e.onScanModeStarted, OnScanModeStarted, subscribe );
		Subscribe( ref e.onScanModeStopped, OnScanModeStopped, subscribe );
		_subscribed = subscribe;
	}

	void Subscribe<T1>( ref System.Action<T1> a, System.Action<T1> b, bool subscribe ) {
		if ( subscribe ) {
			a += b;
		} else {
			a -= b;
		}
	}

	void Subscribe<T1, T2>( ref System.Action<T1, T2> a, System.Action<T1, T2> b, bool subscribe ) {
		if ( subscribe ) {
			a += b;
		} else {
			a -= b;
		}
	}

	void Subscribe<T1, T2, T3>( ref System.Action<T1, T2, T3> a, System.Action<T1, T2, T3> b, bool subscribe ) {
		if ( subscribe ) {
			a += b;
		} else {
			a -= b;
		}
	}

	/// <summary>
	/// Shots are keyed by weapon name, and only the player's shots count.
	/// </summary>
	void OnWeaponShot( Character source, Weapon weapon ) {
		if ( source is Player ) {
			Add( numWeaponShots, weapon.name, 1 );
		}
	}

	void OnConsumableUsed( Character source, Consumable consumable ) {
		if ( source is Player ) {
			Add( numConsumablesUsed, consumable.id, 1 );
		}
	}

	/// <summary>
	/// Damage and hits go to whatever weapon the player holds when the damage event fires, and
	/// there is no enemy check here.
	/// </summary>
	void OnDamage( Character damager, Character victim, DamageInfo damage ) {
		if ( damager is Player ) {
			var weapon = ( damager as Player ).inventory.weapon;
			Add( weaponDamage, ( weapon ).name, damage.actualDamage );
			Add( numEnemyHits, victim.GetName(), weapon.name, 1 );

			// A weak-spot hit counts only on a scanned bot, when the Rigidbody on the hit object,
			// or failing that the first one found in its children, is the bot's weak spot.
			if ( victim is Bot && damage is HitInfo ) {
				var bot = victim as Bot;
				if ( bot.IsScanned() ) {
					var hi = damage as HitInfo;
					if ( hi.hitObject ) {
						var rb = hi.hitObject.GetComponent<UnityEngine.Rigidbody>();
						rb = rb ? rb : hi.hitObject.GetComponentInChildren<UnityEngine.Rigidbody>();
						if ( rb && rb == bot.GetWeakSpot() ) {
							++weakSpotHits;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Kills are keyed only for enemy victims, and point-shooting and drone kills are counted only
	/// inside that check.
	/// </summary>
	void OnKill( Character damager, Character victim, DamageInfo damage ) {
		if ( victim.IsEnemy() ) {
			var weaponName = damager is Player ? ( damager as Player ).inventory.weapon.name : string.Empty;
			Add( numEnemyKills, victim.GetName(), weaponName, 1 );
			if ( damager is Player && ( damager as Player ).isPointShooting )
				++pointShootingKills;
			if ( damager is Drone )
				++killsByDrone;
		}
		// Informant, robot and human counts apply to any Bot victim, whoever the damager is; every
		// bot counts as either robot or human.
		var bot = victim as Bot;
		if ( bot != null ) {
			if ( bot.IsInformant() ) {
				++informantKills;
			}
			if ( bot.IsRobot() ) {
				++robotsKilled;
			} else {
				++humansKilled;
			}
		}
	}

	void OnScanModeStarted( float realTimeSinceStartup ) {
	}

	/// <summary>
	/// A scan is counted when scan mode ends, not when it starts.
	/// </summary>
	void OnScanModeStopped( float realTimeSinceStartup ) {
		++scansUsed;
	}

	/// <summary>
	/// Builds the pair key and then either inserts val or adds it to the stored value.
	/// </summary>
	void Add<TKey1, Tkey2>( XmlDictionary<KeyValuePair<TKey1, Tkey2>, float> dict, TKey1 key1, Tkey2 key2, float val ) {
		var key = new KeyValuePair<TKey1, Tkey2>( key1, key2 );
		dict[ key ] = dict.ContainsKey( key ) ? dict[ key ] + val : val;
	}

	void Add<TKey1, Tkey2>( XmlDictionary<KeyValuePair<TKey1, Tkey2>, int> dict, TKey1 key1, Tkey2 key2, int val ) {
		var key = new KeyValuePair<TKey1, Tkey2>( key1, key2 );
		dict[key] = dict.ContainsKey(key) ? dict[key] + val : val;
	}

	void Add<TKey>( XmlDictionary<TKey, float> dict, TKey key, float val ) {
		dict[ key ] = dict.ContainsKey( key ) ? dict[ key ] + val : val;
	}

	/// <summary>
	/// Inserts the key with val if missing, otherwise adds to it; for example a stored 2 plus 1
	/// becomes 3.
	/// </summary>
	void Add<TKey>( XmlDictionary<TKey, int> dict, TKey key, int val ) {
		dict[ key ] = dict.ContainsKey( key ) ? dict[ key ] + val : val;
	}

	/// <summary>
	/// Folds every entry of src into dict through the single-key Add, so keys present in both are
	/// summed and the rest are inserted.
	/// </summary>
	void Add<TKey>( XmlDictionary<TKey, int> dict, XmlDictionary<TKey, int> src ) {
		foreach ( var pair in src ) {
			Add( dict, pair.Key, pair.Value );
		}
	}

	void Add<TKey>( XmlDictionary<TKey, float> dict, XmlDictionary<TKey, float> src ) {
		foreach ( var pair in src ) {
			Add( dict, pair.Key, pair.Value );
		}
	}

	/// <summary>
	/// GetFields on MissionStatistics returns its public fields only, so private state and fields
	/// declared in a subclass are not merged. Dictionaries are tried first, with string keys and
	/// then pair keys. After that, int and float fields are summed, and other field types are left
	/// as they are.
	/// </summary>
	public void Merge( MissionStatistics otherStats ) {
		var fields = typeof(MissionStatistics).GetFields();

		foreach ( var field in fields ) {
			if ( MergeDict<string>( field, otherStats ) ) { continue; }
			if ( MergeDict<KeyValuePair<string, string>>( field, otherStats ) ) { continue; }

			if ( field.FieldType == typeof( float ) ) {
				field.SetValue( this, ( ( float ) field.GetValue( this ) + ( float ) field.GetValue( otherStats ) ) );
			} else if ( field.FieldType == typeof( int ) ) {
				field.SetValue( this, ( ( int ) field.GetValue( this ) + ( int ) field.GetValue( otherStats ) ) );
			}
		}
	}

	/// <summary>
	/// Returns true once the field is a float or int dictionary keyed by TKey and has been merged,
	/// so Merge skips its scalar checks.
	/// </summary>
	bool MergeDict<TKey>( FieldInfo field, MissionStatistics otherStats ) {
		if ( field.FieldType == typeof( XmlDictionary<TKey, float> ) ) {
			Add( field.GetValue( this ) as XmlDictionary<TKey, float>, field.GetValue( otherStats ) as XmlDictionary<TKey, float> );
			return true;
		}
		if ( field.FieldType == typeof( XmlDictionary<TKey, int> ) ) {
			Add( field.GetValue( this ) as XmlDictionary<TKey, int>, field.GetValue( otherStats ) as XmlDictionary<TKey, int> );
			return true;
		}
		return false;
	}
}

/// <summary>
/// Adds lifetime counters on top of the per-mission statistics, including mission results per class
/// and id, ad counts per ad type, tutorial progress and the last upgrade bought per weapon.
/// </summary>
public class GlobalStatistics : MissionStatistics {

	// basic stats
	public string lastMissionId;
	public int missionsCompleted;
	public int missionsFailed;
	public int missionsPlayed;
	public int iapsPurchased;
	public int sessionId;
	public int numRateMePrompts;
	public int numRateMeAcceptances;

	public int accumulatedTotalScore;
	public int previousMaximumTotalScore;

	public XmlDictionary<string, int> missionsCompletedByClass = new XmlDictionary<string, int>();
	public XmlDictionary<string, int> missionsFailedByClass = new XmlDictionary<string, int>();
	public XmlDictionary<string, int> missionsFailedById = new XmlDictionary<string, int>();

	// <key=adProviderId, value=numAds> Number of ads we have shown by ad provider
	// The key is the adType and the value is the number of the ads shown with this type
	public XmlDictionary<string, int> adCount = new XmlDictionary<string, int>();

	// Tutorial progress. '-1' if tutorial was not yet played or it was reloaded
	public int lastTutorialStepId = -1;

	// The name of the last purchased node and the weapon for this node.
	// <key=UpgradeTreeId, value=nodeId> where UpgradeTreeId = weaponName
	public XmlDictionary<string, string> lastUpgrade = new XmlDictionary<string, string>();

	// adAtttemps[adType] - Number of ads for a given ad type that we have tried to get. Shown or not.
	public int GetAdCountByType( string adType ) {
		// Missing ad types read as 0 instead of throwing.
		int adAttempts = 0;
		if ( adCount.TryGetValue( adType, out adAttempts ) ) {
			return adAttempts;
		}
		return 0;
	}

	// Fetching this value can involve dividing by zero and other weird corner cases.
	// If the average count is zero, return the average frequency as zero.
	// This doesn't really fit the normal interpretation of average frequency,
	// but it's more reasonable than allowing the game to crash or return an exceptional value.
	public int GetAdFreqByType( string adType ) {
		// Truncates to an int; for example a playingTime of 7200 with 4 ads gives 7200 / 3600 / 4
		// = 0.5, which becomes 0.
		int averageCountOfAd = GetAdCountByType( adType );
		return averageCountOfAd == 0 ? 0 : ( int ) ( Singleton.playerInfo.stats.playingTime / 3600.0f / averageCountOfAd );
	}

	public void SetAdCountByType( string adType, int val ) {
		adCount[ adType ] = val;
	}

	public void AddAdCountByType( string adType, int val ) {
		// Adds to the current count, starting from 0 for an unseen type.
		adCount[adType] = GetAdCountByType( adType ) + val;
	}
}
