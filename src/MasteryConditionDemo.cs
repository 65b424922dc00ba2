/*
 * A mastery condition under the key "demo". Its overrides only forward to the base, so it never
 * fulfills itself; it lists every hook a condition can override.
 */
using UnityEngine;
using Zenmetor.Localization;

public class MasteryConditionDemo : MasteryCondition
{
  #region interface
  public static string GetCondition()
  {
    return "demo";
  }

  public static string GetDescription(MissionData missionData)
  {
    return Strings.GetString("Demo");
  }

  /// <summary>
  /// Awake and OnDestroy must keep calling base, which subscribes and unsubscribes the event
  /// handlers. Without those calls, no hook would fire, or the subscriptions would outlive the
  /// component.
  /// </summary>
  protected override void Awake()
  {
    base.Awake();
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
  }

  protected override void Start()
  {
    base.Start();
  }

  /// <summary>
  /// Start and Update are Unity messages run by the engine, not by game events.
  /// </summary>
  protected override void Update()
  {
    base.Update();
  }

  protected override void OnWeaponShot(Character source, Weapon weapon)
  {
    base.OnWeaponShot(source, weapon);
  }

  protected override void OnConsumableUsed(Character source, Consumable consumable)
  {
    base.OnConsumableUsed(source, consumable);
  }

  protected override void OnDamage(Character damager, Character victim, DamageInfo damage)
  {
    base.OnDamage(damager, victim, damage);
  }

  protected override void OnKill(Character damager, Character victim, DamageInfo damage)
  {
    base.OnKill(damager, victim, damage);
  }

  protected override void OnMissionStarted(MissionData mission)
  {
    base.OnMissionStarted(mission);
  }

  protected override void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
  {
    base.OnMissionFinished(reason, mission, difficulty);
  }

  protected override void OnScanModeStarted(float realTimeSinceStartup)
  {
    base.OnScanModeStarted(realTimeSinceStartup);
  }

  protected override void OnScanModeStopped(float realTimeSinceStartup)
  {
    base.OnScanModeStopped(realTimeSinceStartup);
  }
  #endregion
}
