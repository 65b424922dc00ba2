/*
 * Paces enemy behaviour in a mission and places new enemies. A looping intensity curve, rebuilt
 * from the mission and current wave every half second, sets per-action target shares. Each Ask
 * method grants an action only while the share of enemies already doing it is below that target.
 * Cover allocation goes through a shared occupancy map that SelectCover reads and OccupyCover
 * writes. Spawning combines a chosen cover, a fitting spawn point and a weighted model and colour
 * pick.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System;

public class Hive: MonoBehaviourExt {
	/// <summary>
	/// Offset added to every action target except movement; Init sets it from the mission.
	/// </summary>
	private int mod;
	/// <summary>
	/// Cover-to-occupant map. A released cover keeps its key with a null value until the next
	/// UpdateIntensity prunes it.
	/// </summary>
	private Dictionary<Cover, Character> coversUsage = new Dictionary<Cover, Character>();
	/// <summary>
	/// Comma-style list of curve type names; it is kept only for the debug line.
	/// </summary>
	private string intensityTypes = string.Empty;
	/// <summary>
	/// Curve points of every listed type, appended type by type, with each type sorted by time.
	/// </summary>
	private List<IntensityData> intensityData = new List<IntensityData>();
	public bool informantsEnabled = true;
	[NonSerialized]
	public EnemyInfo lastEnemyInfo;
	public Action onGrenadingChanged = () => {};
	[NonSerialized]
	public Dictionary<GrenadeBeacon, CountdownTimer> grenading = new Dictionary<GrenadeBeacon, CountdownTimer>();
	public Action onSniperingChanged = () => {};
	[NonSerialized]
	public Dictionary<Character, CountdownTimer> snipering = new Dictionary<Character, CountdownTimer>();

	/// <summary>
	/// Running sum that grows once per second and is shown only in the debug line.
	/// </summary>
	private float expectedDamage;
	private float lastDamageUpdateTime;
	[NonSerialized]
	public float plannedDamage;
	[NonSerialized]
	public float realDamage;
	[NonSerialized]
	public float realDamageCover;
	[NonSerialized]
	public float dealtDamage;
	[NonSerialized]
	public float dealtDamageCover;

	/// <summary>
	/// Seconds accumulated from frame deltas; used modulo the curve length to loop the curve.
	/// </summary>
	private float time {
		get;
		set;
	}

	private IntensityData intensity {
		get;
		set;
	}

	private void Awake() {
		LogTo("Mission.Hive");
	}

	/// <summary>
	/// Must run before the Ask methods, because it sets mod and builds the first intensity. It also
	/// registers a debug text that compares live action counts with their targets.
	/// </summary>
	public void Init() {
		lastDamageUpdateTime = Time.time;
		mod = Scene.Mission.IntensityMod();
		UpdateIntensity();
		Singleton.fpsCounter.debugInfo += () => {
			return intensity == null ? string.Empty : string.Format(
				"time: {0:0}/{1:0}, type: '{2}'",
				Scene.Mission.spentTime, Scene.Mission.mission.duration, intensityTypes
			) + ". " + string.Format(
				"intensity: {0}, moment: {1}",
				intensity.type, intensity.time
			) + "\n" + string.Format(
				"damage expected: {0:0}, planned: {1:0}, real: {2:0}+{3:0}",
				expectedDamage, plannedDamage, realDamage, realDamageCover
			) + "\n" + string.Format(
				 "enemies: {0}, friends: {1}",
				Scene.Enemies.Count, Scene.Friends.Count
			) + "\n" + string.Format(
				"mo: {0}/{1} ({2:0}%), {3:0}%",
				EnemiesMoving(), EnemiesAll(), 100f * EnemiesMoving() / EnemiesAll(), 100f * intensity.move / intensity.@base
			) + ", " + string.Format(
				"sh: {0}/{1} ({2:0}%), {3:0}%",
				EnemiesShooting(), EnemiesAll(), 100f * EnemiesShooting() / EnemiesAll(), 100f * (intensity.shoot + mod) / intensity.@base
			) + ", " + string.Format(
				"sn: {0}/{1} ({2:0}%), {3:0}%",
				EnemiesSnipering(), EnemiesAll(), 100f * EnemiesSnipering() / EnemiesAll(), 100f * (intensity.sniper + mod) / intensity.@base
			) + "\n" + string.Format(
				"gr: {0}/{1} ({2:0}%), {3:0}%",
				EnemiesThrowingGrenade(), EnemiesAll(), 100f * EnemiesThrowingGrenade() / EnemiesAll(), 100f * (intensity.grenade + mod) / intensity.@base
			) + ", " + string.Format(
				"sh-m: {0}/{1} ({2:0}%), {3:0}%",
				EnemiesShootOnMove(), EnemiesAll(), 100f * EnemiesShootOnMove() / EnemiesAll(), 100f * (intensity.shootOnMove + mod) / intensity.@base
			) + ", " + string.Format(
				"dr: {0}/{1} ({2:0}%), {3:0}%",
				EnemiesDroning(), EnemiesAll(), 100f * EnemiesDroning() / EnemiesAll(), 100f * (intensity.drone + mod) / intensity.@base
			) + "\n" + string.Format(
				"chars info: {0}",
				string.Join("\n", Scene.Chars.Select(e => Util.ToStringShort(e.transform.position) + ": " + e.GismoText()).ToArray()),
				Scene.Friends.Count
			);
		};
	}

	private void Update() {
		UpdateIntensity();
	}

	private void UpdateIntensity() {
		// The curve list is rebuilt at most every 0.5 s. A wave's own intensity overrides the
		// mission's, and an empty mission value falls back to "normal".
		if (Util.DoRarely(this, "intensity_change", 0.5f)) {
			intensityTypes = Scene.Mission.mission.intensity;
			if (intensityTypes == string.Empty) {
				intensityTypes = "normal";
			}
			WaveData waveData = Scene.Mission.GetCurrentWave();
			if (waveData != null && waveData.intensity != string.Empty) {
				intensityTypes = waveData.intensity;
			}
			intensityData.Clear();
			foreach (var type in Util.HumanListToList(intensityTypes)) {
				var curveData = Singleton.data.intensity.Values.Where(i => i.type == type).OrderBy(i => i.time).ToList();
				intensityData.AddRange(curveData);
			}
		}

		time += Time.deltaTime;
		// Picks the first point whose time is past the looped clock. With points at 10, 20 and 30
		// and time 45, 45 % 30 = 15, so the point at 20 is chosen.
		intensity = intensityData.First(i => i.time > time % intensityData.Last().time);

		// Drops entries that OccupyCover released, so their covers count as free again in
		// SelectCover.
		if (coversUsage.Count(p => p.Value == null) > 0) {
			coversUsage = coversUsage.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value);
		}

		// Once per second, adds the average DPS of the wave's spawn list, scaled by the shooting
		// share (shoot + mod). SpawnWhom counts are expanded so each enemy weighs in. For example,
		// {a:2, b:1} averages the DPS over a, a, b.
		if (Time.time - lastDamageUpdateTime >= 1f) {
			lastDamageUpdateTime = Time.time;
			float expected = 0f;

			WaveData waveData = Scene.Mission.GetCurrentWave();
			if (waveData != null) {
				float presence = intensity.shoot + mod;
				List<EnemyData> data = waveData.SpawnWhom().SelectMany(p => Enumerable.Range(0, p.Value).Select(n => Singleton.data.enemies[p.Key])).ToList();
				float averageDps = data.Any() ? data.Select(e => Character.GetDps(e)).Average() : 0f;
				expected = 1f * averageDps * presence;
			}
			expectedDamage += expected;
		}
	}

	/// <summary>
	/// The counters below give the numerators for the Ask ratios. Bot counters skip drones, and the
	/// drone counter skips bots.
	/// </summary>
	private int EnemiesMoving() {
		return Scene.Enemies.OfType<Bot>().Count(h => h.IsChangingCover());
	}

	private int EnemiesShooting() {
		return Scene.Enemies.OfType<Bot>().Count(e => e.WillShoot() && !e.IsSniper());
	}

	private int EnemiesSnipering() {
		return Scene.Enemies.OfType<Bot>().Count(e => e.WillShoot() && e.IsSniper());
	}

	private int EnemiesThrowingGrenade() {
		return Scene.Enemies.OfType<Bot>().Count(e => e.WillThrowGrenade());
	}

	private int EnemiesShootRocket() {
		return Scene.Enemies.OfType<Bot>().Count(e => e.WillShootRocket());
	}

	private int EnemiesShootOnMove() {
		return Scene.Enemies.OfType<Bot>().Count(e => e.WillShootOnMove());
	}

	private int EnemiesDroning() {
		return Scene.Enemies.OfType<Drone>().Count(e => e.WillShoot());
	}

	private int EnemiesAll() {
		return Scene.Enemies.Count;
	}

	/// <summary>
	/// Returns a free cover that matches the enemy's weights, or null. In onslaught missions that
	/// have onslaught covers, a random free one is picked, or null if none is free. Other missions
	/// never use onslaught covers.
	/// </summary>
	protected EnemyCover SelectCover(EnemyData data) {
		var allCovers = Scene.Mission.GetCovers(Mission.CoverFilter.Enemy).Cast<EnemyCover>().ToList();
		if (Scene.Mission.mission.IsOnslaught()) {
			var onslaughtCovers = allCovers.Where(c => c.onslaught);
			if (onslaughtCovers.Any()) {
				return onslaughtCovers.Where(c => !coversUsage.ContainsKey(c)).Shuffle().FirstOrDefault();
			}
		}
		else {
			allCovers = allCovers.Where(c => !c.onslaught).ToList();
		}
		// Each range weight is multiplied by each posture weight, giving 20 range/posture rules.
		var prioritiesA = new Dictionary<string, float>() {
			{ "close", data.close },
			{ "medium", data.medium },
			{ "far", data.far },
			{ "sniper", data.sniper },
			{ "boss", data.boss }
		};
		var prioritiesB = new Dictionary<string, float>() {
			{ "sit", data.sit },
			{ "stand", data.stand },
			{ "sitUnc", data.sitUnc },
			{ "standUnc", data.standUnc }
		};
		var priorities = prioritiesA
			.SelectMany(a => prioritiesB.Select(b => new KeyValuePair<string, string>(a.Key, b.Key)))
			.ToDictionary(p => p, p => prioritiesA[p.Key] * prioritiesB[p.Value]);
		// Shuffling before the descending sort gives equally weighted rules a random order.
		var rules = priorities.Keys.Shuffle();
		rules.Sort((ab, cd) => -priorities[ab].CompareTo(priorities[cd]));

		var coversLeft = new List<EnemyCover>();
		bool useful = false;
		KeyValuePair<string, string> rule;
		// Tries rules from best to worst. A rule with no matching covers at all is dropped
		// silently. A rule whose covers are all taken also sets useful. After that, reaching a
		// rule with weight 0 or below returns null. So zero-weight rules are tried only while no
		// earlier rule matched any cover.
		while (true) {
			if (rules.Count == 0) {
				return null;
			}
			rule = rules.First();
			if (priorities[rule] <= 0f && useful) { // rule not useful already
				return null;
			}
			coversLeft = allCovers;
			// A
			if (rule.Key == "close") {
				coversLeft = coversLeft.Where(c => c.range == EnemyCover.Range.Close).ToList();
			}
			else if (rule.Key == "medium") {
				coversLeft = coversLeft.Where(c => c.range == EnemyCover.Range.Medium).ToList();
			}
			else if (rule.Key == "far") {
				coversLeft = coversLeft.Where(c => c.range == EnemyCover.Range.Far).ToList();
			}
			else if (rule.Key == "sniper") {
				coversLeft = coversLeft.Where(c => c.sniper).ToList();
			}
			else if (rule.Key == "boss") {
				coversLeft = coversLeft.Where(c => c.boss).ToList();
			}
			// B
			if (rule.Value == "sit") {
				coversLeft = coversLeft.Where(c => c.IsCovered() && c.IsSittingIn()).ToList();
			}
			else if (rule.Value == "stand") {
				coversLeft = coversLeft.Where(c => c.IsCovered() && !c.IsSittingIn()).ToList();
			}
			else if (rule.Value == "sitUnc") {
				coversLeft = coversLeft.Where(c => !c.IsCovered() && c.IsSittingIn()).ToList();
			}
			else if (rule.Value == "standUnc") {
				coversLeft = coversLeft.Where(c => !c.IsCovered() && !c.IsSittingIn()).ToList();
			}
			if (!coversLeft.Any()) {
				rules.Remove(rule);
				continue;
			}
			coversLeft = coversLeft.Where(c => !coversUsage.ContainsKey(c)).ToList();
			if (!coversLeft.Any()) {
				useful = true;
				rules.Remove(rule);
				continue;
			}
			break;
		}
		var cover = coversLeft.Shuffle().First();
		return cover;
	}

	/// <summary>
	/// Tier used when a name has no digits. It is 1 if the scene, mission or player info is
	/// missing, the story tier for special missions, and the mission tier otherwise.
	/// </summary>
	private static int AutoTier() {
		if (!Scene.Exists() || !Scene.Mission || Scene.Mission.mission == null || !Singleton.playerInfo) {
			return 1;
		}
		MissionData mission = Scene.Mission.mission;
		return mission.IsSpecial() ? Singleton.playerInfo.missions.storyTier : mission.tier;
	}

	/// <summary>
	/// Passes cover changes on to the occupant, but only if it is a Human.
	/// </summary>
	public void OnCoverWasChanged(Cover cover, Cover.Change change) {
		if (coversUsage.ContainsKey(cover) && coversUsage[cover] != null) {
			if (coversUsage[cover] is Human) {
				(coversUsage[cover] as Human).OnCoverWasChanged(cover, change);
			}
		}
	}

	#region Spawning

	public class EnemyInfo {
		public EnemyData data;
		public Spawn spawn;
		public EnemyCover firstCover;
		public bool isInformant = false;

		/// <summary>
		/// Builds info for an enemy already in the scene. It picks a random enemy type whose model
		/// list contains the object's name without the clone postfix, and uses whatever Spawn the
		/// search returns.
		/// </summary>
		public static EnemyInfo PrePlaced(GameObject obj) {
			EnemyInfo info = new EnemyInfo();
			var objName = Util.WithoutClonePostfix(obj.name);
			var datas = Singleton.data.enemies.Values.Where(e => Util.HumanListToList(e.models).Contains(objName));
			info.data = datas.RandomFrom();
			info.spawn = Util.FindObjectOfType<Spawn>();
			return info;
		}
	}

	/// <summary>
	/// Picks a model by weight and returns null if Resources has no such prefab. Character.Init
	/// gets the info before parenting, and the default parent is "/Spawned".
	/// </summary>
	private GameObject SubSpawn(EnemyInfo info, GameObject parent, Vector3 position, Quaternion rotation) {
		string modelName = Util.RandomByWeights(Util.HumanListToDict(info.data.models));
		var model = Resources.Load(modelName) as GameObject;
		if (model == null) {
			return null;
		}
		var what = GameObjectCache.Instantiate(model, position, rotation);
		what.GetComponent<Character>().Init(info);
		Util.SetParent(what, parent ? parent : Util.FindOrCreate("/Spawned"));
		return what;
	}

	/// <summary>
	/// A repeat call replaces the character's timer. The change event fires after every start or
	/// stop.
	/// </summary>
	public void StartSnipering(Character c, float time) {
		snipering[c] = new CountdownTimer(time);
		onSniperingChanged();
	}

	public void StopSnipering(Character c) {
		snipering.Remove(c);
		onSniperingChanged();
	}

	public void StartGrenading(GrenadeBeacon g, float time) {
		grenading[g] = new CountdownTimer(time);
		onGrenadingChanged();
	}

	public void StopGrenading(GrenadeBeacon g) {
		grenading.Remove(g);
		onGrenadingChanged();
	}

	/// <summary>
	/// Returns null for an unknown id, and also when a non-drone, non-chicken enemy gets no cover.
	/// Spawn does not mark the cover in the occupancy map; only OccupyCover does.
	/// </summary>
	public GameObject Spawn(string id, GameObject parent = null, Action<EnemyInfo> preProcess = null, Action<Character> postProcess = null) {
		if (!Singleton.data.enemies.ContainsKey(id)) {
			return null;
		}
		var data = Singleton.data.enemies[id];
		EnemyCover cover = null;
		if (!data.HasMod("drone") && !data.HasMod("chicken")) {
			cover = SelectCover(data);
			if (!cover) {
				return null;
			}
		}
		Spawn spawn = cover ? cover.specificSpawn : null;
		// Without a cover-specific spawn, only spawns with no covers attached qualify. The first
		// matching category wins: onslaught, then chicken, then drone, then jump. Jump also needs
		// the chance roll from the jump parameter. Otherwise the spawn must be in none of these
		// categories.
		if (!spawn) {
			var spawnsAvailable = Scene.Mission.GetSpawns().Where(s => s.covers.Count == 0);
			if (Scene.Mission.mission.IsOnslaught() && spawnsAvailable.Any(s => s.onslaught)) {
				spawnsAvailable = spawnsAvailable.Where(s => s.onslaught);
			}
			else if (data.HasMod("chicken") && spawnsAvailable.Any(s => s.chicken)) {
				spawnsAvailable = spawnsAvailable.Where(s => s.chicken);
			}
			else if (data.HasMod("drone") && spawnsAvailable.Any(s => s.drone)) {
				spawnsAvailable = spawnsAvailable.Where(s => s.drone);
			}
			else if (data.HasMod("jump") && Util.Chance(data.GetParam<int>("jump", 0, 100)) && spawnsAvailable.Any(s => s.jump)) {
				spawnsAvailable = spawnsAvailable.Where(s => s.jump);
			}
			else {
				spawnsAvailable = spawnsAvailable.Where(s => !s.jump && !s.drone && !s.onslaught && !s.chicken);
			}

			spawn = spawnsAvailable.RandomFrom();
		}
		var position = spawn.transform.position;
		Util.SamplePosition(ref position);
		var info = new EnemyInfo() {
			data = data,
			spawn = spawn,
			firstCover = cover
		};
		// preProcess can change the info before the model is picked from it.
		if (preProcess != null) {
			preProcess(info);
		}
		var what = SubSpawn(info, parent, position, spawn.transform.rotation);
		// A precached colour is used when present, otherwise one is picked by weight. Its material
		// replaces skinned meshes on the default and hitable layers, and TransparentFX meshes get
		// the eye material.
		if (data.colors != string.Empty) {
			var color = Scene.inst.TryGetPrecachedColor(data);
			if (color == null) {
				string colorKey = Util.RandomByWeights(Util.HumanListToDict(data.colors));
				color = Singleton.data.colors[colorKey];
			}
			if (color.material != string.Empty) {
				Singleton.visual.ChangeMaterials<SkinnedMeshRenderer>(what, 1 << Const.LayerDefault | 1 << Const.LayerHitable | 1 << Const.LayerSubHitable, color.material);
				Singleton.visual.ChangeMaterials<SkinnedMeshRenderer>(what, 1 << Const.LayerTransparentFX, "EM_208_Eyes");
			}
		}
		if (postProcess != null) {
			postProcess(what.GetComponent<Character>());
		}
		return what;
	}

	/// <summary>
	/// Hostages skip cover, spawn selection and colouring.
	/// </summary>
	public GameObject SpawnHostage(string what, SpawnHostage pos, GameObject parent) {
		if (!Singleton.data.enemies.ContainsKey(what)) {
			return null;
		}
		var data = Singleton.data.enemies[what];
		var info = new EnemyInfo() {
			data = data
		};
		var what2 = SubSpawn(info, parent, pos.transform.position, pos.transform.rotation);
		return what2;
	}

	#endregion

	/// <summary>
	/// Unlike AskForCover, this ignores the movement share and always occupies the cover it gets.
	/// </summary>
	public Cover DemandCover(Bot bot, EnemyCover cover) {
		if (cover == null) {
			cover = SelectCover(bot.data);
			if (cover == null) {
				return null;
			}
		}
		OccupyCover(bot, cover);
		return cover;
	}

	public Cover AskForCover(Bot bot) {
		// Movement uses the bare move value, without mod. If there are no enemies, 0f/0f gives NaN
		// and the comparison is false.
		bool tryChange = (float)EnemiesMoving() / (float)EnemiesAll() < (float)intensity.move / (float)intensity.@base;
		if (!tryChange) {
			return null;
		}
		Cover cover = SelectCover(bot.data);
		if (cover == null) {
			return null;
		}
		OccupyCover(bot, cover);
		return cover;
	}

	/// <summary>
	/// Frees the bot's old cover before recording the new one, so a bot holds at most one entry.
	/// </summary>
	private void OccupyCover(Bot bot, Cover cover) {
		Cover oldCover = bot.GetCover();
		if (oldCover != null) {
			coversUsage[oldCover] = null;
		}
		coversUsage[cover] = bot;
	}

	/// <summary>
	/// For example, with 10 enemies, 3 shooting, shoot 4, mod 1 and base 10: 0.3 &lt; 0.5, so
	/// shooting is allowed. With no enemies the NaN ratio gives false, and the same holds for each
	/// Ask method below.
	/// </summary>
	public bool AskForShooting(Character character) {
		return (float)EnemiesShooting() / (float)EnemiesAll() < (float)(intensity.shoot + mod) / (float)intensity.@base;
	}

	public bool AskForSnipering(Character character) {
		return (float)EnemiesSnipering() / (float)EnemiesAll() < (float)(intensity.sniper + mod) / (float)intensity.@base;
	}

	public bool AskForThrowingGrenade(Character character) {
		return (float)EnemiesThrowingGrenade() / (float)EnemiesAll() < (float)(intensity.grenade + mod) / (float)intensity.@base;
	}

	public bool AskForShootRocket(Character character) {
		return (float)EnemiesShootRocket() / (float)EnemiesAll() < (float)(intensity.rocket + mod) / (float)intensity.@base;
	}

	public bool AskForShootOnMove(Character character) {
		return (float)EnemiesShootOnMove() / (float)EnemiesAll() < (float)(intensity.shootOnMove + mod) / (float)intensity.@base;
	}

	public bool AskForDroning(Character character) {
		return (float)EnemiesDroning() / (float)EnemiesAll() < (float)(intensity.drone + mod) / (float)intensity.@base;
	}

	/// <summary>
	/// Drops every digit from anywhere in the string: "a1b2" becomes "ab".
	/// </summary>
	public static string ParseName(string what) {
		return new string(what.Where(c => !char.IsDigit(c)).ToArray());
	}

	/// <summary>
	/// Joins every digit into one number: "a1b2" gives 12. With no digits it falls back to
	/// AutoTier, and a digit run beyond int range makes Convert throw.
	/// </summary>
	public static int ParseTier(string what) {
		return what.Any(c => char.IsDigit(c)) ? Convert.ToInt32(new string(what.Where(c => char.IsDigit(c)).ToArray())) : AutoTier();
	}

	/// <summary>
	/// "soldier3" stays "soldier3", while "soldier" with no scene becomes "soldier1".
	/// </summary>
	public static string NameToId(string what) {
		return ParseName(what) + ParseTier(what);
	}

	/// <summary>
	/// An enemy targets a friendly drone if any exists, otherwise the player. The character's hash
	/// code is passed to RandomFrom. A friend targets an enemy, or gets null when none exist.
	/// </summary>
	public static Character GetTarget(Character ch) {
		if (ch.IsEnemy()) {
			var drones = Scene.FriendDrones;
			if (drones.Any()) {
				return drones.RandomFrom(ch.GetHashCode());
			}
			return Scene.Player;
		}
		var enemies = Scene.Enemies;
		return enemies.Any() ? enemies.RandomFrom(ch.GetHashCode()) : null;
	}
}
