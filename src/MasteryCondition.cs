/*
 * Base component for a mission's mastery conditions. Supervise reads the condition keys of the
 * last mission and uses reflection to find, for each key, the subclass whose public static
 * GetCondition returns it. It adds that subclass to the given object and binds it to the mission
 * and key through Init. Awake subscribes every hook to game events and OnDestroy removes them.
 * Subclasses override the hooks to track progress and call Fulfill at mission end, with the
 * player's mission records kept behind IsFulfilled and Fulfill.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class MasteryCondition : MonoBehaviour
{
  #region members
  private MissionData _missionData;
  private string _condition = string.Empty;
  #endregion

  #region properties
  public MissionData missionData
  {
    get
    {
      return _missionData;
    }
  }

  public string condition
  {
    get
    {
      return _condition;
    }
  }

  public List<string> arguments
  {
    get
    {
      // _missionData is null until Init has run, so this property cannot be used before then.
      return _missionData.GetMasteryConditionArguments(_condition);
    }
  }
  #endregion

  #region interface
  protected virtual void Awake()
  {
    Singleton.events.onMissionStarted += OnMissionStarted;
    Singleton.events.onMissionFinished += OnMissionFinished;
    Singleton.events.onWeaponShot += OnWeaponShot;
    Singleton.events.onConsumed += OnConsumableUsed;
    Singleton.events.onDamage += OnDamage;
    Singleton.events.onKill += OnKill;
    Singleton.events.onDestroy += OnDevastate;
    Singleton.events.onScanModeStarted += OnScanModeStarted;
    Singleton.events.onScanModeStopped += OnScanModeStopped;
  }

  protected virtual void OnDestroy()
  {
    // Skips unsubscribing when no singleton exists, so Singleton.events is not touched then.
    if (Singleton.Exists())
    {
      Singleton.events.onMissionStarted -= OnMissionStarted;
      Singleton.events.onMissionFinished -= OnMissionFinished;
      Singleton.events.onWeaponShot -= OnWeaponShot;
      Singleton.events.onConsumed -= OnConsumableUsed;
      Singleton.events.onDamage -= OnDamage;
      Singleton.events.onKill -= OnKill;
      Singleton.events.onDestroy -= OnDevastate;
      Singleton.events.onScanModeStarted -= OnScanModeStarted;
      Singleton.events.onScanModeStopped -= OnScanModeStopped;
    }
  }

  protected virtual void Start()
  {
  }

  protected virtual void Update() 
  { 
  }

  protected virtual void OnWeaponShot(Character source, Weapon weapon)
  {
  }

  protected virtual void OnConsumableUsed(Character source, Consumable consumable)
  {
  }

  protected virtual void OnDamage(Character damager, Character victim, DamageInfo damage)
  {
  }

  protected virtual void OnKill(Character damager, Character victim, DamageInfo damage)
  {
  }

  protected virtual void OnDevastate(Character damager, Destructible destructible, DamageInfo damage)
  {
  }

  protected virtual void OnMissionStarted(MissionData mission)
  {
  }

  protected virtual void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
  {
  }

  protected virtual void OnScanModeStarted(float realTimeSinceStartup)
  {
  }

  protected virtual void OnScanModeStopped(float realTimeSinceStartup)
  {
  }
  #endregion

  #region private implementation
  protected bool IsFulfilled()
  {
    return Singleton.playerInfo.missions.IsMasteryConditionFulfilled(_missionData, _condition);
  }

  protected void Fulfill()
  {
    Singleton.playerInfo.missions.FulfillMasteryCondition(_missionData, _condition);
  }

  private MasteryCondition Init(MissionData missionData, string condition)
  {
    _missionData = missionData;
    _condition = condition;
    return this;
  }

  private static Type GetMasteryConditionType(string condition)
  {
    Assembly a = Assembly.GetAssembly(typeof(MasteryCondition));
    Type[] types = a.GetTypes();
    // The first subclass whose key matches wins, so keys should be unique. A subclass without a
    // public static GetCondition logs an error and is skipped.
    foreach ( Type type in types )
    {
      if (type.IsSubclassOf(typeof(MasteryCondition)))
      {
        MethodInfo getConditionMethod = null;
        try
        {
          // GetMethod can throw, for example AmbiguousMatchException on overloads; the empty catch
          // turns that into the null case below.
          getConditionMethod = type.GetMethod("GetCondition", BindingFlags.Static | BindingFlags.Public);
        }
        catch
        {
        }

        if (getConditionMethod != null)
        {
          // Invoked with no instance and no arguments, so GetCondition must be static and
          // parameterless.
          string currentCondition = getConditionMethod.Invoke(null, null) as String;
          if (currentCondition == condition)
          {
            return type;
          }
        }
        else
        {
          Debug.LogError("getConditionMethod is null for " + type.Name);
        }
      }
    }

    return null;
  }

  /// <summary>
  /// Calls the matching subclass's static GetDescription with the mission data; logs an error and
  /// returns an empty string if the key or the method is missing.
  /// </summary>
  public static string GetMasteryConditionDescription(string condition, MissionData storyMissionData)
  {
    Type type = GetMasteryConditionType(condition);
    if (type != null)
    {
      MethodInfo getDescriptionMethod = null;
      try
      {
        getDescriptionMethod = type.GetMethod("GetDescription", BindingFlags.Static | BindingFlags.Public);
      }
      catch
      {
      }
      if (getDescriptionMethod != null)
      {
        string s = getDescriptionMethod.Invoke(null, new object[] { storyMissionData }) as String;
        return s;
      }
      else
      {
        Debug.LogError("getDescriptionMethod is null for " + type.Name);
        return string.Empty;
      }
    }
    else
    {
      Debug.LogError("Mastery condition \"" + condition + "\" is not yet implemented!");
      return string.Empty;
    }
  }

  public static void Supervise(GameObject obj)
  {
    Assembly a = Assembly.GetAssembly(typeof(MasteryCondition));
    Type[] types = a.GetTypes();

    MissionData storyMissionData = Singleton.game.lastMission;

    foreach (string condition in storyMissionData.masteryConditions)
    {
      Type type = GetMasteryConditionType(condition);
      if (type != null)
      {
        (obj.AddComponent(type) as MasteryCondition).Init(storyMissionData, condition);
        Debug.Log("Added mastery: " + GetMasteryConditionDescription(condition, storyMissionData));
      }
      else
      {
        Debug.LogError("Mastery condition \"" + condition + "\" is not yet implemented!");
      }
    }
  }
  #endregion
}
