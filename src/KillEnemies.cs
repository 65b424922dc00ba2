using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenmetor.Localization;

// A fighting stage of the mission (a child named "KillEnemies" of its task). When the task starts it plays the
// stage's waves from the mission's wave data, one after the other: a wave spawns its enemies through the Hive (no
// more alive at once than the mission allows on screen), and it is over when no more than its 'enemiesLeft' are
// still alive, when its time limit has run out, or when the bosses' health has dropped to its 'boss' value; then the
// next one starts after its delay. The stage is completed once its last wave is over and its enemies are down (a
// survival mission plays its waves again until its time is up). Hostages of the stage are rescued then.
public class KillEnemies : MonoBehaviourExt
{
	// enemy covers closer to the player's covers than these are close, then medium, then far
	public float distanceClose = 5f;
	public float distanceMedium = 8f;
	// the stage in the mission's waves (counted from 1); 0 - the order of this stage in the mission
	public int stage;
	// seconds between two enemies of a wave
	public float spawnInterval = 0.75f;

	List<WaveData> _waves = new List<WaveData>();
	int _waveIndex = -1;
	WaveData _wave;
	float _waveStartTime;
	float _waveEndTime = -1f;
	Queue<string> _toSpawn = new Queue<string>();
	int _informantsLeft;
	float _lastSpawnTime;

	HashSet<Character> _enemies = new HashSet<Character>();
	HashSet<Character> _waveEnemies = new HashSet<Character>();
	List<Hostage> _hostages = new List<Hostage>();
	int _total;
	int _killed;
	bool _running;

	void Awake()
	{
		LogTo("Mission.KillEnemies");
	}

	void OnActivate()
	{
		if (_running || !Scene.Exists() || !Scene.Mission)
		{
			return;
		}

		_waves = Scene.Mission.GetStageWaves(stage > 0 ? stage : Scene.Mission.stage);
		_total = _waves.Sum(w => w.SpawnWhom().Values.Sum());
		_running = true;

		Singleton.events.onKill += OnKill;
		SpawnHostages();
		NextWave();
	}

	void OnDestroy()
	{
		if (Singleton.Exists())
		{
			Singleton.events.onKill -= OnKill;
		}
	}

	public string GetText()
	{
		return Strings.GetStringFormat("Neutralize enemies: {0}/{1}", _killed, Mathf.Max(_total, _killed));
	}

	void OnKill(Character killer, Character victim, DamageInfo info)
	{
		if (_enemies.Contains(victim))
		{
			_killed++;
		}
	}

	void Update()
	{
		if (!_running)
		{
			return;
		}

		_enemies.RemoveWhere(e => e == null || !e.IsAlive());
		_waveEnemies.RemoveWhere(e => e == null || !e.IsAlive());

		if (_wave != null)
		{
			SpawnNext();
			if (_waveEndTime < 0f && IsWaveOver())
			{
				_waveEndTime = Time.time;
			}
			if (_waveEndTime >= 0f && Time.time - _waveEndTime >= _wave.nextDelay)
			{
				NextWave();
			}
		}
		else if (!_enemies.Any() || (_total > 0 && _killed * 100f >= Scene.Mission.mission.killPercent * _total))
		{
			Complete();
		}
	}

	void NextWave()
	{
		_waveIndex++;
		if (_waveIndex >= _waves.Count && Scene.Mission.mission.IsSurvival() && _waves.Any())
		{
			_waveIndex = 0;
		}

		_wave = _waveIndex < _waves.Count ? _waves[_waveIndex] : null;
		_waveEnemies.Clear();
		_waveEndTime = -1f;
		if (_wave == null)
		{
			return;
		}

		_waveStartTime = Time.time;
		_toSpawn.Clear();
		foreach (var id in _wave.SpawnWhom().SelectMany(p => Enumerable.Repeat(p.Key, p.Value)).Shuffle())
		{
			_toSpawn.Enqueue(id);
		}
		_informantsLeft = _wave.informants;
		Scene.Mission.OnWaveStarted(_wave);
	}

	void SpawnNext()
	{
		if (!_toSpawn.Any() || Time.time - _lastSpawnTime < spawnInterval)
		{
			return;
		}

		int onScreen = Scene.Mission.mission.enemiesOnScreen;
		if (onScreen > 0 && _enemies.Count >= onScreen)
		{
			return;
		}

		_lastSpawnTime = Time.time;
		string id = _toSpawn.Dequeue();
		bool informant = Scene.Hive.informantsEnabled
			&& (_informantsLeft > 0 || (_wave.informants == 0 && Util.Chance(Scene.Mission.mission.informantsPercent)));
		var spawned = Scene.Hive.Spawn(id, gameObject, info => {
			info.isInformant = informant && !info.data.HasMod("robot");
		}, null);

		if (spawned == null)
		{
			// no cover or no spawn left for it now: try again later
			_toSpawn.Enqueue(id);
			return;
		}

		var character = spawned.GetComponent<Character>();
		if (character is Bot && (character as Bot).IsInformant())
		{
			_informantsLeft--;
		}
		_enemies.Add(character);
		_waveEnemies.Add(character);
	}

	bool IsWaveOver()
	{
		if (_wave.timeLimit > 0 && Time.time - _waveStartTime >= _wave.timeLimit)
		{
			return true;
		}
		if (_toSpawn.Any())
		{
			return false;
		}
		if (_wave.bossHealth > 0)
		{
			var bosses = _waveEnemies.Where(e => e.IsBoss()).ToList();
			float health = bosses.Sum(b => 100f * b.health / b.healthTotal);
			return health <= _wave.bossHealth;
		}
		return _waveEnemies.Count <= _wave.enemiesLeft;
	}

	void SpawnHostages()
	{
		int count = Scene.Mission.mission.hostagesPerStage;
		var task = Util.FindComponentUpwards<Task>(gameObject);
		var places = task != null ? task.GetComponentsInChildren<SpawnHostage>().ToList() : new List<SpawnHostage>();
		var kinds = Singleton.data.enemies.Values.Where(e => e.HasMod("hostage")).Select(e => e.id).ToList();
		if (count <= 0 || !places.Any() || !kinds.Any())
		{
			return;
		}

		foreach (var place in places.Shuffle().Take(count))
		{
			var hostage = Scene.Hive.SpawnHostage(Util.RandomFrom(kinds), place, gameObject);
			if (hostage != null && hostage.GetComponent<Hostage>() != null)
			{
				_hostages.Add(hostage.GetComponent<Hostage>());
			}
		}
	}

	void Complete()
	{
		_running = false;
		foreach (var hostage in _hostages)
		{
			if (hostage != null && hostage.IsAlive())
			{
				hostage.OnWasRescued();
			}
		}
		SendMessageUpwards("OnTaskCompleted");
	}
}
