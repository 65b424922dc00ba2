/*
 * Tracks the longest run of player kills made during tap-to-fire shooting under one ability ID. It
 * is fulfilled on a successful finish once that best run reaches the first argument.
 */
using Zenmetor.Localization;
using System.Collections.Generic;
using UnityEngine;

public class MasteryConditionKillInARowWithTapToFire : MasteryCondition
{
  #region members
  private int _abilityID;
  private int _numKills;
  private int _bestKills;
  #endregion
  #region interface
  public static string GetCondition()
  {
    return "kill_in_a_row_with_tap_to_fire";
  }

  public static string GetDescription(MissionData missionData)
  {
    List<string> arguments = missionData.GetMasteryConditionArguments(GetCondition());
    return Strings.GetStringFormat("Kill {0} enemies in a row with single tap-to-fire.", arguments[0]);
  }
  #endregion
  #region virtual
  protected override void OnKill(Character damager, Character victim, DamageInfo damage)
  {
    base.OnKill(damager, victim, damage);
    // Kills outside tap-to-fire neither count nor reset the run.
    if (damager is Player && Singleton.nui.hud.IsPlayerShootingWithPointShooting() == true)
    {
      // A kill under the same ability ID extends the run, and a new ID starts a new run at 1.
      // Example: IDs 5, 5, 7 give runs of 1, 2, 1 and a best of 2.
      if (_abilityID == Singleton.nui.hud.GetPointShootingAbilityID())
      {
        ++_numKills;
      }
      else
      {
        _abilityID = Singleton.nui.hud.GetPointShootingAbilityID();
        _numKills = 1;
      }
      _bestKills = Mathf.Max(_bestKills, _numKills);
    }
  }

  protected override void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
  {
    if (Mission.IsSuccess(reason) && IsFulfilled() == false)
    {
      if (_bestKills >= Util.ConvertGeneric<int>(arguments[0]))
      {
        Fulfill();
      }
    }
    base.OnMissionFinished(reason, mission, difficulty);
  }
  #endregion
}
