using System;
using System.Collections.Generic;
using System.Linq;

public class WaveData : BaseData {
	public string mission;
	public int stage;
	public int wave;
	public string spawn;
	public int enemiesLeft; //0 - stop wave when all enemies are dead
	public string nextCond;
	public float timeLimit; //sec,0 - don't spawn additional enemies after the timeout
	public string intensity;

	public int informants; //send enemies to red zone in informants amount (not killed)
	public float nextDelay; //sec
	public float bossHealth; //100 = one boss. spawn a boss when Queen drops boss health to this amount
	
	Dictionary<string,int> _cachedSpawnDict;

	/// <summary>
	/// Reads "time" and "boss" from nextCond, using only the first value of each. A missing key
	/// gives 0. float.Parse uses the current culture and throws on text it cannot read.
	/// </summary>
	public override void Process() {
		Dictionary<string, List<string>> cond = Util.HumanModsToDictionary(nextCond);
		
		nextDelay = cond.ContainsKey("time") ? float.Parse (cond["time"][0]) : 0;
		bossHealth = cond.ContainsKey("boss") ? float.Parse (cond["boss"][0]) : 0;
	}
	
	public override void Check() {
		
	}

	static string WavesNames(IEnumerable<WaveData> waves) {
		return string.Join(", ", waves.Select(w=>string.Format("[{0}]{1}:{2}-{3}", w.id, w.mission, w.stage, w.wave)).ToArray());
	}

	/// <summary>
	/// realWaves keeps the last wave of each mission and stage when it has an enemy count or a next
	/// condition. enemies lists the spawn ids absent from enemy data. numWaves collects waves that
	/// share a mission, stage and wave number.
	/// </summary>
	public static void CheckAll (IEnumerable<WaveData> data) {
		// Wait generates enemies on Timeout, BossRush and CrystalHunter don't generates enemies, so skip them
		var realWaves = data
			.GroupBy(w => w.mission)
			.SelectMany(p => p.GroupBy(w => w.stage)
			            .Select(pp => pp.OrderBy(w => w.wave).Last()))
			.Where(w => (w.enemiesLeft != 0 || w.nextCond != string.Empty));
		
		var tiers = Singleton.data.missions.Values.Where(m => !m.IsSpecial()).Select(m => m.tier).Distinct();
		
		// CheckData only keys with spawns in wave
		var enemies = (data
		               .SelectMany(w => Util.HumanListToDict(w.spawn).Keys
			                   .SelectMany(s => 
			                               (s.Any(c => char.IsDigit(c))
		         ? new[] { Hive.NameToId(s) }
		         : tiers.Select(t => s + t)))
		               .Where(e => !Singleton.data.enemies.ContainsKey(e))))
			.Distinct()
			.ToList();
		
		var numWaves = (data
		.GroupBy(w => w.mission)
		.SelectMany(pm => pm.GroupBy(w => w.stage)
		                    .SelectMany(ps => ps.GroupBy(w => w.wave)
		                                .Where(w => w.Count() > 1)
		                                .SelectMany(pw => pw))));
	}
	
	
	public Dictionary<string, int> SpawnWhom() {
		// Built once. Later changes to spawn are not reflected. If two names map to the same id,
		// ToDictionary throws.
		if (_cachedSpawnDict == null) {
			_cachedSpawnDict = Util.HumanListToDict(spawn).ToDictionary(
				p => Hive.NameToId(p.Key), 
				p => (int)p.Value
			);
		}
		return _cachedSpawnDict;
	}
	
}
