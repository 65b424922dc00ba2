/*
 * Fulfilled whenever the mission ends in success and was not already fulfilled, with no other
 * requirement.
 */
using Zenmetor.Localization;
using UnityEngine;

public class MasteryConditionComplete : MasteryCondition
{
  #region interface
  public static string GetCondition()
  {
    return "complete";
  }

  public static string GetDescription(MissionData missionData)
  {
    return Strings.GetString("Complete mission.");
  }
  #endregion
  #region virtual
  protected override void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
  {
    if (Mission.IsSuccess(reason) && IsFulfilled() == false)
    {
      Fulfill();
    }
    base.OnMissionFinished(reason, mission, difficulty);
  }
  #endregion
}
