using System;
using System.Collections.Generic;
using System.Linq;

public class EnemyData : BaseData {
	public string name;
	public int tier;
	public string uiName;
	public string models;	// "Characters/Thug, 2 Characters/Thug2": prefabs to spawn, by weight
	public string weapons;	// "smg, 2 pistol": weapon ids or types (the type's tier 0 weapon), by weight
	public string colors;	// ids of ColorData, by weight
	public string mods;		// "grenade(60; 30; 2; 1; 0.5; 1), rage": behaviours and their parameters
	public float health = 100.0f;
	public float speed = 3.0f;
	public float dps = 10.0f;
	public int score = 100;
	public float recoverChance = 50.0f; // % to leave the cover after being hit

	// times of the shooting cycle (sec) and their randomness (0..1)
	public float tBeforeShoot;
	public float tPreShoot;
	public float tShoot;
	public float tPostShoot;
	public float tAfterShoot;
	public float tCovered;
	public float rBeforeShoot;
	public float rPreShoot;
	public float rShoot;
	public float rPostShoot;
	public float rAfterShoot;
	public float rCovered;

	// priorities of the covers to take: range, then posture
	public float close;
	public float medium;
	public float far;
	public float sniper;
	public float boss;
	public float sit;
	public float stand;
	public float sitUnc;
	public float standUnc;

	// turning into the enemy morphTo on the condition morph: "hp(30)" - health below 30%, "time(20)" - after 20 sec
	public string morph;
	public string morphTo;
	public string morphCond;
	public float morphValue;

	private Dictionary<string, List<string>> _mods;

	public EnemyData() : base() {
	}

	override public void Process() {
		_mods = Util.HumanModsToDictionary(mods);

		var cond = Util.HumanModsToDictionary(morph);
		morphCond = cond.Keys.FirstOrDefault() ?? string.Empty;
		morphValue = morphCond != string.Empty && cond[morphCond].Count > 0 ? float.Parse(cond[morphCond][0]) : 0f;
	}

	public bool HasMod(string mod) {
		return _mods.ContainsKey(mod);
	}

	public T GetParam<T>(string mod, int index, T defaultValue) {
		List<string> args;
		if (!_mods.TryGetValue(mod, out args) || index >= args.Count || args[index] == string.Empty)
			return defaultValue;
		return Util.ConvertGeneric<T>(args[index]);
	}

	public void DoWithParam<T>(string mod, int index, Action<T> action) {
		List<string> args;
		if (_mods.TryGetValue(mod, out args) && index < args.Count && args[index] != string.Empty)
			action(Util.ConvertGeneric<T>(args[index]));
	}
}
