/*
 * Keeps the player's persistent stats as XML-serializable fields and exposes them through a nested
 * Controller. The Controller's setters clamp values, raise change events on Singleton.events or
 * onXPChanged, and set flush after they change saved fields. The hard currency balance is read
 * from the wallet helper rather than from the saved field, while soft currency, RP and XP are
 * stored in the save. Update has to be called regularly: it adds elapsed time to the play and
 * level timers, fires play-time milestone events, and regenerates energy from the timestamp that
 * the energy setter writes.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;
using static Events;

using Zenmetor.RuntimeDataProtection;
public class StatsSave : BaseSave<StatsSave, StatsSave.Controller>
{
	// must contain only simple for xml serialization fields (no custom classes)
	[XmlAttribute]
	public float energy;
	[XmlAttribute]
	public long lastEnergyUpdateTime;
	[XmlAttribute]
	public float playingTime;
	[XmlAttribute]
	public float matEventTime;
	[XmlAttribute]
	public float levelTime;
	[XmlAttribute]
	public bool rateMeAccepted;
	[XmlAttribute]
	public bool facebookLoggedInOnce;
	
	/// <summary>
	/// These are Encrypted&lt;T&gt; wrappers. The controller reads them with explicit casts and
	/// assigns plain values to them.
	/// </summary>
	public Encrypted<int> hardCurrency = new Encrypted<int>( 0 );
	public Encrypted<int> softCurrency = new Encrypted<int>( 0 );
	public Encrypted<int> xp = new Encrypted<int>( 0 );
	public Encrypted<int> rp = new Encrypted<int>( 0 );
	public Encrypted<int> levelUpState = new Encrypted<int>( 0 );
	public Encrypted<int> tutorialSCReward = new Encrypted<int>( 0 );
	public string tutorialState = string.Empty;
	public Encrypted<float> hpFromBTNodes = new Encrypted<float>( 0f );
	/// <summary>
	/// Spin count for each mystery box id. An entry is created the first time
	/// SetMysteryBoxSpinCount is called for that id.
	/// </summary>
	public XmlDictionary< string, int > mysteryBoxSpinCount = new XmlDictionary< string, int >();
	/// <summary>
	/// Side tutorials already finished. CompleteSideTutorial stores each GameFeature at most once.
	/// </summary>
	public List<GameFeature> completedSideTutorials = new List<GameFeature>();
	[XmlAttribute]
	public int tutorialAnalyticsStep = -1;
	
	public class Controller : BaseController
	{
		/// <summary>
		/// Records that one energy tick was skipped because server time was unavailable, so that
		/// the next tick applies regeneration instead of skipping again.
		/// </summary>
		private bool _checkedServerTime;
		
		/// <summary>
		/// Receives the previous and new XP after each assignment to xp. It starts as an empty
		/// lambda, so it can be invoked without a null check.
		/// </summary>
		public System.Action<int,int> onXPChanged = (a,b)=>{};
		
	
		#region Currencies
		/// <summary>
		/// The getter reports the wallet helper's balance. The private setter writes the saved
		/// field, floors it at 0, and raises onHardCurrencyChanged with the previous and new saved
		/// values.
		/// </summary>
		public int hardCurrency
		{
			get
			{
				return GWalletHelper.GetBalance();
			}
			private set
			{
				int delta = (int)_save.hardCurrency;
				_save.hardCurrency = Mathf.Max( 0, value );
				
				Singleton.events.onHardCurrencyChanged( delta, (int)_save.hardCurrency );
				flush = true;
			}
		}
	
		public int softCurrency
		{
			get
			{
				return (int)_save.softCurrency;
			}
			// Floors the balance at 0, so going past zero stops at zero. The event receives the
			// previous and new values.
			private set
			{
				int delta = (int)_save.softCurrency;
				_save.softCurrency = Mathf.Max( 0, value );
				
				Singleton.events.onSoftCurrencyChanged( delta, (int)_save.softCurrency );
				flush = true;
			}
		}

		public int tutorialSCReward
		{
			get
			{
				return (int)_save.tutorialSCReward;
			}
			set
			{
				_save.tutorialSCReward = value;
				flush = true;
			}
		}

		public bool IsSideTutorialCompleted(GameFeature gameFeature)
		{
			// Does a linear search over the list. CompleteSideTutorial is what keeps entries
			// unique.
			return _save.completedSideTutorials.FindIndex(x => x == gameFeature) != -1;
		}

		public void CompleteSideTutorial(GameFeature gameFeature)
		{
			if (IsSideTutorialCompleted(gameFeature) == false)
			{
				_save.completedSideTutorials.Add(gameFeature);
				flush = true;
			}
		}

		public void CompleteAllSideTutorials()
		{
			// Unboxing each value to int requires GameFeature's underlying type to be int. Each
			// feature that gets newly completed sets flush.
			Array allGameFeatures = Enum.GetValues(typeof(GameFeature));
			foreach (var curStrEnum in allGameFeatures)
				if (!IsSideTutorialCompleted((GameFeature)(int)curStrEnum))
					CompleteSideTutorial((GameFeature)(int)curStrEnum);
		}

		//возвращает минусовую дельту если не хватает денег
		public int MoneyDelta( string currency, int money )
		{
			// Any currency name other than these three falls through to -1, so IsEnoughMoney
			// reports false for it. For example, a soft balance of 50 and a price of 80 gives -30.
			if( currency == "hard" )
			{
				return GWalletHelper.GetBalance() - money;
			}
			else if( currency == "soft" )
			{
				return softCurrency - money;
			}
			else if( currency == "rp" )
			{
				return rp - money;
			}
			
			return -1;
		}
		
		public bool IsEnoughMoney( string currency, int money )
		{
			return MoneyDelta( currency, money ) >= 0;
		}
		
		/// <summary>
		/// Returns true only when the currency is known and the balance covers the price. Hard
		/// currency is charged through the wallet helper, and the event is raised with the wallet
		/// balance before and after the charge.
		/// </summary>
		public bool SpendMoney( string currency, int money, string itemName, string itemCategory, string type="DEBIT_IN_APP_PURCHASE")
		{
			if( currency == "hard" )
			{
				Debug.Log("DEV::GWALLETMONEY"+GWalletHelper.GetBalance().ToString());
				if( GWalletHelper.GetBalance() - money >= 0 )
				{
					int prevValue = GWalletHelper.GetBalance();
					GWalletHelper.SubtractCurrency(money, type,itemCategory+": "+itemName);
					Singleton.events.onHardCurrencyChanged( prevValue, GWalletHelper.GetBalance() );
					
					return true;
				}
			}
			else if( currency == "soft" )
			{
				if( softCurrency - money >= 0 )
				{
					// The setter raises the soft currency event and sets flush. The wallet helper
					// and analytics are told only about positive amounts.
					softCurrency -= money;
					if(money > 0)
						GWalletHelper.SubtractSoftCurrency(money,"DEBIT_SC",itemCategory+": "+itemName);
					
					if( money > 0 )
						GameAnalytics.LogSCSpent( money, itemName, itemCategory );
					
					return true;
				}
			}
			
			
			else if( currency == "rp" )
			{
				return SpendRP( money, itemName, itemCategory );
			}
			
			return false;
		}
		
		public void EarnMoney( string currency, int money, string sourceType, string sourceName, string type="CREDIT_GC_PURCHASE" )
		{
			// For hard currency, an amount of zero or less changes nothing. Analytics also
			// requires non-empty source names, and both names must be non-null whenever money is
			// positive.
			if( currency == "hard" )
			{
				if(money > 0)
				{
					int prevValue = GWalletHelper.GetBalance();
					GWalletHelper.AddCurrency(money, type, sourceType);
					Singleton.events.onHardCurrencyChanged( prevValue, GWalletHelper.GetBalance() );
				}
				
				if( money > 0 && sourceType.Length > 0 && sourceName.Length > 0 )
					GameAnalytics.LogHCReceived( money, sourceType, sourceName );
			}
			else if( currency == "soft" )
			{
				// Soft currency is added even when money is negative, and the setter floors the
				// resulting balance at 0.
				softCurrency += money;
				
				if(money > 0)
					GWalletHelper.AddSoftCurrency(money,"CREDIT_SC",sourceType);
				
				if( money > 0 && sourceType.Length > 0 && sourceName.Length > 0 )
					GameAnalytics.LogSCReceived( money, sourceType, sourceName );
				
			}
			else if( currency == "rp" )
			{
				EarnRP( money, sourceType, sourceName );
			}
		}
		#endregion

		#region Mystery boxes

		public int GetMysteryBoxSpinCount(string mysteryBoxId)
		{
			int spins = 0;
			_save.mysteryBoxSpinCount.TryGetValue(mysteryBoxId, out spins);
			return spins;
		}

		public void SetMysteryBoxSpinCount(string mysteryBoxId, int count)
		{
			if (_save.mysteryBoxSpinCount.ContainsKey(mysteryBoxId))
				_save.mysteryBoxSpinCount[mysteryBoxId] = count;
			else
				_save.mysteryBoxSpinCount.Add(mysteryBoxId, count);
			flush = true;
		}

		public void AddMysteryBoxSpinCount( string mysteryBoxId, int count )
		{
			int currentCount = GetMysteryBoxSpinCount( mysteryBoxId );
			SetMysteryBoxSpinCount( mysteryBoxId, currentCount + count );
		}
		
		/// <summary>
		/// No floor is applied here, so subtracting more spins than are recorded leaves a negative
		/// count; for example, 2 minus 3 gives -1.
		/// </summary>
		public void SubMysteryBoxSpinCount( string mysteryBoxId, int count )
		{
			AddMysteryBoxSpinCount( mysteryBoxId, -count );
		}
		#endregion
		
		#region RP
		public int rp
		{
			get
			{
				return (int)_save.rp;
			}
			// Floors RP at 0 and raises onRpChanged with the previous and new values.
			private set
			{
				int delta = (int)_save.rp;
				_save.rp = Mathf.Max( 0, value );
				
				Singleton.events.onRpChanged( delta, (int)_save.rp );
				flush = true;
			}
		}
		
		public bool IsEnoughRP( int val )
		{
			return rp >= val;
		}
		
		public bool SpendRP( int val, string itemName, string itemCategory )
		{
			// The balance check is the only guard on spending. Analytics logs only positive
			// amounts.
			if( IsEnoughRP( val ) )
			{
				rp -= val;
				
				if( val > 0 )
					GameAnalytics.LogRPSpent( val, itemName, itemCategory );
				
				return true;
			}
			else
			{
				return false;
			}
		}
		
		public void EarnRP( int val, string sourceType, string sourceName )
		{
			// The rp setter floors the result at 0, so a negative val can lower RP but never below
			// zero.
			rp += val;
			
			if( val > 0 && sourceType.Length > 0 && sourceName.Length > 0 )
				GameAnalytics.LogRPReceived( val, sourceType, sourceName );
		}
		#endregion
		
		#region XP & Levels
		public int xp
		{
			get
			{
				return (int)_save.xp;
			}
			set
			{
				int prevXP = (int)_save.xp;
				// The previous level comes from the cached level, read before the saved XP
				// changes.
				int prevLevel = level;
				
				// XP is clamped to 0..Singleton.data.maxXP, and the cached level is then
				// recomputed from the clamped value.
				_save.xp = Mathf.Clamp( value, 0, Singleton.data.maxXP );
				
				currLevel = GetLevel( (int)_save.xp );
				// Any rise in level, even by several levels at once, sets a single pending
				// level-up, resets levelTime and refills energy. Losing levels does none of these.
				if( prevLevel < currLevel )
				{
					_save.levelUpState = (int)LevelUpState.CanShow;
					_save.levelTime = 0;
					
					FulfillEnergy();
				}
				
				flush = true;
				
				// Invalidates the cached progress, so levelProgress recomputes it on its next
				// read.
				_cachedLevelProgress = -1;
				
				onXPChanged.Invoke(prevXP, (int)_save.xp);
			}
		}
		
		//cached for increase performance
		private int currLevel = -1;
		
		
		/// <summary>
		/// A value of -1 means not computed yet. Once computed from xp, the value changes only
		/// through the xp setter.
		/// </summary>
		public int level
		{
			get
			{
			  return (currLevel != -1)? currLevel : currLevel = GetLevel( xp );
			}
		}
		
		public int nextLevelXP
		{
			get
			{
				return GetLevelXP( level+1 );
			}
		}
		
		public int prevLevelXP
		{
			get
			{
				return GetLevelXP( level-1 );
			}
		}
		
		public int currLevelXP
		{
			get
			{
				return GetLevelXP( level );
			}
		}
		
		/// <summary>
		/// Sums nextLevelXP for levels level-1 down to 1, so level 1 or below yields 0, and any
		/// level above maxLevel yields int.MaxValue. For example, GetLevelXP(3) adds the entries
		/// for levels 2 and 1.
		/// </summary>
		public int GetLevelXP( int level )
		{
			if( level > Singleton.data.maxLevel )
				return int.MaxValue;
			
			int levelXP = 0;
			level--;
			for( ; level > 0; level-- )
			{
				levelXP += Singleton.data.GetLevelData( level ).nextLevelXP;
			}
			return levelXP;
		}
		
		/// <summary>
		/// Walks the levels from 0, accumulating each level's nextLevelXP, and returns the level
		/// just before the first total that xp has not reached. For example, with 100 for level 0
		/// and 200 for level 1, xp 150 reaches totals 0 and 100 but not 300, giving 1. Reaching
		/// every total returns maxLevel, and level data must exist for 0..maxLevel.
		/// </summary>
		public int GetLevel( int xp )
		{
			int maxLevel = Singleton.data.maxLevel;
			int wholeXP = 0;
			for( int i = 0; i <= maxLevel; i++ )
			{
				LevelData levelData = Singleton.data.GetLevelData( i );
				if( xp >= wholeXP )
				{
					wholeXP += levelData.nextLevelXP;
				}
				else
				{
					return i - 1;
				}
			}
			
			return maxLevel;
		}
		
		/// <summary>
		/// A negative value marks the cache as stale, and the xp setter sets it back to -1.
		/// </summary>
		float _cachedLevelProgress = -1;
		
		//прогресс до сл. уровня 0..1
		public float levelProgress
		{
			get
			{
				// For example, if the current level starts at 300 XP and the next at 600, xp 450
				// gives 0.5. When the next level is past maxLevel, nextLevelXP is int.MaxValue, so
				// progress stays near 0.
				if( _cachedLevelProgress < 0 )
					_cachedLevelProgress = Mathf.Clamp01((float)(xp - currLevelXP) / (float)(nextLevelXP - currLevelXP));
				return _cachedLevelProgress;
			}
		}

		public int levelUpState
		{
			get
			{
				return (int)_save.levelUpState;
			}
			set
			{
				_save.levelUpState = value;
				flush = true;
			}
		}
		
		public void ResolveLevelUp()
		{
			// The state is cleared before rewards are granted, so repeated calls pay out only once
			// for each pending level-up.
			if( levelUpState == (int)LevelUpState.NotAvailable )
				return;
			
			levelUpState = (int)LevelUpState.NotAvailable;
			
			LevelData data = Singleton.data.GetCurrentLevelData();
			
			EarnMoney( "soft", data.rewardSoft, "LevelUp", "Reward", "CREDIT_IN_GAME_AWARD" );
			// The hard reward goes through EarnMoney, which ignores amounts of zero or less.
			EarnMoney( "hard", data.rewardHard, "LevelUp", "Reward", "CREDIT_IN_GAME_AWARD" );
			EarnRP( data.rewardRp, "LevelUp", "Reward" );
			
			GameAnalytics.LogPlayerLevelUp( level );
			
			// Energy is refilled here as well as in the xp setter.
			FulfillEnergy();
		}
		#endregion
		
		#region Health
		
		public float hpFromBTNodes
		{
			get
			{
				return (float)_save.hpFromBTNodes;
			}
			set
			{
				_save.hpFromBTNodes = value;
				flush = true;
			}
		}
		#endregion
		
		#region Rate me
		public bool rateMeAccepted
		{
			get
			{
				return _save.rateMeAccepted;
			}
			set
			{
				_save.rateMeAccepted = value;
				flush = true;
			}
		}
		#endregion
		
		#region tutorial
		public string tutorialState
		{
			get
			{
				return _save.tutorialState;
			}
			set
			{
				_save.tutorialState = value;
				flush = true;
			}
		}
		
		public int tutorialAnalyticsStep {
			get {
				return _save.tutorialAnalyticsStep;
			}
			set {
				_save.tutorialAnalyticsStep = value;
				flush = true;
			}
		}
		#endregion
		
		#region Mob event facebook
		public bool facebookLoggedInOnce
		{
			get
			{
				return _save.facebookLoggedInOnce;
			}
			set
			{
				_save.facebookLoggedInOnce = value;
				flush = true;
			}
		}
		#endregion
		#region Energy
		public float energy
		{
			get
			{
				return _save.energy;
			}
			// Clamps to 0..maxEnergy and stamps the current time. Update measures regeneration
			// from this stamp, so every assignment, including Update's own, restarts the
			// regeneration clock.
			set
			{
				float curEnergy = _save.energy;
				_save.energy = Mathf.Clamp( value, 0, maxEnergy );
				_save.lastEnergyUpdateTime = Util.UtcNow.Ticks;
				
				Singleton.events.onEnergyChanged( curEnergy, _save.energy );
			}
		}
		
		
		public float maxEnergy
		{
			get
			{
				return Singleton.data.common.maxEnergy;
			}
		}
		
		public float energyIncreasePerMin
		{
			get
			{
				return Singleton.data.common.energyIncreasePerMin;
			}
		}
		
		public void FulfillEnergy()
		{
			energy = maxEnergy;
		}
		
		public float MinutesLeftTillMaxEnergy()
		{
			return MinutesLeftTillEnergy( maxEnergy );
		}
		
		public float MinutesLeftTillEnergy( float energy )
		{
			// For example, a target of 10, current energy of 4 and a rate of 0.5 per minute gives
			// 12 minutes. A target at or below the current energy gives 0. The parameter shadows
			// the energy property.
			return Mathf.Max( 0f, ( energy - _save.energy ) * ( 1 / energyIncreasePerMin ) );
		}
		
		public float playingTime
		{
			get
			{
				return _save.playingTime;
			}
		}
		#endregion
		
		
		public bool IsDonator()
		{
			return false;
		}
		

		
		/// <summary>
		/// Meant to be called repeatedly. The play and level timers accumulate
		/// TimeControl.realTimeDelta.
		/// </summary>
		public void Update()
		{
			_save.playingTime += TimeControl.realTimeDelta;
			
			_save.levelTime += TimeControl.realTimeDelta;
			
			// Throttled through Util.DoRarely under its own key. The else-if chain sends at most
			// one milestone per check, and matEventTime records the highest milestone sent, so
			// each fires once. For example, playingTime 2000 with matEventTime 0 sends event_15
			// now and event_30 on the next check.
			if( Util.DoRarely( this, "MAT_EVENT", 1f ) )
			{
				if( _save.playingTime > 900 && _save.matEventTime < 900 )
				{
					string eventName = "event_15";
					_save.matEventTime = 900;
					AStats.MobileAppTracking.TrackAction( eventName );
					AStats.Kontagent.LogEvent( eventName );
					AStats.Nanigans.LogEvent( eventName, string.Empty );
					flush = true;
				}
				else if( _save.playingTime > 1800 && _save.matEventTime < 1800 )
				{
					string eventName = "event_30";
					_save.matEventTime = 1800;
					AStats.MobileAppTracking.TrackAction( eventName );
					AStats.Kontagent.LogEvent( eventName );
					AStats.Nanigans.LogEvent( eventName, string.Empty );
					flush = true;
				}
				else if( _save.playingTime > 3600 && _save.matEventTime < 3600 )
				{
					string eventName = "event_60";
					_save.matEventTime = 3600;
					AStats.MobileAppTracking.TrackAction( eventName );
					AStats.Kontagent.LogEvent( eventName );
					AStats.Nanigans.LogEvent( eventName, string.Empty );
					flush = true;
				}
			}
			
			if( Util.DoRarely( this, "ENERGY_UPDATE", 1f ) )
			{
				long utcNow = Util.UtcNow.Ticks;
				// Minutes since the last energy assignment. A negative gap, as when the clock
				// moves backwards, counts as 0.
				double timePassed = TimeSpan.FromTicks( utcNow - _save.lastEnergyUpdateTime ).TotalMinutes;
				if( timePassed < 0 )
					timePassed = 0;
				
				// After more than a minute, one tick is skipped while server time reads as
				// DateTime.MinValue. The flag lets the following tick go ahead even if server time
				// is still unavailable.
				if( timePassed > 1 )
				{
					DateTime serverTime = ServerTime.GetCurrentUTCTime();
					if ( serverTime == DateTime.MinValue && !_checkedServerTime )
					{
						_checkedServerTime = true;
						// This return leaves Update without touching the timestamp, so the whole
						// gap is applied on a later tick.
						return;
					}
					else
						_checkedServerTime = false;
				}
				else
				{
					_checkedServerTime = false;
				}

				var isOnShopScene = Singleton.game.isGameScene;
				
				// The addition goes through the energy setter, which restamps the time. When
				// isGameScene is true the increment is 0, but the elapsed time is still used up.
				// For example, 3 minutes at 2 per minute adds 6.
				energy += (float)(timePassed * (isOnShopScene ? 0 : energyIncreasePerMin));
			}
		}
	}
}
