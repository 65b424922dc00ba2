/*
 * Counts destructibles destroyed by the player and is fulfilled on a successful finish once the
 * count reaches the first argument.
 */
using Zenmetor.Localization;
using System.Collections.Generic;
using UnityEngine;

public class MasteryConditionDestroyCovers : MasteryCondition
{
  #region members
  private int _numDestroyedObjects = 0;
  #endregion
  #region interface
  public static string GetCondition()
  {
    return "destroy_covers";
  }

  public static string GetDescription(MissionData missionData)
  {
    List<string> arguments = missionData.GetMasteryConditionArguments(GetCondition());
    return Strings.GetStringFormat("Destroy {0} enemy covers.", arguments[0]);
  }
  #endregion
  #region virtual
  protected override void OnDevastate(Character damager, Destructible destructible, DamageInfo damage)
  {
    base.OnDevastate(damager, destructible, damage);
    // Any destructible counts whatever its kind; only the damager being the player is checked.
    if (damager is Player)
    {
      ++_numDestroyedObjects;
    }
  }

  protected override void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
  {
    if (Mission.IsSuccess(reason) && IsFulfilled() == false)
    {
      // Example: with an argument of 3, three or more destroyed objects fulfil it.
      if (_numDestroyedObjects >= Util.ConvertGeneric<int>(arguments[0]))
      {
        Fulfill();
      }
    }
    base.OnMissionFinished(reason, mission, difficulty);
  }
  #endregion
}
