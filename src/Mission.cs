using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenmetor.Localization;

// The mission of a game level: the mission data the player chose (AppGame.lastMission) played through the Task
// children of this object, one after the other. A task reports "OnTaskCompleted" upwards when it is done; after the
// last one the mission is completed. The mission fails when the player or a friend is killed, or when its time
// limit runs out (a survival mission is completed then). A task holding KillEnemies is a stage: its waves come
// from the mission's wave data.
public class Mission : MonoBehaviourExt
{
	public enum Difficulty
	{
		Easy,
		Normal,
		Hard
	}

	public enum ExitReason
	{
		None,
		Success,
		FailurePlayerKilled,
		FailureFriendKilled,
		FailureOutOfTime,
		Quit
	}

	// which covers: the player's, those of the player's side, the enemies', or all of them
	public enum CoverFilter
	{
		All,
		Player,
		Friend,
		Enemy
	}

	// seconds of the starting show before the first task
	public float startDelay = 1.5f;
	// seconds between the end of the mission and its final popup
	public float finalPopupDelay = 2.0f;

	private List<Task> _tasks = new List<Task>();
	private int _taskIndex = -1;
	private List<WaveData> _waves = new List<WaveData>();
	private WaveData _lastWave;
	private bool _started;
	private float _finishTime;
	private ExitReason _exitReason = ExitReason.None;

	public MissionData mission { get; private set; }
	public Difficulty difficulty { get; private set; }
	public IEnumerable<WaveData> waves { get { return _waves; } }
	public float startTime { get; private set; }
	public int stage { get; private set; }

	// 0 - no time limit
	[NonSerialized]
	public float timeLimit;

	public float spentTime
	{
		get { return _started ? (IsFinished() ? _finishTime : Time.time) - startTime : 0f; }
	}

	public float timeLimitLeft
	{
		get { return timeLimit - spentTime; }
	}

	public Task currentTask
	{
		get { return _taskIndex >= 0 && _taskIndex < _tasks.Count ? _tasks[_taskIndex] : null; }
	}

	void Awake()
	{
		LogTo("Mission.Mission");
	}

	public void Init()
	{
		mission = Singleton.game.lastMission;
		difficulty = Singleton.game.lastDifficulty;
		if (mission == null)
		{
			log.Error(gameObject, "no mission data to play");
			return;
		}

		_waves = Singleton.data.waves.Values
			.Where(w => w.mission == mission.id)
			.OrderBy(w => w.stage).ThenBy(w => w.wave)
			.ToList();

		timeLimit = mission.IsSurvival() ? mission.duration : mission.durationTotal;

		foreach (Transform child in transform)
		{
			Task task = child.GetComponent<Task>();
			if (task != null)
			{
				_tasks.Add(task);
			}
		}

		gameObject.GetOrAddComponent<MissionScore>();
		MasteryCondition.Supervise(gameObject);

		Singleton.events.onKill += OnKill;
		Singleton.events.onMissionStarted(mission);
		GameAnalytics.LogMissionStarted(mission);
		StartCoroutine(StartingShow());
	}

	void OnDestroy()
	{
		if (Singleton.Exists())
		{
			Singleton.events.onKill -= OnKill;
		}
	}

	IEnumerator StartingShow()
	{
		while (Singleton.loader.IsLoading() || Scene.Player == null)
		{
			yield return null;
		}

		if (Scene.Exists() && Scene.PostEffects != null)
		{
			Scene.PostEffects.PlayLevelStart();
		}

		float waited = 0f;
		while (waited < startDelay || Tutorial.missionStartingShowIsPaused)
		{
			if (!Tutorial.missionStartingShowIsPaused)
			{
				waited += Time.deltaTime;
			}
			yield return null;
		}

		_started = true;
		startTime = Time.time;

		StartTask(0);
	}

	void Update()
	{
		if (_started && !IsFinished() && timeLimit != 0 && timeLimitLeft <= 0)
		{
			if (mission.IsSurvival())
			{
				MissionCompleted();
			}
			else
			{
				MissionFailed(ExitReason.FailureOutOfTime);
			}
		}
	}

	#region tasks

	void StartTask(int index)
	{
		_taskIndex = index;

		Task task = currentTask;
		if (task == null)
		{
			MissionCompleted();
			return;
		}

		task.gameObject.SetActive(true);
		task.enabled = true;

		bool isStage = Util.FindChildWithComponent<KillEnemies>(task) != null;
		if (isStage)
		{
			stage++;
		}

		task.BroadcastMessage("OnActivate", SendMessageOptions.DontRequireReceiver);
		if (currentTask != task || IsFinished())
		{
			// the task was over as soon as it began (a skipped cut scene)
			return;
		}
		task.SendMessage("OnStarted", SendMessageOptions.DontRequireReceiver);
		Singleton.events.onTaskChanged(task);

		if (isStage)
		{
			Singleton.events.onStageStarted(stage);
		}
	}

	void OnTaskCompleted()
	{
		Task task = currentTask;
		if (!_started || IsFinished() || task == null)
		{
			return;
		}

		task.enabled = false;
		task.SendMessage("OnFinished", SendMessageOptions.DontRequireReceiver);
		task.BroadcastMessage("OnTaskPostCompleted", SendMessageOptions.DontRequireReceiver);

		if (Util.FindChildWithComponent<KillEnemies>(task) != null)
		{
			Singleton.events.onStageCompleted(stage);
		}

		StartTask(_taskIndex + 1);
	}

	public void ReportAction(WaitForAction.Type type, string argument)
	{
		if (currentTask != null)
		{
			currentTask.ReportAction(type, argument);
		}
	}

	#endregion

	#region waves

	// the waves of a stage (the n-th stage of the mission, counted from 1)
	public List<WaveData> GetStageWaves(int stageNumber)
	{
		var stages = _waves.Select(w => w.stage).Distinct().OrderBy(s => s).ToList();
		if (stageNumber < 1 || stageNumber > stages.Count)
		{
			return new List<WaveData>();
		}
		return _waves.Where(w => w.stage == stages[stageNumber - 1]).OrderBy(w => w.wave).ToList();
	}

	public void OnWaveStarted(WaveData wave)
	{
		_lastWave = wave;
	}

	// the wave being played (or the last one played, or the first one)
	public WaveData GetCurrentWave()
	{
		return _lastWave ?? _waves.FirstOrDefault();
	}

	public bool IsRobotMission()
	{
		var enemies = _waves
			.SelectMany(w => w.SpawnWhom().Keys)
			.Where(id => Singleton.data.enemies.ContainsKey(id))
			.Select(id => Singleton.data.enemies[id])
			.ToList();
		return enemies.Any() && enemies.All(e => e.HasMod("robot"));
	}

	#endregion

	#region places

	public static List<Cover> GetCoversForTask(Task task, CoverFilter filter)
	{
		IEnumerable<Cover> covers = task != null
			? task.GetComponentsInChildren<Cover>()
			: Util.FindObjectsOfType<Cover>();
		return covers.Where(c => IsOfFilter(c, filter)).ToList();
	}

	static bool IsOfFilter(Cover cover, CoverFilter filter)
	{
		switch (filter)
		{
			case CoverFilter.Player:
				return cover is PlayerCover;
			case CoverFilter.Friend:
				return !(cover is EnemyCover);
			case CoverFilter.Enemy:
				return cover is EnemyCover;
			default:
				return true;
		}
	}

	// the covers of the task being played
	public List<Cover> GetCovers(CoverFilter filter)
	{
		return currentTask != null
			? GetCoversForTask(currentTask, filter)
			: GetComponentsInChildren<Cover>().Where(c => IsOfFilter(c, filter)).ToList();
	}

	public List<Spawn> GetSpawns()
	{
		var spawns = currentTask != null ? currentTask.GetComponentsInChildren<Spawn>() : new Spawn[0];
		if (!spawns.Any())
		{
			spawns = GetComponentsInChildren<Spawn>();
		}
		if (!spawns.Any())
		{
			spawns = Util.FindObjectsOfType<Spawn>();
		}
		return spawns.ToList();
	}

	// where a side fights from: the middle of its covers
	public Vector3 FightingPos(CoverFilter filter)
	{
		var covers = GetCovers(filter);
		if (covers.Any())
		{
			return covers.Select(c => c.inside.position).Aggregate((a, b) => a + b) / covers.Count;
		}

		var player = Scene.Player;
		if (filter == CoverFilter.Enemy)
		{
			var enemies = Scene.Enemies;
			if (enemies.Any())
			{
				return enemies.Select(e => e.transform.position).Aggregate((a, b) => a + b) / enemies.Count;
			}
			return player != null ? player.transform.position + player.transform.forward * 10.0f : transform.position;
		}
		return player != null ? player.transform.position : transform.position;
	}

	// the direction from the player's side to the enemies'
	public Vector3 FightingDir()
	{
		var dir = FightingPos(CoverFilter.Enemy) - FightingPos(CoverFilter.Player);
		dir.y = 0.0f;
		if (dir.sqrMagnitude < 0.0001f)
		{
			return Scene.Player != null ? Scene.Player.transform.forward : Vector3.forward;
		}
		return dir.normalized;
	}

	#endregion

	#region difficulty

	public static string DifficultyToString(Difficulty difficulty)
	{
		switch (difficulty)
		{
			case Difficulty.Easy:
				return Strings.GetString("EASY");
			case Difficulty.Hard:
				return Strings.GetString("HARD");
			default:
				return Strings.GetString("NORMAL");
		}
	}

	// enemies' health
	public float HealthMod()
	{
		return MissionOption.healthMods.Peek((int)difficulty, 1.0f);
	}

	// a hit pains tougher enemies less
	public float PainMod()
	{
		return 1.0f / Mathf.Max(0.1f, HealthMod());
	}

	// added to the share of enemies shooting, snipering, throwing grenades...
	public int IntensityMod()
	{
		return MissionOption.intensityMods.Peek((int)difficulty, 0);
	}

	// added (as a part of it) to the time an enemy takes to aim before it shoots
	public float PreShootTimeMod(bool sniper = false)
	{
		return (sniper ? MissionOption.tSniperPreShootMod : MissionOption.tPreShootMod).Peek((int)difficulty, 0.0f);
	}

	// the damage enemies plan to deal: once the player has taken more than 'modCapFrom' of his total health in this
	// mission it is cut down, to 'modCapLow' of it at 'modCapTo' and beyond
	public float AutoBalance(float damage)
	{
		if (!Scene.Exists() || Scene.Player == null || Scene.Hive == null)
		{
			return damage;
		}
		float taken = Scene.Hive.realDamage / Mathf.Max(1.0f, Scene.Player.healthTotal);
		float cut = Mathf.InverseLerp(MissionOption.modCapFrom, MissionOption.modCapTo, taken);
		return damage * Mathf.Lerp(1.0f, MissionOption.modCapLow, cut);
	}

	#endregion

	#region end

	public static bool IsSuccess(ExitReason reason)
	{
		return reason == ExitReason.Success;
	}

	public static bool IsFailure(ExitReason reason)
	{
		return reason == ExitReason.FailurePlayerKilled
			|| reason == ExitReason.FailureFriendKilled
			|| reason == ExitReason.FailureOutOfTime;
	}

	public bool IsFinished()
	{
		return _exitReason != ExitReason.None;
	}

	void OnKill(Character killer, Character character, DamageInfo info)
	{
		if (!_started)
		{
			return;
		}
		if (character is Player)
		{
			MissionFailed(ExitReason.FailurePlayerKilled);
		}
		else if (character.IsFriend() && !(character is Drone))
		{
			MissionFailed(ExitReason.FailureFriendKilled);
		}
	}

	void MissionCompleted()
	{
		Finish(ExitReason.Success);
	}

	void MissionFailed(ExitReason reason)
	{
		Finish(reason);
	}

	// the player leaves the mission
	public void ExitMission()
	{
		Finish(ExitReason.Quit);
	}

	void Finish(ExitReason reason)
	{
		if (IsFinished() || mission == null)
		{
			return;
		}
		if (!_started)
		{
			// nothing was played yet: the player may only leave
			if (reason == ExitReason.Quit)
			{
				_exitReason = reason;
				Singleton.game.GoToHome();
			}
			return;
		}

		_finishTime = Time.time;
		_exitReason = reason;

		if (currentTask != null)
		{
			currentTask.enabled = false;
		}

		Singleton.events.onMissionFinished(reason, mission, difficulty);
		GameAnalytics.LogMissionExit(mission, reason);

		if (IsSuccess(reason) || IsFailure(reason))
		{
			StartCoroutine(ShowFinalPopup(IsFailure(reason)));
		}
		else
		{
			Singleton.game.GoToHome();
		}
	}

	IEnumerator ShowFinalPopup(bool fail)
	{
		float shownAt = Time.realtimeSinceStartup + finalPopupDelay;
		while (Time.realtimeSinceStartup < shownAt)
		{
			yield return null;
		}

		MissionFinalPopup popup = MissionFinalPopup.Open();
		popup.onClose = () => Singleton.game.GoToHome();
		popup.Init(fail);
	}

	#endregion
}
