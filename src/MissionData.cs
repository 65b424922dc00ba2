/*
 * Describes one mission row loaded as data. The class flags compare the class string to fixed
 * names, reward strings are parsed into integer lists on demand, and the mastery string is
 * unfolded once into condition names with argument lists. Lock, play and completion state are not
 * kept here; they are asked from Singleton.playerInfo.missions, which is handed this object.
 * Process fills in a default mission type, and CheckAll builds validation queries over reward
 * counts and referenced weapon ids and types.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class MissionData : BaseData {
	public string @class;
	public int tier;
	public int n;
	public string name;
	public int analyticsN;
	public string type;
	public string scene;
	public string description;
	public float power;
	public float suit;
	public string diffMod;
	public float energy;
	public float duration;

	public string intensity;
	public string rewardXp;
	public string rewardSc;
	public string rewardRp;
	public string mastery;
	public string giveWeapon;
	public string needWeapon;
	public string needWeaponType;
	public string stages;
	public int enemiesPerStage;
	public int enemiesOnScreen;
	public string enemiesVariety;
	public float informantsPercent;
	public float killPercent = 100.0f;
	public int hostagesPerStage;
	public float durationTotal;
	public string storyBoss;
	public float robotShootingDistance = 4.0f;

	/// <summary>
	/// Lazy caches that UnfoldMastery fills together: _masteryConditions keeps the condition names
	/// in written order, and _masteryUnfolded maps each name to its trimmed argument strings.
	/// </summary>
	private List<string> _masteryConditions;
	private Dictionary<string, List<string>> _masteryUnfolded;

	public MissionData() : base() {
	}

	public bool IsStory() {
		return @class == "story";
	}

	public bool IsEscalation() {
		return @class == "escalation";
	}

	public bool IsTraining() {
		return @class == "training";
	}

	public bool IsDaily() {
		return @class == "daily";
	}

	public bool IsOnslaught() {
		return @class == "onslaught";
	}

	public bool IsHostage() {
		return @class == "hostage";
	}

	public bool IsSurvival() {
		return @class == "survival";
	}

	public bool IsSpecial() {
		return @class == "special";
	}

	public bool IsLocked() {
		return !IsPlayable();
	}

	/// <summary>
	/// Playability depends on the player's saved mission progress, not on any field of this row, so
	/// the result can change during a session.
	/// </summary>
	public bool IsPlayable() {
		return Singleton.playerInfo.missions.IsPlayable(this);
	}

	public void Complete() {
		Singleton.playerInfo.missions.Complete(this);
	}

	/// <summary>
	/// An empty reward string is read as "0", so it yields the single-entry list [0] instead of an
	/// empty list; any entry that is not an integer makes int.Parse throw FormatException.
	/// </summary>
	private static List<int> ParseReward(string reward) {
		return Util.HumanListToList(reward != string.Empty ? reward : "0").Select(s => int.Parse(s)).ToList();
	}

	/// <summary>
	/// These are parsed again on every access, so each read returns a new list and pays the parsing
	/// cost again.
	/// </summary>
	public List<int> rewardXp_ { get { return ParseReward(rewardXp); } }
	public List<int> rewardSc_ { get { return ParseReward(rewardSc); } }
	public List<int> rewardRp_ { get { return ParseReward(rewardRp); } }

	/// <summary>
	/// A row that leaves type empty falls back to "KillAll"; a null type stays null because it is
	/// compared only against string.Empty.
	/// </summary>
	override public void Process() {
		if(this.type == string.Empty)
			this.type = "KillAll";
	}

	override public void Check() {
	}

	public static void CheckAll(IEnumerable<MissionData> data) {
		// A reward string counts as valid only when it parses to exactly one or three values,
		// which covers the [0] produced for an empty string.
		Func<string, bool> CheckReward = delegate(string r) { return Util.InArray(ParseReward(r).Count, new int[]{1, 3}); };
		var invalidReward = data
			.Where(m => !new string[]{m.rewardXp, m.rewardSc, m.rewardRp}.All(r => CheckReward(r)));
		var invalidGiveWeapon = data
			.Where(m => m.giveWeapon != string.Empty)
			.SelectMany(m => Util.HumanListToList(m.giveWeapon))
			.Where(w => !Singleton.data.weapons.ContainsKey(w));
		var invalidNeedWeapon = data
			.Where(m => m.needWeapon != string.Empty)
			.Where(m => !Singleton.data.weapons.ContainsKey(m.needWeapon));
		var invalidNeedType = data
			.Where(m => m.needWeaponType != string.Empty)
			.Where(m => !Singleton.data.weapons.Values.Any(w => w.type.ToString().ToLower() == m.needWeaponType.ToLower()));
	}

	/// <summary>
	/// Parses mastery text such as "kills(5;2), noHit" into the names kills and noHit, with kills
	/// mapped to ["5","2"] and noHit to an empty list, assuming Util.Split breaks on the given
	/// separator.
	/// </summary>
	private void UnfoldMastery() {
		// The non-null condition list doubles as the parsed flag, so parsing runs once per
		// instance and later changes to mastery are not picked up.
		if(_masteryConditions != null)
			return;

		_masteryConditions = new List<string>();
		_masteryUnfolded = new Dictionary<string, List<string>>();

		var masteryStrings = Util.Split(this.mastery, new string[1]{","});
		foreach(var cond in masteryStrings) {
			var parts = Util.Split(cond, new string[1]{"("});
			var condName = parts[0].Trim();

			// Condition names must be unique per mission, because they are used as dictionary
			// keys; a repeat is logged as an error.
			if(_masteryConditions.Exists(x => x == condName))
				Debug.LogError("Duplicated mastery condition: \"" + condName + "\" in " + id + " (forbidden, wont work)");

			var args = new List<string>();
			if(parts.Length > 1) {
				var args_strs = Util.Split(parts[1], new string[1]{";"});
				// Keeps only the text before the first ")" in the last argument, which turns "2)"
				// into "2".
				args_strs[args_strs.Length - 1] = Util.Split(args_strs[args_strs.Length - 1], new string[1]{")"})[0];
				foreach(var value in args_strs)
					args.Add(value.Trim());
			}
			_masteryConditions.Add(condName);
			_masteryUnfolded.Add(condName, args);
		}
	}

	public List<string> masteryConditions { get { UnfoldMastery(); return _masteryConditions; } }
	public int masteryConditionsCount { get { return masteryConditions.Count; } }
	/// <summary>
	/// Counts the conditions that the player's mission progress reports as fulfilled for this
	/// mission, from 0 up to masteryConditionsCount.
	/// </summary>
	public int fullfilledMasteryConditionsCount {
		get {
			int count = 0;
			foreach(var condName in masteryConditions)
				if(Singleton.playerInfo.missions.IsMasteryConditionFulfilled(this, condName))
					count++;
			return count;
		}
	}

	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException for a name absent from mastery, so
	/// callers check HasMasteryCondition first.
	/// </summary>
	public List<string> GetMasteryConditionArguments(string condition) {
		UnfoldMastery();
		return _masteryUnfolded[condition];
	}

	public bool HasMasteryCondition(string condition) {
		UnfoldMastery();
		return _masteryUnfolded.ContainsKey(condition);
	}
}
