/*
 * Holds game-wide event hooks as public delegate fields on a MonoBehaviour: code raising an event
 * invokes the field, and listeners attach to it. Each field starts as an empty lambda, so it can
 * be invoked with no listener attached and no null check. The GameFeature enum types the argument
 * of the last hook.
 */
using UnityEngine;
using System;

public class Events : MonoBehaviour
{
	/// <summary>
	/// Listeners should attach with += and detach with -=. Because the fields are public, assigning
	/// with = replaces every earlier listener, and assigning null makes the next invocation throw.
	/// </summary>
	public System.Action<Character, Weapon> onWeaponShot = (Character a, Weapon b) => { };

	public System.Action<Character, Consumable> onConsumed = (Character a, Consumable b) => { };

	public System.Action<Character, Character, DamageInfo> onDamage = (Character a, Character b, DamageInfo c) => { };

	public System.Action<Character, Character, DamageInfo> onKill = (Character a, Character b, DamageInfo c) => { };

	public System.Action<Character, Destructible, DamageInfo> onDestroy = (Character a, Destructible b, DamageInfo c) => { };

	public System.Action<Task> onTaskChanged = (Task a) => { };

	public System.Action<Task> onTaskCompleted = (Task a) => { };

	public System.Action<int> onStageStarted = (int a) => { };

	public System.Action<int> onStageCompleted = (int a) => { };

	public System.Action<MissionData> onMissionStarted = (MissionData a) => { };

	public System.Action<Mission.ExitReason, MissionData, Mission.Difficulty> onMissionFinished = (Mission.ExitReason a, MissionData b, Mission.Difficulty c) => { };

	public System.Action<bool, int, decimal> onIapPurchased = (bool a, int b, decimal c) => { };

	public System.Action<string> onItemPurchased = (string a) => { };

	public System.Action<float> onScanModeStarted = (float a) => { };

	public System.Action<float> onScanModeStopped = (float a) => { };

	public System.Action<int> onFpsDecreased = (int a) => { };

	public System.Action<int> onFpsIncreased = (int a) => { };

	public System.Action<int, int> onHardCurrencyChanged = (int a, int b) => { };

	public System.Action<int, int> onSoftCurrencyChanged = (int a, int b) => { };

	public System.Action<int, int> onRpChanged = (int a, int b) => { };

	public System.Action<float, float> onEnergyChanged = (float a, float b) => { };

	public System.Action<string, UpgradesSave.Upgrade> onUpgradeCompleted = (string a, UpgradesSave.Upgrade b) => {  };

	/// <summary>
	/// Only BreakthroughPopup has an explicit value, and the rest count up from it, so
	/// EasyChallengeMission is 1 and SurvivalMission is 7. Inserting or reordering members shifts
	/// every later value.
	/// </summary>
	public enum GameFeature
	{
		BreakthroughPopup = 0,
		EasyChallengeMission,
		MediumChallengeMission,
		HardChallengeMission,
		DailyMission,
		HostageMission,
		OnslaughtMission,
		SurvivalMission,
	}

	public System.Action<GameFeature> onGameFeatureAppeared = (GameFeature a) => { };
}
