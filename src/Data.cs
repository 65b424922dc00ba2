using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

// game config tables (Resources/Converted/*.yaml.txt and the xml configs), loaded once at start
public class Data : MonoBehaviour {
	public const string StatsTreeId = "stats";
	public const string StatsTreeEntity = "player";

	public bool reloadRecommended;

	public CommonData common;
	public MGMCodes mgmCodes;

	public Dictionary<string, MissionData> missions;
	public Dictionary<string, WaveData> waves;
	public Dictionary<string, MissionOption> missionOptions;
	public Dictionary<string, WeaponData> weapons;
	public Dictionary<string, UpgradeTreeData> upgradeTrees;
	public Dictionary<string, EnemyData> enemies;
	public Dictionary<string, BossData> bosses;
	public Dictionary<string, BossDialogData> bossDialogs;
	public Dictionary<string, BoxData> boxes;
	public Dictionary<string, ConsumableData> consumables;
	public Dictionary<string, ColorData> colors;
	public Dictionary<string, CoverTierData> covers;
	public Dictionary<string, IntensityData> intensity;
	public Dictionary<string, AchievementData> achievements;
	public Dictionary<string, Dictionary<string, CustomModifierData>> customModifiers; // modifier -> weapon (empty for any weapon) -> data
	public Dictionary<string, ShopPackData> ftbPacks;
	public Dictionary<string, LevelData> levels;
	public Dictionary<string, LoadingTipData> loadingTips;

	// break through nodes of all the weapon trees in the shop (counted by ShopData)
	public int weaponsBTNodesCount;

	public int tierMin { get; private set; }
	public int tierMax { get; private set; }
	public int storyMissionsCount { get; private set; }
	public int maxLevel { get; private set; }
	public int maxXP { get; private set; }

	private Dictionary<int, LevelData> _levelsByNumber;

	public void Init() {
		Load();
	}

	// the player's progress is loaded by now; a completed upgrade changes the weapons' values again
	public void PostInit() {
		RefreshWeapons();
		Singleton.events.onUpgradeCompleted += (entityId, upgrade) => RefreshWeapons();
	}

	public void TryReload() {
		if (reloadRecommended) {
			Load();
			RefreshWeapons();
			reloadRecommended = false;
		}
	}

	// the weapons' values with the player's upgrades
	private void RefreshWeapons() {
		foreach (var weapon in weapons.Values)
			weapon.RefreshUpgrades();
	}

	private void Load() {
		ConfigsToData.LoadFromXml(ref common, "Common.xml");
		ConfigsToData.LoadFromXml(ref mgmCodes, "MGMCodes.xml");
		LoadConsumables();

		ConfigsToData.Load(ref missions, "missions");
		ConfigsToData.Load(ref waves, "waves");
		ConfigsToData.Load(ref missionOptions, "missionOptions");

		ConfigsToData.Load(ref weapons, "firearms", typeof(FirearmData));
		ConfigsToData.Load(ref weapons, "launchers", true, typeof(LauncherData));
		LoadUpgradeTrees();

		ConfigsToData.Load(ref enemies, "enemies");
		ConfigsToData.Load(ref bosses, "bosses");
		ConfigsToData.Load(ref bossDialogs, "bossDialogs");
		ConfigsToData.Load(ref boxes, "boxes");
		ConfigsToData.Load(ref colors, "colors");
		ConfigsToData.Load(ref covers, "covers");
		ConfigsToData.Load(ref intensity, "intensity");
		ConfigsToData.Load(ref achievements, "achievements");
		ConfigsToData.Load(ref ftbPacks, "ftbPacks");
		ConfigsToData.Load(ref levels, "levels");
		ConfigsToData.Load(ref loadingTips, "loadingTips");

		Dictionary<string, CustomModifierData> modifiers = null;
		ConfigsToData.Load(ref modifiers, "customModifiers");
		customModifiers = modifiers.Values
			.GroupBy(m => m.modifier)
			.ToDictionary(g => g.Key, g => g.ToDictionary(m => m.weapon));

		var tiered = missions.Values.Where(m => !m.IsSpecial()).Select(m => m.tier).ToList();
		tierMin = tiered.Min();
		tierMax = tiered.Max();
		storyMissionsCount = missions.Values.Count(m => m.IsStory());

		_levelsByNumber = levels.Values.ToDictionary(l => l.level);
		maxLevel = _levelsByNumber.Keys.Max();
		maxXP = _levelsByNumber.Values.Where(l => l.level < maxLevel).Sum(l => l.nextLevelXP);
	}

	private void LoadConsumables() {
		var overrides = new XmlAttributeOverrides();

		var idAttribute = new XmlAttributes();
		idAttribute.XmlAttribute = new XmlAttributeAttribute("id");
		overrides.Add(typeof(BaseData), "id", idAttribute);

		var kinds = new XmlAttributes();
		kinds.XmlArrayItems.Add(new XmlArrayItemAttribute("consumable", typeof(ConsumableData)));
		kinds.XmlArrayItems.Add(new XmlArrayItemAttribute("ability", typeof(ActiveAbilityData)));
		kinds.XmlArrayItems.Add(new XmlArrayItemAttribute("scanAbility", typeof(ScanAbilityData)));
		overrides.Add(typeof(ConsumablesData), "consumables", kinds);

		ConsumablesData list = null;
		ConfigsToData.LoadFromXml(ref list, "Consumables.xml", overrides);
		consumables = list.consumables.ToDictionary(c => c.id);
		foreach (var c in consumables.Values)
			c.Process();
	}

	private void LoadUpgradeTrees() {
		Dictionary<string, UpgradeTreeData.NodeData> nodes = null;
		ConfigsToData.Load(ref nodes, "upgradesWeapons", typeof(UpgradeTreeData.WeaponNodeData));
		ConfigsToData.Load(ref nodes, "upgradesStats", true, typeof(UpgradeTreeData.StatNodeData));

		upgradeTrees = new Dictionary<string, UpgradeTreeData>();
		foreach (var node in nodes.Values) {
			UpgradeTreeData tree;
			if (!upgradeTrees.TryGetValue(node.treeId, out tree))
				upgradeTrees[node.treeId] = tree = new UpgradeTreeData(node.treeId);
			tree.AddNode(node);
		}

		foreach (var tree in upgradeTrees.Values)
			tree.Build();
	}

	public static MissionData Mission(string id) {
		MissionData mission;
		Singleton.data.missions.TryGetValue(id, out mission);
		return mission;
	}

	// missions of the class in the order they are played: by tier, then by number
	public IEnumerable<MissionData> MissionsOfClass(string @class) {
		return missions.Values.Where(m => m.@class == @class).OrderBy(m => m.tier).ThenBy(m => m.n);
	}

	// tier < 0 means all tiers
	public IEnumerable<MissionData> MissionsOfClassTier(string @class, int tier) {
		return MissionsOfClass(@class).Where(m => tier < 0 || m.tier == tier);
	}

	public LevelData GetLevelData(int level) {
		return _levelsByNumber[level];
	}

	public LevelData GetCurrentLevelData() {
		return GetLevelData(Singleton.playerInfo.stats.level);
	}

	// upgrades of the player's stats tree

	private UpgradeTreeData statsTree {
		get { return upgradeTrees[StatsTreeId]; }
	}

	public int healthUpgradesTotal {
		get { return statsTree.GetNodesCountOfType(UpgradeTreeData.UpgradeType.StatsHealth); }
	}

	public int healthUpgradesCompleted {
		get { return statsTree.GetCompletedNodesCountOfType(UpgradeTreeData.UpgradeType.StatsHealth, StatsTreeEntity); }
	}

	public int scanUpgradesTotal {
		get { return statsTree.GetNodesCountOfType(UpgradeTreeData.UpgradeType.StatsScan); }
	}

	public int scanUpgradesCompleted {
		get { return statsTree.GetCompletedNodesCountOfType(UpgradeTreeData.UpgradeType.StatsScan, StatsTreeEntity); }
	}

	public int pointShootingUpgradesTotal {
		get { return statsTree.GetNodesCountOfType(UpgradeTreeData.UpgradeType.StatsTapToFire); }
	}

	public int pointShootingUpgradesCompleted {
		get { return statsTree.GetCompletedNodesCountOfType(UpgradeTreeData.UpgradeType.StatsTapToFire, StatsTreeEntity); }
	}

	// all the health the upgrades can give: the stats tree and the break through nodes of the weapons
	public float healthTotalBonus {
		get {
			float health = 0f;
			foreach (var node in statsTree.GetAllNodes())
				health += ((UpgradeTreeData.StatNodeData)node).playerHealth;
			return health + weaponsBTNodesCount * UpgradeTreeData.BreakThroughHPBonus;
		}
	}
}
