/*
 * Gathers analytics rows for a mission from game events. Mission start stamps a time string. Each
 * kill of an enemy adds a row for the victim, and each completed stage adds a row for every enemy
 * then in the scene. At mission end one summary row, then every enemy row, is passed to AddToLog
 * under the names mission, battle and combined. Awake subscribes, and OnDestroy unsubscribes only
 * while the singleton still exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class MissionLog : MonoBehaviour
{
	/// <summary>
	/// Null until OnMissionStarted first runs; every row copies it.
	/// </summary>
	string time;
	List<OrderedDictionary> enemies = new List<OrderedDictionary>();

	void Awake()
	{
		Subscribe(true);
	}

	void OnDestroy()
	{
		if (Singleton.Exists())
		{
			Subscribe(false);
		}
	}

	void Subscribe(bool subscribe)
	{
		if (subscribe)
		{
			Singleton.events.onKill += OnKill;
			Singleton.events.onStageCompleted += OnStageCompleted;
			Singleton.events.onMissionStarted += OnMissionStarted;
			Singleton.events.onMissionFinished += OnMissionFinished;
		}
		else
		{
			Singleton.events.onKill -= OnKill;
			Singleton.events.onStageCompleted -= OnStageCompleted;
			Singleton.events.onMissionStarted -= OnMissionStarted;
			Singleton.events.onMissionFinished -= OnMissionFinished;
		}
	}

	void OnStageCompleted(int stage)
	{
		foreach (Character enemy in Scene.Enemies)
		{
			LogEnemy(enemy);
		}
	}

	void OnKill(Character killer, Character victim, DamageInfo info)
	{
		if (victim.IsEnemy())
		{
			LogEnemy(victim);
		}
	}

	void LogEnemy(Character e)
	{
		// startTime is relative to the mission: an enemy started at 130 s in a mission started at
		// 100 s logs 30.
		enemies.Add(new OrderedDictionary()
		{
			{ "time", time },
			{ "mission", Scene.Mission.mission.id },
			{ "stage", e.originalWave.stage },
			{ "wave", e.originalWave.wave },
			{ "enemy", e.data.id },
			{ "startTime", e.TimeStarted() - Scene.Mission.startTime },
			{ "livedTime", e.TimeLived() },
			{ "dealtDamage", e.dealtDamage },
			{ "dealtDamageCover", e.dealtDamageCover }
		});
	}

	void OnMissionStarted(MissionData mission)
	{
		// The quoted colons and the invariant culture fix the layout: year-month-day, 24-hour
		// time, then the UTC offset.
		time = DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'sszzz", CultureInfo.InvariantCulture);
	}

	void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
	{
		LogEnd(mission, reason);
	}

	void LogEnd(MissionData mission, Mission.ExitReason reason)
	{
		// Built here only to read its amounts; the rp, sc and hc columns are the current balance
		// plus this reward, using Scene.Mission.difficulty rather than the event's argument.
		MissionReward reward = new MissionReward(reason, mission, Scene.Mission.difficulty);
		OrderedDictionary item = new OrderedDictionary()
		{
			{ "time", time },
			{ "mission", mission.id },
			{ "result", reason },
			{ "map", Application.loadedLevelName },
			{ "timeSpent", Scene.Mission.spentTime },
			{ "enemies", enemies.Count() },
			{ "damageDealt", Scene.Hive.dealtDamage },
			{ "damageDealtCover", Scene.Hive.dealtDamageCover },
			{ "damageReceived", Scene.Hive.realDamage },
			{ "damageReceivedCover", Scene.Hive.realDamageCover },
			{ "weapon", Singleton.playerInfo.weapons.GetEquippedWeapon() },
			{ "weaponUpgrades", Singleton.playerInfo.weapons.GetEquippedWeaponData().upgradeSumNode.summedNodes },
			{ "suitUpgrade", Singleton.playerInfo.upgrades.GetSuitUpgradesLevel() },
			{ "drones", Singleton.statistics.missionStatistics.numConsumablesUsed.Peek("drone", 0) },
			{ "medkits", Singleton.statistics.missionStatistics.numConsumablesUsed.Peek("medkit", 0) },
			{ "rp", Singleton.playerInfo.stats.rp + reward.rp },
			{ "sc", Singleton.playerInfo.stats.softCurrency + reward.sc },
			{ "hc", Singleton.playerInfo.stats.hardCurrency + reward.hc },
		};

		// In combined, forceHeader is true for the summary and for the first enemy row only, so
		// three enemies give true, true, false, false.
		AddToLog("mission", false, item);
		AddToLog("combined", true, item);

		foreach (OrderedDictionary battle in enemies)
		{
			AddToLog("battle", false, battle);
			AddToLog("combined", battle == enemies.First(), battle);
		}
	}

	void AddToLog(string filename, bool forceHeader, OrderedDictionary values)
	{
	}
}
