/*
 * Fulfilled on a successful finish unless, at any point, an unscanned informant bot was killed by
 * anything other than an electric or cryo hit.
 */
using Zenmetor.Localization;
using UnityEngine;

public class MasteryConditionCaptureAllInformants : MasteryCondition
{
  #region members
  /// <summary>
  /// Starts true and only ever turns false, so one such kill fails the condition for the rest of
  /// the mission.
  /// </summary>
  private bool _result = true;
  #endregion
  #region interface
  public static string GetCondition()
  {
    return "capture_all_informants";
  }

  public static string GetDescription(MissionData missionData)
  {
    return Strings.GetString("Capture all informants.");
  }
  #endregion
  #region virtual
  protected override void OnKill(Character damager, Character victim, DamageInfo damage)
  {
    base.OnKill(damager, victim, damage);
    if (_result == true && victim is Bot)
    {
      Bot bot = victim as Bot;
      if (bot.IsScanned() == false)
      {
        bool informant = bot.IsInformant();
        if (damage is HitInfo)
        {
          HitInfo hitInfo = damage as HitInfo;
          // Electric or cryo hits do not count as killing the informant.
          if (hitInfo.ammoType == WeaponData.AmmoType.Electric || hitInfo.ammoType == WeaponData.AmmoType.Cryo)
          {
            informant = false;
          }
        }
        if (informant == true)
        {
          _result = false;
        }
      }
    }
  }

  protected override void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
  {
    if (Mission.IsSuccess(reason) && IsFulfilled() == false && _result == true)
    {
      Fulfill();
    }
  }
  #endregion
}
