/*
 * Fulfilled when a successful mission's recorded time is at most the first argument, a number of
 * seconds.
 */
using Zenmetor.Localization;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MasteryConditionCompleteInTime : MasteryCondition
{
  #region interface
  public static string GetCondition()
  {
    return "complete_in_time";
  }

  public static string GetDescription(MissionData missionData)
  {
    List<string> arguments = missionData.GetMasteryConditionArguments(GetCondition());

    // Example: an argument of 150 gives 2 minutes and 30 seconds, shown as 02:30.
    int t = Util.ConvertGeneric<int>(arguments[0]);
    int minutes = t / 60;
    t = t - minutes * 60;

    return Strings.GetStringFormat("Complete mission in {0:mm}:{0:ss}.", new DateTime(1, 1, 1, 0, minutes, t));
  }
  #endregion
  #region virtual
  protected override void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
  {
    if (Mission.IsSuccess(reason) && IsFulfilled() == false)
    {
      // Here the argument is read as a float, while the description reads it as an int.
      if (Singleton.statistics.missionStatistics.missionTime <= Util.ConvertGeneric<float>(arguments[0]))
      {
        Fulfill();
      }
    }
    base.OnMissionFinished(reason, mission, difficulty);
  }
  #endregion
}
