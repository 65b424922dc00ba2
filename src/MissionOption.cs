/*
 * Exposes mission tuning values as static properties read by name from
 * Singleton.data.missionOptions through BaseOption.Get. List options are stored as human-readable
 * list strings and are parsed again on every access. Float entries use the invariant culture, so
 * "1.5" reads the same on every device locale.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class MissionOption : BaseOption {
	/// <summary>
	/// Hides the inherited Get so that every property below reads from the mission option table.
	/// </summary>
	protected static new T Get<T>(string name) { return BaseOption.Get<T, MissionOption>(name, Singleton.data.missionOptions); }

	public static List<float> powerRatios { get { return Util.HumanListToList(Get<string>("powerRatios")).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList(); } }
	public static List<float> durationPenalties { get { return Util.HumanListToList(Get<string>("durationPenalties")).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList(); } }
	/// <summary>
	/// Unlike the float lists, these entries are parsed with int.Parse under the current culture,
	/// so a decimal value throws FormatException.
	/// </summary>
	public static List<int> intensityMods { get { return Util.HumanListToList(Get<string>("intensityMods")).Select(s => int.Parse(s)).ToList(); } }
	public static List<float> healthMods { get { return Util.HumanListToList(Get<string>("healthMods")).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList(); } }
	public static List<float> tPreShootMod { get { return Util.HumanListToList(Get<string>("tPreShootMod")).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList(); } }
	public static List<float> tSniperPreShootMod { get { return Util.HumanListToList(Get<string>("tSniperPreShootMod")).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList(); } }
	/// <summary>
	/// These three options are read as stored floats and are not parsed from list strings.
	/// </summary>
	public static float modCapFrom { get { return Get<float>("modCapFrom"); } }
	public static float modCapTo { get { return Get<float>("modCapTo"); } }
	public static float modCapLow { get { return Get<float>("modCapLow"); } }
}
