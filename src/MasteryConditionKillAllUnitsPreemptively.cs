/*
 * Fulfilled on a successful finish unless, during the mission, a bot of the kind named in the
 * first argument damaged the player.
 */
using Zenmetor.Localization;
using System.Collections.Generic;
using UnityEngine;

public class MasteryConditionKillAllUnitsPreemptively : MasteryCondition
{
  #region members
  private bool _result = true;
  #endregion
  #region interface
  public static string GetCondition()
  {
    return "kill_all_units_preemptively";
  }

  public static string GetDescription(MissionData missionData)
  {
    List<string> arguments = missionData.GetMasteryConditionArguments(GetCondition());
    // Uppercases the bot kind and appends S for the plural.
    return Strings.GetStringFormat("Kill all {0}S preemptively.", arguments[0].ToUpper());
  }
  #endregion
  #region virtual
  protected override void OnDamage(Character damager, Character victim, DamageInfo damage)
  {
    base.OnDamage(damager, victim, damage);
    if (_result == true && victim is Player && damager is Bot)
    {
      Bot bot = damager as Bot;
      // The bot's name is lowercased but the argument is not, so the argument must be stored in
      // lowercase to match.
      if (bot.data.name.ToLower() == arguments[0])
      {
        _result = false;
      }
    }
  }

  protected override void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
  {
    if (Mission.IsSuccess(reason) && IsFulfilled() == false && _result == true)
    {
      Fulfill();
    }
    base.OnMissionFinished(reason, mission, difficulty);
  }
  #endregion
}
