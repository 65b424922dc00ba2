/*
 * Builds and sends analytics events. Each public Log* method stores its own values in static
 * fields and then calls Log. Log refreshes a shared static key/value buffer with build, player and
 * mission state, adds or removes parameter groups based on the event code in st2, drops empty
 * values, turns the buffer into a JSON-like string and passes it with the event name to the AStats
 * loggers. The buffer and the stored fields persist between calls, so a value set for one event
 * can reach later events until it is overwritten or cleared. Game state is read through Singleton,
 * and most paths return defaults or do nothing when it doesn't exist.
 */
using Zenmetor;
using Zenmetor.AdSystem;
using Zenmetor.DynamicContentPipeline;
using Zenmetor.Localization;
using Zenmetor.UnityBuildSystem;
using System.Collections.Generic;
using UnityEngine;

public static class GameAnalytics
{
  public enum HCSourceType
  {
    IAP,
    Game,
    Tapjoy,
    AdColony
  }

  public enum SCSourceType
  {
    IAP,
    Game
  }

  public enum RPSourceType
  {
    IAP,
    Game
  }

  /// <summary>
  /// Returned by the paymentGroup property; only Payers makes the "hm" parameter "1".
  /// </summary>
  public enum PaymentGroup
  {
    Payers,
    NonPayers,
    Unknown
  }

  /// <summary>
  /// Scratch list for CompactBuffer. Entries can't be removed from _buffer while it is being
  /// enumerated, so keys are gathered here first; the list is cleared at the start of each use.
  /// </summary>
  static List < string > _compactKeys = new List < string > ();
  /// <summary>
  /// Parameter map shared by every event. Log refreshes it on each call, and because it is static,
  /// any key that isn't overwritten or removed carries over from the previous event.
  /// </summary>
  static Dictionary < string, string > _buffer = new Dictionary < string, string > ();

  /// <summary>
  /// Keys a group removes when its event doesn't want that group. Each array must list every key
  /// its Buffer* method writes, or that key would stay in _buffer and be sent with unrelated
  /// events.
  /// </summary>
  static string[] CustomWeaponDataParameters =
  {
    "opp", "pw", "pdps", "pwtu", "pwst",
    "suitup", "sugc"
  };

  static string[] CustomUpgradesParameters =
  {
    "ut", "uc", "mu"
  };

  static string[] MysteryBoxDataParameters =
  {
    "b_name", "b_type", "b_cont"
  };

  static string[] IAPDataParameters =
  {
    "transaction_id", "iap_origin",
    "fail_code", "iap_pack", "iap_type"
  };

  static string[] EconomyDataParameters =
  {
    "source_name", "source_type", "item_name",
    "item_category", "cur", "amt", "no", "nn"
  };

  static string[] AdDataParameters =
  {
    "ad_type", "campaign_id", "conversion_award", "conversion_revenue", "freq_cap"
  };

  static string[] IGCDataParameters =
  {
    "hetot", "drtot", "retot",
    "hest", "dron", "revu"
  };

  static string[] ProgressionDataParameters =
  {
    "step_number"
  };

  static string[] PushDataParameters =
  {
    "campaign_id", "text"
  };

  /// <summary>
  /// Values held for the next IAP event. _iapOrigin is set only by LogAddCurrencyClicked, so
  /// purchase, cancel, fail and success events carry the origin from the most recent add-currency
  /// click.
  /// </summary>
  static string _iapTransactionId = string.Empty;
  static string _iapOrigin        = string.Empty;
  static string _iapFailCode      = string.Empty;
  static string _iapPack          = string.Empty;
  static string _iapType          = string.Empty;

  /// <summary>
  /// Values held for the next economy event. The two node fields are filled by
  /// LogBreakthroughNodeOutcome and cleared after the next currency event, so they attach to
  /// exactly that one event.
  /// </summary>
  static string _ecoSourceName     = string.Empty;
  static string _ecoSourceType     = string.Empty;
  static string _ecoItemName       = string.Empty;
  static string _ecoItemCategory   = string.Empty;
  static string _ecoCurrency       = string.Empty;
  static string _ecoAmount         = string.Empty;
  static string _ecoNodeOutcome    = string.Empty;
  static string _ecoNodeCounter    = string.Empty;

  /// <summary>
  /// Mystery box values are never reset. They are only sent on MBOX_CONTENT, which always sets them
  /// first.
  /// </summary>
  static string _mysteryBoxName    = string.Empty;
  static string _mysteryBoxType    = string.Empty;
  static string _mysteryBoxContent = string.Empty;

  /// <summary>
  /// Ad and push values set by the LogAd* and LogPushDisplay methods before they call Log.
  /// </summary>
  static string _adType               = string.Empty;
  static string _adCampaignId         = string.Empty;
  static string _adConversionAward    = string.Empty;
  static string _pushCampaignId       = string.Empty;
  static string _pushText             = string.Empty;

  /// <summary>
  /// Keeps ASCII digits, uppercase and lowercase letters, and turns every other character into an
  /// underscore, including spaces, punctuation and non-ASCII letters.
  /// </summary>
  private static char Kontagenize(char c)
  {
    if(c >= 0x30 && c <= 0x39 || c >= 0x41 && c <= 0x5A || c >= 0x61 && c <= 0x7A)
      return c;
    else
      return '_';
  }

  /// <summary>
  /// Cleans each character, then cuts the result to at most 32 characters. For example, "Buy 2x
  /// Pack!" becomes "Buy_2x_Pack_", which is short enough to keep whole. A null string throws,
  /// because foreach enumerates it.
  /// </summary>
  private static string Kontagenize(string s)
  {
    string _s = string.Empty;

    foreach(char c in s)
      _s += Kontagenize(c);

    /*
      Kontagent throws an exception for strings longer 32 chars, so the string is cut
    */
    if(_s.Length > 32)
      _s = _s.Remove(32, _s.Length - 32);

    return _s;
  }

  /// <summary>
  /// Removes the fixed product-id prefix before cleaning, so the rest of the product id gets the
  /// full 32 characters.
  /// </summary>
  private static string KontagenizeIAP(string s)
  {
    return Kontagenize(s.Replace("com.zenmetor.robocop.", string.Empty));
  }

  private static MissionData GetLastMission()
  {
    // Null when Singleton doesn't exist; callers treat null as no mission and send empty strings.
    return Singleton.Exists() ? Singleton.game.lastMission : null;
  }

  private static string GetMissionType(MissionData mission)
  {
    return mission != null ? mission.@class : string.Empty;
  }

  /// <summary>
  /// Level attached to most events: the analyticsN of the mission stored as lastMissionId. It is 0
  /// when there is no Singleton, no stored id, or the id isn't in the mission table.
  /// </summary>
  private static int GetAnalyticsLevel()
  {
    if(!Singleton.Exists())
      return 0;
      
    string currentMissionId = Singleton.statistics.globalStatistics.lastMissionId;
    if (string.IsNullOrEmpty(currentMissionId) || !Singleton.data.missions.ContainsKey(currentMissionId))
      return 0;

    MissionData missionData = Singleton.data.missions[currentMissionId];
    return missionData.analyticsN;
  }

  /// <summary>
  /// Highest upgradedFirepower among all owned weapons, skipping weapons without a shop item. For
  /// example, shop values 40 and 75 plus one weapon without an item give 75; the result is 0 when
  /// no weapon qualifies.
  /// </summary>
  private static int GetOverallPlayerPower()
  {
    if(!Singleton.Exists())
      return 0;

    int power = 0;

    string[] weapons = Singleton.playerInfo.weapons.EnumerateWeapons();

    foreach(string w in weapons)
    {
      WeaponShopItem item = Singleton.shopData.GetWeaponShopItemByWeapon(w);

      if(item != null && power < item.upgradedFirepower)
        power = item.upgradedFirepower;
    }

    return power;
  }

  private static string GetPrimaryWeapon()
  {
    if(!Singleton.Exists())
      return string.Empty;

    return Singleton.playerInfo.weapons.GetEquippedWeapon();
  }

  /// <summary>
  /// DPS from the equipped weapon's shop item, or 0 when that weapon has no shop item.
  /// </summary>
  private static int GetPrimaryWeaponDPS()
  {
    if(!Singleton.Exists())
      return 0;

    string primaryWeapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
    WeaponShopItem item  = Singleton.shopData.GetWeaponShopItemByWeapon(Singleton.playerInfo.weapons.GetEquippedWeapon());

    return item != null ? Singleton.shopData.GetWeaponShopItemByWeapon(primaryWeapon).upgradedDPS : 0;
  }

  /// <summary>
  /// Counts the nodes in the equipped weapon's upgrade tree that the player has upgraded for that
  /// weapon. Returns 0 when the weapon or tree lookup gives null.
  /// </summary>
  private static int GetPrimaryWeaponTotalUpgrade()
  {
    if(!Singleton.Exists())
      return 0;

    string primaryWeapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
    WeaponData weaponData = Singleton.data.weapons[primaryWeapon];
    if(weaponData == null)
      return 0;

    UpgradeTreeData treeData = Singleton.data.upgradeTrees[weaponData.upgradeTreeId];
    if(treeData == null)
      return 0;

    int amount = 0;

    foreach(UpgradeTreeData.NodeData node in treeData.GetAllNodes())
      if(Singleton.playerInfo.upgrades.IsUpgraded(primaryWeapon, node))
        amount++;

    return amount;
  }

  /// <summary>
  /// Total number of nodes in the equipped weapon's upgrade tree, counted by enumeration, with the
  /// same null fallbacks as the upgraded count.
  /// </summary>
  private static int GetPrimaryWeaponMaxUpgrade()
  {
    if(!Singleton.Exists())
      return 0;

    string primaryWeapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
    WeaponData weaponData = Singleton.data.weapons[primaryWeapon];
    if(weaponData == null)
      return 0;

    UpgradeTreeData treeData = Singleton.data.upgradeTrees[weaponData.upgradeTreeId];
    if(treeData == null)
      return 0;

    int amount = 0;

    foreach(UpgradeTreeData.NodeData node in treeData.GetAllNodes())
      amount++;

    return amount;
  }

  /// <summary>
  /// Packs four effective stats of the equipped weapon, each the base value plus the summed
  /// upgrades, into a dotted string of whole numbers. Each number is padded with leading zeros to
  /// three digits.
  /// </summary>
  private static string GetPrimaryWeaponStats()
  {
    if(!Singleton.Exists())
      return string.Empty;

    string primaryWeapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
    WeaponData weaponData = Singleton.data.weapons[primaryWeapon];
    if(weaponData == null)
      return string.Empty;

    UpgradeTreeData treeData = Singleton.data.upgradeTrees[weaponData.upgradeTreeId];
    if(treeData == null)
      return string.Empty;

    UpgradeTreeData.WeaponNodeData nodeData = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(primaryWeapon);

    float accuracy       = weaponData.accuracy           + nodeData.accuracyAdd;
    float dpsToCover     = weaponData.damageToCovers     + nodeData.damageToCoversAdd;
    float dpsToHuman     = weaponData.damageToHumans     + nodeData.damageToHumansAdd;
    float dpsToRobot     = weaponData.damageToRobots     + nodeData.damageToRobotsAdd;
    // The damage figure is the plain average of the three target-type damages; for example, 90,
    // 120 and 150 give 120.
    float dps            = (dpsToCover + dpsToHuman + dpsToRobot) / 3;

    // The heat figure is the reciprocal of the combined overheat cooldown speed, so a speed of 4
    // gives 0.25, which truncates to 000.
    float heatReduction  = 1.0f / (weaponData.heatReduceSpeedOverheat + nodeData.heatReduceSpeedAdd);
    // Rate of fire is multiplied by shots per burst only when that count is above 1. For example,
    // rate 4 with 3-shot bursts gives 12, while single shots leave it at 4.
    float rof            = (weaponData.rateOfFire + nodeData.rateOfFireAdd) * (weaponData.burstNumShots + nodeData.burstNumShotsAdd > 1 ? weaponData.burstNumShots + nodeData.burstNumShotsAdd : 1);

    string stats         = string.Empty;

    foreach(float stat in new float[]{accuracy, dps, heatReduction, rof})
    {
      if(stats.Length != 0)
        stats += ".";

      string len = ((int)stat).ToString();
      while(len.Length < 3)
        len = "0" + len;

      stats += len;
    }

    return stats;
  }

  /// <summary>
  /// Pair of the equipped weapon's summed upgrade node count and the id of its last recorded
  /// upgrade. The id is empty when none is stored for that weapon.
  /// </summary>
  private static KeyValuePair < int, string > GetPrimaryWeaponUpgrade()
  {
    if(!Singleton.Exists())
      return new KeyValuePair < int, string > (0, string.Empty);

    string primaryWeapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
    UpgradeTreeData.WeaponNodeData node = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(primaryWeapon);
    int upCount = node.summedNodes;

    string upId;
    if(!Singleton.statistics.globalStatistics.lastUpgrade.TryGetValue(primaryWeapon, out upId))
      upId = string.Empty;

    return new KeyValuePair < int, string > (upCount, upId);
  }

  /// <summary>
  /// Same pair for the suit: its upgrade level and the last upgrade id stored under the "player"
  /// key.
  /// </summary>
  private static KeyValuePair < int, string > GetSuitUpgrade()
  {
    if(!Singleton.Exists())
      return new KeyValuePair < int, string > (0, string.Empty);

    string upId;
    if(!Singleton.statistics.globalStatistics.lastUpgrade.TryGetValue("player", out upId))
      upId = string.Empty;

    return new KeyValuePair < int, string > (Singleton.playerInfo.upgrades.GetSuitUpgradesLevel(), upId);
  }

  /// <summary>
  /// Writes the parameters sent with every event, overwriting the previous event's values. Mission
  /// fields are empty when there is no last mission, and CompactBuffer then drops them.
  /// </summary>
  private static void BufferStandartDataParameters(int analyticsLevel)
  {
    if(!Singleton.Exists())
      return;

    MissionData lastMission = GetLastMission();

    _buffer[ "bundle_ver" ]   = BuildInfo.bundleVersion;
    // The variant is empty when no A/B resolution is present.
    _buffer[ "ab_variant" ]   = DynamicContent.ABTestingResolution != null ? DynamicContent.ABTestingResolution.VariantId : string.Empty;
    _buffer[ "loc" ]          = Strings.Locale;
    _buffer[ "level" ]        = analyticsLevel.ToString();
    _buffer[ "hm" ]           = paymentGroup == PaymentGroup.Payers ? "1" : "0";
    _buffer[ "hc" ]           = Singleton.playerInfo.stats.hardCurrency.ToString();
    _buffer[ "sc" ]           = Singleton.playerInfo.stats.softCurrency.ToString();
    _buffer[ "rp" ]           = Singleton.playerInfo.stats.rp.ToString();
    _buffer[ "pl" ]           = Singleton.playerInfo.stats.level.ToString();
    _buffer[ "mt" ]           = GetMissionType(lastMission);
    _buffer[ "md" ]           = lastMission != null ? lastMission.diffMod : string.Empty;
    _buffer[ "ml" ]           = lastMission != null ? lastMission.n.ToString() : string.Empty;
    _buffer[ "mtr" ]          = lastMission != null ? lastMission.tier.ToString() : string.Empty;
    _buffer[ "mid" ]          = lastMission != null ? lastMission.id : string.Empty;
    _buffer[ "exp" ]          = Singleton.playerInfo.stats.xp.ToString();
    _buffer[ "tig" ]          = Singleton.playerInfo.stats.playingTime.ToString();
    _buffer[ "sid" ]          = Singleton.playerInfo.statistics.globalStatistics.sessionId.ToString();
  }

  /// <summary>
  /// Each Buffer*Parameters method either writes its group's keys (write true) or removes every key
  /// in its parameter array. A group therefore appears only on the events Log selects for it.
  /// </summary>
  private static void BufferCustomWeaponDataParameters(bool write)
  {
    if(!Singleton.Exists())
      return;

    if(write)
    {
      _buffer[ "opp" ]    = GetOverallPlayerPower().ToString();
      _buffer[ "pw" ]     = GetPrimaryWeapon();
      _buffer[ "pdps" ]   = GetPrimaryWeaponDPS().ToString();
      _buffer[ "pwtu" ]   = GetPrimaryWeaponTotalUpgrade().ToString();
      _buffer[ "pwst" ]   = GetPrimaryWeaponStats();

      // The suit upgrade id goes under "suitup" and its level under "sugc".
      KeyValuePair < int, string > suitUpgrade = GetSuitUpgrade();
      _buffer[ "suitup" ] = suitUpgrade.Value;
      _buffer[ "sugc" ]   = suitUpgrade.Key.ToString();
    }
    else
    {
      for(int i = 0; i < CustomWeaponDataParameters.Length; i++)
        if(_buffer.ContainsKey(CustomWeaponDataParameters[i]))
          _buffer.Remove(CustomWeaponDataParameters[i]);
    }
  }

  private static void BufferCustomUpgradesParameters(bool write)
  {
    if(!Singleton.Exists())
      return;

    if(write)
    {
      // The weapon upgrade id goes under "ut" and the summed node count under "uc".
      KeyValuePair < int, string > weaponUpgrade = GetPrimaryWeaponUpgrade();
      _buffer[ "ut" ] = weaponUpgrade.Value;
      _buffer[ "uc" ] = weaponUpgrade.Key.ToString();
    }
    else
    {
      for(int i = 0; i < CustomUpgradesParameters.Length; i++)
        if(_buffer.ContainsKey(CustomUpgradesParameters[i]))
          _buffer.Remove(CustomUpgradesParameters[i]);
    }
  }

  private static void BufferMysteryBoxDataParameters(bool write)
  {
    if(!Singleton.Exists())
      return;

    if(write)
    {
      _buffer[ "b_name" ] = _mysteryBoxName;
      _buffer[ "b_type" ] = _mysteryBoxType;
      _buffer[ "b_cont" ] = _mysteryBoxContent;
    }
    else
    {
      for(int i = 0; i < MysteryBoxDataParameters.Length; i++)
        if(_buffer.ContainsKey(MysteryBoxDataParameters[i]))
          _buffer.Remove(MysteryBoxDataParameters[i]);
    }
  }

  private static void BufferIAPDataParameters(bool write)
  {
    if(!Singleton.Exists())
      return;

    if(write)
    {
      _buffer[ "transaction_id" ] = _iapTransactionId;
      _buffer[ "iap_origin" ]     = _iapOrigin;
      _buffer[ "fail_code" ]      = _iapFailCode;
      _buffer[ "iap_pack" ]       = _iapPack;
      _buffer[ "iap_type" ]       = _iapType;
    }
    else
    {
      for(int i = 0; i < IAPDataParameters.Length; i++)
        if(_buffer.ContainsKey(IAPDataParameters[i]))
          _buffer.Remove(IAPDataParameters[i]);
    }
  }

  private static void BufferEconomyDataParameters(bool write)
  {
    if(!Singleton.Exists())
      return;

    if(write)
    {
      _buffer[ "source_name" ]   = _ecoSourceName;
      _buffer[ "source_type" ]   = _ecoSourceType;
      _buffer[ "item_name" ]     = _ecoItemName;
      _buffer[ "item_category" ] = _ecoItemCategory;
      _buffer[ "cur" ]           = _ecoCurrency;
      _buffer[ "amt" ]           = _ecoAmount;
      _buffer[ "no" ]            = _ecoNodeOutcome;
      _buffer[ "nn" ]            = _ecoNodeCounter;
    }
    else
    {
      for(int i = 0; i < EconomyDataParameters.Length; i++)
        if(_buffer.ContainsKey(EconomyDataParameters[i]))
          _buffer.Remove(EconomyDataParameters[i]);
    }
  }

  private static void BufferAdDataParameters(bool write)
  {
    if(!Singleton.Exists())
      return;

    if(write)
    {
      _buffer[ "ad_type" ]          = _adType;
      _buffer[ "campaign_id" ]      = _adCampaignId;
      _buffer[ "conversion_award" ] = _adConversionAward;
      // The frequency is looked up by the stored ad type, which is empty on conversion events.
      _buffer[ "freq_cap" ]         = Singleton.playerInfo.statistics.globalStatistics.GetAdFreqByType(_adType).ToString();
    }
    else
    {
      for(int i = 0; i < AdDataParameters.Length; i++)
        if(_buffer.ContainsKey(AdDataParameters[i]))
          _buffer.Remove(AdDataParameters[i]);
    }
  }

  /// <summary>
  /// This method and the two after it have no Singleton check of their own; Log checks Singleton
  /// before calling them.
  /// </summary>
  private static void BufferIGCDataParameters(bool write)
  {
    if(write)
    {
      _buffer[ "hetot" ]  = Singleton.playerInfo.consumables.GetConsumableCount("medkit").ToString();
      _buffer[ "drtot" ]  = Singleton.playerInfo.consumables.GetConsumableCount("drone").ToString();
      _buffer[ "retot" ]  = Singleton.playerInfo.consumables.GetConsumableCount("revive").ToString();

      // TryGetValue leaves these at 0 when a consumable has never been used.
      int medkitUsed = 0;
      int droneUsed = 0;
      int reviveUsed = 0;

      Singleton.statistics.globalStatistics.numConsumablesUsed.TryGetValue("medkit", out medkitUsed);
      Singleton.statistics.globalStatistics.numConsumablesUsed.TryGetValue("drone", out droneUsed);
      Singleton.statistics.globalStatistics.numConsumablesUsed.TryGetValue("revive", out reviveUsed);

      _buffer[ "hest" ]    = medkitUsed.ToString();
      _buffer[ "dron" ]    = droneUsed.ToString();
      _buffer[ "revu" ]    = reviveUsed.ToString();
    }
    else
    {
      for(int i = 0; i < IGCDataParameters.Length; i++)
        if(_buffer.ContainsKey(IGCDataParameters[i]))
          _buffer.Remove(IGCDataParameters[i]);
    }
  }

  private static void BufferProgressionDataParameters(bool write)
  {
    if(write)
    {
      // The stored step id is zero-based, so the reported step number is one higher. This matches
      // the event name and level that LogTutorialStepCompleted sends.
      _buffer[ "step_number" ] = (Singleton.playerInfo.statistics.globalStatistics.lastTutorialStepId + 1).ToString();
    }
    else
    {
      for(int i = 0; i < ProgressionDataParameters.Length; i++)
        if(_buffer.ContainsKey(ProgressionDataParameters[i]))
          _buffer.Remove(ProgressionDataParameters[i]);
    }
  }

  private static void BufferPushDataParameters(bool write)
  {
    if(write)
    {
      _buffer[ "campaign_id" ] = _pushCampaignId;
      _buffer[ "text" ]        = _pushText;
    }
    else
    {
      for(int i = 0; i < PushDataParameters.Length; i++)
        if(_buffer.ContainsKey(PushDataParameters[i]))
          _buffer.Remove(PushDataParameters[i]);
    }
  }

  /// <summary>
  /// Removes every entry whose value is an empty string, so empty parameters are left out of the
  /// sent data instead of being sent as "".
  /// </summary>
  private static void CompactBuffer()
  {
    _compactKeys.Clear();

    foreach(KeyValuePair < string, string > pair in _buffer)
      if(pair.Value.Length == 0)
        _compactKeys.Add(pair.Key);

    foreach(string s in _compactKeys)
      _buffer.Remove(s);
  }

  /// <summary>
  /// Joins the buffer as key="value" pairs separated by "; " and writes them to the Unity console.
  /// </summary>
  private static void BufferToDebugOutput()
  {
    string stream = string.Empty;
    foreach(KeyValuePair < string, string > pair in _buffer)
    {
      stream += stream.Length > 0 ? "; " : string.Empty;
      stream += pair.Key + "=\"" + pair.Value + "\"";
    }

    Debug.Log(stream);
  }

  /// <summary>
  /// Central sender. Unless the event is a tutorial step or a level-up, the caller's level is
  /// replaced by the current analytics level capped at 255, so the level argument only matters for
  /// those two events.
  /// </summary>
  private static void Log(string name, string st1, string st2, string st3, int level, int val)
  {
    if(!Singleton.Exists())
      return;

    if(st2 != "TUTORIAL_STEP_COMPLETED" && st2 != "LEVEL_UP")
      level = Mathf.Min(GetAnalyticsLevel(), (int)byte.MaxValue);

    // Here we should write all conditions to track/supress parameter update in particular events

    bool buffer_customWeaponData = st2 == "HC_SOURCE" || st2 == "HC_SINK" || st2 == "SC_SOURCE" || st2 == "SC_SINK" || st2 == "RP_SOURCE" || st2 == "RP_SINK" ||
      st2 == "MISSION_STARTED" || st2 == "MISSION_FAILED" || st2 == "MISSION_COMPLETED" || st2 == "LEVEL_UP" || st2 == "MISSION_PROGRESSION";

    // Each flag selects the events that carry one parameter group. Currency source and sink events
    // carry most groups at once.
    bool buffer_customUpgrades   = st2 == "HC_SOURCE" || st2 == "HC_SINK" || st2 == "SC_SOURCE" || st2 == "SC_SINK" || st2 == "RP_SOURCE" || st2 == "RP_SINK" || st2 == "MBOX_CONTENT";

    bool buffer_mysteryBoxData   = st2 == "MBOX_CONTENT";
    
    bool buffer_iapData          = st2 == "IAP_ADD_CURRENCY_CLICKED" || st2 == "IAP_PURCHASE_CLICKED" || st2 == "IAP_CANCEL_CLICKED" || st2 == "IAP_FAIL" || st2 == "IAP_SUCCESS";
    
    bool buffer_economyData      = st2 == "HC_SOURCE" || st2 == "HC_SINK" || st2 == "SC_SOURCE" || st2 == "SC_SINK" || st2 == "RP_SOURCE" || st2 == "RP_SINK";
    
    bool buffer_adData           = st2 == "AD_DISPLAY" || st2 == "AD_CLICKED" || st2 == "AD_CONVERSION";
    
    bool buffer_igcData          = st2 == "HC_SOURCE" || st2 == "HC_SINK" || st2 == "SC_SOURCE" || st2 == "SC_SINK" || st2 == "RP_SOURCE" || st2 == "RP_SINK" ||
      st2 == "MISSION_STARTED" || st2 == "MISSION_FAILED" || st2 == "MISSION_COMPLETED";

    bool buffer_progressionData  = st2 == "TUTORIAL_STEP_COMPLETED" || st2 == "TUTORIAL_COMPLETED" || st2 == "LEVEL_UP";
    
    bool buffer_pushData         = st2 == "PUSH_DISPLAY";

    // Standard parameters are refreshed first, then each group is written or removed. Empty values
    // are compacted last, so groups set to empty strings also disappear.
    BufferStandartDataParameters(GetAnalyticsLevel());
    BufferCustomWeaponDataParameters(buffer_customWeaponData);
    BufferCustomUpgradesParameters(buffer_customUpgrades);
    BufferMysteryBoxDataParameters(buffer_mysteryBoxData);
    BufferIAPDataParameters(buffer_iapData);
    BufferEconomyDataParameters(buffer_economyData);
    BufferAdDataParameters(buffer_adData);
    BufferIGCDataParameters(buffer_igcData);
    BufferProgressionDataParameters(buffer_progressionData);
    BufferPushDataParameters(buffer_pushData);

    CompactBuffer();

    // Flat array of alternating keys and values. The whole buffer goes under "data" as one
    // JSON-like string, or as null when the buffer is empty.
    List < string > data = new List < string > ();
    data.Add("st1");
    data.Add(st1);
    data.Add("st2");
    data.Add(st2);
    data.Add("st3");
    data.Add(st3);
    data.Add("l");
    data.Add(level.ToString());
    data.Add("v");
    data.Add(val.ToString());
    data.Add("data");
    data.Add(DictionaryToJson(_buffer));

    // The first two loggers get the full key/value array; the third gets only the event name.
    AStats.Kontagent.LogEvent(name, data.ToArray());
    AStats.Flurry.LogEvent(name, data.ToArray());
    AStats.Nanigans.LogEvent(name, string.Empty);
  }

  /// <summary>
  /// Builds a flat object of string values in the dictionary's enumeration order, for example
  /// {"loc":"en","level":"3"}. Keys and values are inserted as they are. Returns null for a null or
  /// empty dictionary.
  /// </summary>
  public static string DictionaryToJson(Dictionary < string, string > dict)
  {
    if (dict == null)
      return null;

    string json = "{";

    foreach (KeyValuePair < string, string > pair in dict)
    {
      // A comma goes before every pair except the first; the first pair is detected because the
      // string is still just the opening brace.
      if (json != "{")
        json += ",";

      json += "\"";
      json += pair.Key;
      json += "\":\"";
      json += pair.Value;
      json += "\"";
    }

    json += "}";

    /*
      empty dictionary handling - returns NULL string
    */
    if(json == "{}")
      json = null;

    return json;
  }

  /// <summary>
  /// App and session events carry only the standard parameters, since no group flag matches their
  /// codes.
  /// </summary>
  public static void LogAppStart(bool isJailbroken)
  {
    Log("APP_START", "APP", "APP_START", string.Empty, 0, 0);
  }

  public static void LogSessionStart()
  {
    Log("SESSION_START", "APP", "SESSION_START", string.Empty, 0, 0);
  }

  public static void LogSessionStop()
  {
    Log("SESSION_STOP", "APP", "SESSION_STOP", string.Empty, 0, 0);
  }
  /// <summary>
  /// Clears the other IAP values and sets the origin. The event is named after the type of the
  /// first active home screen found under the UI root, or "Unknown" when none is active or
  /// Singleton is missing.
  /// </summary>
  public static void LogAddCurrencyClicked(string iapOrigin)
  {
    _iapTransactionId = string.Empty;
    _iapOrigin = iapOrigin;
    _iapFailCode = string.Empty;
    _iapPack = string.Empty;
    _iapType = string.Empty;

    string screen = "Unknown";
    if (Singleton.Exists())
    {
      List < BaseHomeScreen > list = Util.FindChildrenWithComponent<BaseHomeScreen>(Singleton.nui.gameObject);
      foreach (BaseHomeScreen item in list)
      {
        if (item.gameObject.activeSelf)
        {
          screen = item.GetType().Name;
          break;
        }
      }
    }

    Log(Kontagenize(screen), "IAP", "IAP_ADD_CURRENCY_CLICKED", string.Empty, 0, 0);
  }

  /// <summary>
  /// Purchase-flow events keep the origin from the last add-currency click, clear the transaction
  /// id and fail code, and send the price as the event value.
  /// </summary>
  public static void LogIAPPurchaseClicked(string productId, int price, string iapPack, string iapType)
  {
    _iapTransactionId = string.Empty;
    _iapFailCode = string.Empty;
    _iapPack = iapPack;
    _iapType = iapType;

    Log(KontagenizeIAP(productId), "IAP", "IAP_PURCHASE_CLICKED", string.Empty, 0, price);
  }

  public static void LogIAPCancelClicked(string productId, int price, string iapPack, string iapType)
  {
    _iapTransactionId = string.Empty;
    _iapFailCode = string.Empty;
    _iapPack = iapPack;
    _iapType = iapType;

    Log(KontagenizeIAP(productId), "IAP", "IAP_CANCEL_CLICKED", string.Empty, 0, price);
  }

  /// <summary>
  /// Only the fail event sets a fail code; the other IAP events clear it so it isn't repeated on
  /// them.
  /// </summary>
  public static void LogIAPPurchaseFailed(string productId, int price, string iapFailCode, string iapPack, string iapType)
  {
    _iapTransactionId = string.Empty;
    _iapFailCode = iapFailCode;
    _iapPack = iapPack;
    _iapType = iapType;

    Log(KontagenizeIAP(productId), "IAP", "IAP_FAIL", string.Empty, 0, price);
  }

  /// <summary>
  /// Only the success event sets a transaction id; every other IAP event clears it.
  /// </summary>
  public static void LogIAPPurchaseSucceed(string productId, int price, string iapTransactionId, string iapPack, string iapType)
  {
    _iapTransactionId = iapTransactionId;
    _iapFailCode = string.Empty;
    _iapPack = iapPack;
    _iapType = iapType;

    Log(KontagenizeIAP(productId), "IAP", "IAP_SUCCESS", string.Empty, 0, price);
  }

  /// <summary>
  /// Payers once at least one IAP is recorded, NonPayers otherwise, and Unknown without Singleton.
  /// </summary>
  public static PaymentGroup paymentGroup
  {
    get { return Singleton.Exists() ? (Singleton.playerInfo.statistics.globalStatistics.iapsPurchased > 0 ? PaymentGroup.Payers : PaymentGroup.NonPayers) : PaymentGroup.Unknown; }
  }

  /// <summary>
  /// Logs nothing itself. It stores the outcome and node id for the next currency event, which
  /// sends and then clears them, so it must be called before the matching LogHC/SC/RP call.
  /// </summary>
  public static void LogBreakthroughNodeOutcome(string nodeId, bool outcome)
  {
    _ecoNodeOutcome              = outcome ? "1" : "0";
    _ecoNodeCounter              = nodeId;
  }

  /// <summary>
  /// Currency receipts fill the source fields and clear the item fields; spending does the reverse.
  /// The event name is the type and name joined by an underscore and cleaned, so "Mission" and
  /// "Reward 1" give "Mission_Reward_1".
  /// </summary>
  public static void LogHCReceived(int amount, string sourceType, string sourceName)
  {
    _ecoSourceName   = sourceName;
    _ecoSourceType   = sourceType.ToString();
    _ecoItemName     = string.Empty;
    _ecoItemCategory = string.Empty;
    _ecoCurrency     = "hard";
    _ecoAmount       = amount.ToString();

    Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "HC_SOURCE", string.Empty, 0 , amount);

    // Cleared after the event so a node outcome is reported only once.
    _ecoNodeOutcome  = string.Empty;
    _ecoNodeCounter  = string.Empty;
  }

  public static void LogHCSpent(int amount, string itemName, string itemCategory)
  {
    _ecoSourceName   = string.Empty;
    _ecoSourceType   = string.Empty;
    _ecoItemName     = itemName;
    _ecoItemCategory = itemCategory;
    _ecoCurrency     = "hard";
    _ecoAmount       = amount.ToString();

    // Spending events put the cleaned payment group, such as "NonPayers", in st3.
    Log(Kontagenize(itemName + "_" + itemCategory), "ECO", "HC_SINK", Kontagenize(paymentGroup.ToString()), 0 , amount);

    _ecoNodeOutcome  = string.Empty;
    _ecoNodeCounter  = string.Empty;
  }

  public static void LogSCReceived(int amount, string sourceType, string sourceName)
  {
    _ecoSourceName   = sourceName;
    _ecoSourceType   = sourceType.ToString();
    _ecoItemName     = string.Empty;
    _ecoItemCategory = string.Empty;
    _ecoCurrency     = "soft";
    _ecoAmount       = amount.ToString();

    // For soft-currency receipts st3 is the event code itself, while hard-currency and RP receipts
    // leave it empty.
    Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "SC_SOURCE", "SC_SOURCE", 0, amount);

    _ecoNodeOutcome  = string.Empty;
    _ecoNodeCounter  = string.Empty;
  }

  public static void LogSCSpent(int amount, string itemName, string itemCategory)
  {
    _ecoSourceName   = string.Empty;
    _ecoSourceType   = string.Empty;
    _ecoItemName     = itemName;
    _ecoItemCategory = itemCategory;
    _ecoCurrency     = "soft";
    _ecoAmount       = amount.ToString();

    Log(Kontagenize(itemName + "_" + itemCategory), "ECO", "SC_SINK", Kontagenize(paymentGroup.ToString()), 0, amount);

    _ecoNodeOutcome  = string.Empty;
    _ecoNodeCounter  = string.Empty;
  }

  public static void LogRPReceived(int amount, string sourceType, string sourceName)
  {
    _ecoSourceName   = sourceName;
    _ecoSourceType   = sourceType.ToString();
    _ecoItemName     = string.Empty;
    _ecoItemCategory = string.Empty;
    _ecoCurrency     = "rp";
    _ecoAmount       = amount.ToString();

    Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "RP_SOURCE", string.Empty, 0, amount);

    _ecoNodeOutcome  = string.Empty;
    _ecoNodeCounter  = string.Empty;
  }

  public static void LogRPSpent(int amount, string itemName, string itemCategory)
  {
    _ecoSourceName   = string.Empty;
    _ecoSourceType   = string.Empty;
    _ecoItemName     = itemName;
    _ecoItemCategory = itemCategory;
    _ecoCurrency     = "rp";
    _ecoAmount       = amount.ToString();

    Log(Kontagenize(itemName + "_" + itemCategory), "ECO", "RP_SINK", Kontagenize(paymentGroup.ToString()), 0, amount);

    _ecoNodeOutcome  = string.Empty;
    _ecoNodeCounter  = string.Empty;
  }

  /// <summary>
  /// These values stay set afterwards but are sent only on MBOX_CONTENT.
  /// </summary>
  public static void LogMysteryBoxContent(string itemName, string itemType, string itemContent)
  {
    _mysteryBoxName    = itemName;
    _mysteryBoxType    = itemType;
    _mysteryBoxContent = itemContent;

    Log(Kontagenize(itemName), "CUSTOM", "MBOX_CONTENT", string.Empty, 0, 0);
  }

  public static void LogMissionStarted(MissionData mission)
  {
    Log(Kontagenize(mission.id), "PROG", "MISSION_STARTED", string.Empty, 0, 0);
  }

  /// <summary>
  /// Success logs MISSION_COMPLETED, and the three failure reasons log MISSION_FAILED with the
  /// cleaned reason in st3. Any other reason logs nothing.
  /// </summary>
  public static void LogMissionExit(MissionData mission, Mission.ExitReason reason)
  {
    switch (reason)
    {
      case Mission.ExitReason.Success:
        Log(Kontagenize(mission.id), "PROG", "MISSION_COMPLETED", string.Empty, 0, 0);
        break;
      case Mission.ExitReason.FailurePlayerKilled:
      case Mission.ExitReason.FailureFriendKilled:
      case Mission.ExitReason.FailureOutOfTime:
        Log(Kontagenize(mission.id), "PROG", "MISSION_FAILED", Kontagenize(reason.ToString()), 0, 0);
        break;
    }
  }

  /// <summary>
  /// Apart from tutorial steps, this is the only case where Log keeps the level the caller passes.
  /// </summary>
  public static void LogPlayerLevelUp(int level)
  {
    Log("LEVEL_UP", "PROG", "LEVEL_UP", "PLAYER", level, 0);
  }

  public static void LogPostMessageToWall()
  {
    Log("WALL_MESSAGE", "SOCIAL", "WALL_MESSAGE", string.Empty, 0, 0);
  }

  /// <summary>
  /// Display and click set the ad type and campaign and clear the award; conversion does the
  /// reverse. The ad partner string is used as the event name without cleaning.
  /// </summary>
  public static void LogAdDisplay(string adPartner, string adType, string adCampaignId)
  {
    _adType           = adType;
    _adCampaignId     = adCampaignId;
    _adConversionAward = string.Empty;

    Log(adPartner, "AD", "AD_DISPLAY", string.Empty, 0, 0);
  }

  public static void LogAdClicked(string adPartner, string adType, string adCampaignId)
  {
    _adType           = adType;
    _adCampaignId     = adCampaignId;
    _adConversionAward = string.Empty;

    Log(adPartner, "AD", "AD_CLICKED", string.Empty, 0, 0);
  }

  public static void LogAdConversion(string adPartner, string adConversionAward)
  {
    _adType = string.Empty;
    _adCampaignId     = string.Empty;
    _adConversionAward = adConversionAward;

    Log(adPartner, "AD", "AD_CONVERSION", string.Empty, 0, 0);
  }

  /// <summary>
  /// Logs a step only the first time progress passes it. A step id not above the stored one is
  /// ignored, so repeats and earlier steps are dropped.
  /// </summary>
  public static void LogTutorialStepCompleted(Tutorial.Step tutorialStep)
  {
    if(!Singleton.Exists())
      return;

    int stepId = (int)tutorialStep;

    if (Singleton.playerInfo.statistics.globalStatistics.lastTutorialStepId < stepId)
    {
      // Stored before Log so the progression group reads the new id. For example, stepId 4 gives
      // the name "5_" plus the step name, level 5 and step_number "5".
      Singleton.playerInfo.statistics.globalStatistics.lastTutorialStepId = stepId;

      Log(Kontagenize((stepId + 1).ToString() + "_" + tutorialStep.ToString()), "PROG", "TUTORIAL_STEP_COMPLETED", string.Empty, stepId + 1 , 0);

      if (tutorialStep == Tutorial.Step.Completed)
      {
        string eventName = "tutorial_completed";

        // Completion also sends a direct event and action to the other tracking and ad services,
        // outside the buffered parameter path.
        Log("TUTORIAL_COMPLETED", "PROG", "TUTORIAL_COMPLETED", string.Empty, 0 , 0);

        AStats.MobileAppTracking.TrackAction(eventName);
        AStats.Kontagent.LogEvent(eventName);
        AStats.Nanigans.LogEvent(eventName, string.Empty);
        AAds.Tapjoy.ActionComplete("TAPJOY_TUTORIAL_ACTION_ID");
      }
    }
  }

  /// <summary>
  /// Sets the campaign id and text, which stay set until the next push display.
  /// </summary>
  public static void LogPushDisplay(string campaignId, string text)
  {
    _pushCampaignId = campaignId;
    _pushText       = text;

    Log("PUSH_DISPLAY", "PUSH", "PUSH_DISPLAY", string.Empty, 0, 0);
  }
}
