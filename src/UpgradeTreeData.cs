/*
 * Models an upgrade tree as nodes keyed by nodeId, whose subclasses carry either player stat
 * bonuses or weapon bonuses. Every node must be registered with AddNode before Build runs, because
 * Build resolves each node's parent ids against the dictionary, links parents and children both
 * ways, picks the root and then assigns layout columns starting from it. Each node classifies
 * itself by which bonus fields are set, and that classification drives counting, automatic
 * completion and the break-through HP bonus. Completion and lock state are read from
 * Singleton.playerInfo.upgrades, and upgrades are started and finished through it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UpgradeTreeData {
	/// <summary>
	/// The categories that GetUpgradeType returns, used to count nodes per kind and to pick special
	/// completion rules.
	/// </summary>
	public enum UpgradeType {
		WeaponDamage,
		WeaponAccuracy,
		WeaponRateOfFire,
		WeaponOverheatCooldown,
		WeaponDamageVsCovers,

		StatsScan,
		StatsTapToFire,
		StatsHealth,
		BreakThrough,
		StatsSuit,
		WeaponIcon,
		WeaponAmmoAP,
		WeaponAmmoCryo,
		WeaponAmmoElectro,
		WeaponAmmoExplosive,
		WeaponAmmoIncendiary,
		WeaponOverheatReduce,
	}

	/// <summary>
	/// Base row for one tree node. Up to three parent ids name other nodes in the same tree, and
	/// the price, currency, time and success-chance fields describe the cost of upgrading.
	/// </summary>
	public abstract class NodeData : BaseData {
		public string      nodeId;
		public string      treeId;
		public string      name;
		public string      label;
		public string      parentNode1;
		public string      parentNode2;
		public string      parentNode3;
		public int         posRow;
		/// <summary>
		/// -1 marks a column not set by the data; CalcPos fills it from the parent.
		/// </summary>
		public int         posCol = -1;
		public int         price1;
		public string      currency1;
		public int         instantHC = 1;
		public int         price2 = 0;
		public string      currency2;
		public int         upgradeTime;
		/// <summary>
		/// A weapon node whose successChanceMin is below 100, with no other classified bonus, is
		/// classified as BreakThrough.
		/// </summary>
		public int         successChanceMin = 100;
		public int         successChanceMax = 100;
		public int         optionalPrice = 50;
		public bool        visited = false;
		public int         summedNodesMax { get; set; }

		/// <summary>
		/// Counts how many nodes passed to Sum reported ShouldCountThisNode as true.
		/// </summary>
		public int         summedNodes { get; private set; }

		/// <summary>
		/// Filled only through AddChild, which keeps both directions in step and ignores repeats,
		/// so linking the same pair twice adds nothing.
		/// </summary>
		private List<NodeData> _parents = new List<NodeData>(4);
		private List<NodeData> _childs = new List<NodeData>(4);

		public NodeData() {
			this.summedNodes    = 0;
			this.summedNodesMax = 0;
		}

		public List<NodeData> parents {
			get { return this._parents; }
		}

		public List<NodeData> childs {
			get { return this._childs; }
		}

		/// <summary>
		/// Every node reports itself as a root until Build has linked it to the parents named in
		/// its data.
		/// </summary>
		public bool IsRoot() {
			return this._parents.Count == 0;
		}

		public virtual UpgradeType GetUpgradeType() {
			return UpgradeType.BreakThrough;
		}

		/// <summary>
		/// Subclasses add the argument's bonus fields into this node and then call this method, so
		/// summedNodes tracks the nodes folded in, not this node itself.
		/// </summary>
		public virtual void Sum(NodeData node) {
			if(node.ShouldCountThisNode())
				this.summedNodes++;
		}

		public virtual bool ShouldCountThisNode() {
			return true;
		}

		/// <summary>
		/// Registers this node as the child's parent as well, so the parent list on each node
		/// mirrors the child lists of others.
		/// </summary>
		public void AddChild(NodeData node) {
			if(!this._childs.Contains(node)) {
				this._childs.Add(node);
			}
			node.AddParent(this);
		}

		private void AddParent(NodeData node) {
			if(!this._parents.Contains(node)) {
				this._parents.Add(node);
			}
		}

		public void CalcPos() {
			this.CalcPos(0);
		}

		/// <summary>
		/// Walks the subtree depth first. A child without a column gets the parent's column plus 2
		/// on the same row, or plus 1 on another row: with the parent at column 0, row 0, a child
		/// on row 0 lands at 2 and one on row 1 at 1. A node reached through several parents keeps
		/// the first column it was given, but its subtree is walked again. The links must not form
		/// a cycle, or the recursion never ends.
		/// </summary>
		private bool CalcPos(int d) {
			foreach(NodeData node in this._childs) {
				if(node.posCol < 0)
					node.posCol = this.posCol + (node.posRow == this.posRow ? 2 : 1);

				bool _ = node.CalcPos(d + 1);
			}

			return true;
		}

		/// <summary>
		/// Defaults to the player's saved upgrade state for this entity. Subclasses return true
		/// without looking at it for nodes that count as always done.
		/// </summary>
		public virtual bool IsCompleted(string entityId) {
			return Singleton.playerInfo.upgrades.IsUpgraded(entityId, this);
		}

		/// <summary>
		/// A node becomes available as soon as any neighbour, parent or child, is completed. With
		/// no completed neighbour it is locked only if it has parents, so the root is never locked.
		/// </summary>
		public bool IsLocked(string weapon) {
			foreach(var node in this.parents) {
				if(node.IsCompleted(weapon)) {
					return false;
				}
			}

			foreach(var node in this.childs) {
				if(node.IsCompleted(weapon)) {
					return false;
				}
			}

			return this.parents.Count > 0;
		}

		public UpgradesSave.Upgrade RunUpgrade(string weapon) {
			return Singleton.playerInfo.upgrades.RunUpgrade(weapon, this);
		}

		/// <summary>
		/// Reuses an upgrade that is already running, or starts one. A break-through node then adds
		/// BreakThroughHPBonus to the player's stats before the upgrade is marked complete and the
		/// upgrade save is refreshed with Update(true).
		/// </summary>
		public void CompleteUpgrade(string weapon) {
			var upgrade = Singleton.playerInfo.upgrades.GetUpgrade(weapon, this);
			if(upgrade == null) {
				upgrade = this.RunUpgrade(weapon);
			}

			if(this.GetUpgradeType() == UpgradeType.BreakThrough) {
				Singleton.playerInfo.stats.hpFromBTNodes += BreakThroughHPBonus;
			}

			upgrade.Complete();
			Singleton.playerInfo.upgrades.Update(true);
		}

		public override string ToString() {
			return "NodeData: " + this.nodeId + " tree: " + this.treeId;
		}
	}

	public class StatNodeData : NodeData {
		public float pointShootingCooldown;
		public float pointShootingDamageModifier;
		public int   pointShootingTaps;
		public float pointShootingDuration;

		public float scanAccuracyModifier;
		public float scanTimeSpeed;
		public float scanCooldown;
		public float scanDamageModifier;
		public float scanWeakSpotDamageModifier;
		public float scanDuration;
		public float scanModifierDuration;

		public float playerHealth;
		public int   suitUnlock;

		public StatNodeData() : base() {
		}

		/// <summary>
		/// The argument must be a StatNodeData; the as-cast gives null otherwise, and the first
		/// addition throws. All bonuses add up, but suitUnlock takes the larger value, so folding
		/// in 3 over 1 gives 3.
		/// </summary>
		public override void Sum(NodeData node_) {
			var node = node_ as StatNodeData;

			this.pointShootingCooldown         += node.pointShootingCooldown;
			this.pointShootingDamageModifier   += node.pointShootingDamageModifier;
			this.pointShootingTaps             += node.pointShootingTaps;
			this.pointShootingDuration         += node.pointShootingDuration;

			this.scanAccuracyModifier          += node.scanAccuracyModifier;
			this.scanTimeSpeed                 += node.scanTimeSpeed;
			this.scanCooldown                  += node.scanCooldown;
			this.scanDamageModifier            += node.scanDamageModifier;
			this.scanWeakSpotDamageModifier    += node.scanWeakSpotDamageModifier;
			this.scanDuration                  += node.scanDuration;
			this.scanModifierDuration          += node.scanModifierDuration;

			this.playerHealth                  += node.playerHealth;
			this.suitUnlock                     = Mathf.Max(node.suitUnlock, this.suitUnlock);

			base.Sum(node_);
		}

		/// <summary>
		/// Suit nodes above the first unlock level are left out of summedNodes. The check goes
		/// through GetUpgradeType, so a node that also grants health is classified as StatsHealth
		/// and is still counted.
		/// </summary>
		public override bool ShouldCountThisNode() {
			if(this.GetUpgradeType() == UpgradeType.StatsSuit && this.suitUnlock > 1)
				return false;

			return base.ShouldCountThisNode();
		}

		/// <summary>
		/// The first match wins: health, then tap-to-fire, then scan, then suit. Health counts only
		/// when positive, while the other groups count any nonzero value, so a node whose only
		/// bonus is scanCooldown -0.5 is StatsScan.
		/// </summary>
		public override UpgradeType GetUpgradeType() {
			if(this.playerHealth > 0)
				return UpgradeType.StatsHealth;

			if(
				Mathf.Abs(this.pointShootingCooldown)       > 0 ||
				Mathf.Abs(this.pointShootingDamageModifier) > 0 ||
				Mathf.Abs(this.pointShootingTaps)           > 0 ||
				Mathf.Abs(this.pointShootingDuration)       > 0
			)
				return UpgradeType.StatsTapToFire;

			if(
				Mathf.Abs(this.scanAccuracyModifier)       > 0 ||
				Mathf.Abs(this.scanTimeSpeed)              > 0 ||
				Mathf.Abs(this.scanCooldown)               > 0 ||
				Mathf.Abs(this.scanDamageModifier)         > 0 ||
				Mathf.Abs(this.scanWeakSpotDamageModifier) > 0 ||
				Mathf.Abs(this.scanDuration)               > 0 ||
				Mathf.Abs(this.scanModifierDuration)       > 0
			)
				return UpgradeType.StatsScan;


			if(this.suitUnlock > 0)
				return UpgradeType.StatsSuit;

			return base.GetUpgradeType();
		}

		public override bool IsCompleted(string entityId) {
			if(this.GetUpgradeType() == UpgradeType.StatsSuit && this.suitUnlock == 1) {
				// first unlock suite always completed
				return true;
			}
			// Suit levels above the first and every other stat kind rely on the player's saved
			// upgrades.
			return base.IsCompleted(entityId);
		}
	}

	public class WeaponNodeData : NodeData {
		public string ammunitionModifier;
		public float  reloadingTimeAdd;
		public float  criticalMultiplierAdd;
		public float  accuracyAdd;
		public int    numPelletsAdd;
		public float  muzzleVelocityAdd;
		public float  damageToHumansAdd;
		public float  damageToCoversAdd;
		public float  damageToRobotsAdd;
		public float  shockChanceAdd;
		public float  shockDPSAdd;
		public float  shockDurationAdd;
		public float  rateOfFireAdd;
		public int    burstNumShotsAdd;
		public float  burstRateOfFireAdd;
		public int    maxAmmoAdd;
		public int    ammoClipAdd;
		public float  heatReduceSpeedAdd;
		public float  heatPerShotAdd;
		public int    powerAdd;

		public float  stunChance;
		public float  stunTime;

		public float  painChance;

		public WeaponNodeData() : base() {
		}

		/// <summary>
		/// The argument must be a WeaponNodeData, for the same cast reason as the stat version. A
		/// non-empty ammunition modifier replaces the current one, so the last node folded in
		/// decides the ammo, while the numeric bonuses add up.
		/// </summary>
		public override void Sum(NodeData node_) {
			var node = node_ as WeaponNodeData;

			if(!string.IsNullOrEmpty(node.ammunitionModifier))
				this.ammunitionModifier = node.ammunitionModifier;
			this.reloadingTimeAdd += node.reloadingTimeAdd;
			this.criticalMultiplierAdd += node.criticalMultiplierAdd;
			this.accuracyAdd += node.accuracyAdd;
			this.numPelletsAdd += node.numPelletsAdd;
			this.muzzleVelocityAdd += node.muzzleVelocityAdd;
			this.damageToHumansAdd += node.damageToHumansAdd;
			this.damageToCoversAdd += node.damageToCoversAdd;
			this.damageToRobotsAdd += node.damageToRobotsAdd;
			this.shockChanceAdd += node.shockChanceAdd;
			this.shockDPSAdd += node.shockDPSAdd;
			this.shockDurationAdd += node.shockDurationAdd;
			this.rateOfFireAdd += node.rateOfFireAdd;
			this.burstNumShotsAdd += node.burstNumShotsAdd;
			this.burstRateOfFireAdd += node.burstRateOfFireAdd;
			this.maxAmmoAdd += node.maxAmmoAdd;
			this.ammoClipAdd += node.ammoClipAdd;
			this.heatReduceSpeedAdd += node.heatReduceSpeedAdd;
			this.heatPerShotAdd += node.heatPerShotAdd;
			this.powerAdd += node.powerAdd;

			this.stunChance += node.stunChance;
			this.stunTime += node.stunTime;

			this.painChance += node.painChance;

			base.Sum(node_);
		}

		/// <summary>
		/// Cache of the last parsed ammo type and the text it was parsed from, so that repeated
		/// classification does not call Enum.Parse each time.
		/// </summary>
		private string _cachedAmmutinionModifier;
		private WeaponData.AmmoType? _cachedAmmo;

		/// <summary>
		/// Parses the ammunition name case-insensitively, so "cryo" gives Cryo; a name that matches
		/// no AmmoType makes Enum.Parse throw ArgumentException. The cached value is reused unless
		/// the stored text differs from the current one in length or first character, so changing
		/// "Cryo" to "Explosive" causes a parse.
		/// </summary>
		public WeaponData.AmmoType? GetAmmoType() {
			if(string.IsNullOrEmpty(this.ammunitionModifier))
				return null;
			if(_cachedAmmo != null && !string.IsNullOrEmpty(_cachedAmmutinionModifier)) {
				if(_cachedAmmutinionModifier.Length != ammunitionModifier.Length ||
					 _cachedAmmutinionModifier[0] != ammunitionModifier[0]) {
					_cachedAmmo = (WeaponData.AmmoType)Enum.Parse(typeof(WeaponData.AmmoType), this.ammunitionModifier, true);
					_cachedAmmutinionModifier = ammunitionModifier;
				}
			} else {
				_cachedAmmo = (WeaponData.AmmoType)Enum.Parse(typeof(WeaponData.AmmoType), this.ammunitionModifier, true);
				_cachedAmmutinionModifier = ammunitionModifier;
			}
			return _cachedAmmo;
		}

		/// <summary>
		/// Checks run in a fixed order: accuracy, rate of fire, heat cooldown, heat per shot, ammo,
		/// damage, cover damage, reduced success chance, and finally WeaponIcon. A node with both
		/// accuracyAdd and an ammo modifier is therefore classified as WeaponAccuracy. The damage
		/// checks accept only positive values, unlike the earlier ones, which accept any nonzero
		/// value.
		/// </summary>
		override public UpgradeType GetUpgradeType() {
			if(Mathf.Abs(accuracyAdd) > 0)
				return UpgradeType.WeaponAccuracy;
			if(Mathf.Abs(rateOfFireAdd) > 0)
				return UpgradeType.WeaponRateOfFire;

			if(Mathf.Abs(heatReduceSpeedAdd) > 0)
				return UpgradeType.WeaponOverheatCooldown;
			if(Mathf.Abs(heatPerShotAdd) > 0)
				return UpgradeType.WeaponOverheatReduce;
			if(!string.IsNullOrEmpty(ammunitionModifier)) {
				var ammoType = this.GetAmmoType();
				if(ammoType != null) {
					switch(ammoType.Value) {
						case WeaponData.AmmoType.ArmorPiercing:
							return UpgradeType.WeaponAmmoAP;
						case WeaponData.AmmoType.Cryo:
							return UpgradeType.WeaponAmmoCryo;
						case WeaponData.AmmoType.Electric:
							return UpgradeType.WeaponAmmoElectro;
						case WeaponData.AmmoType.Explosive:
							return UpgradeType.WeaponAmmoExplosive;
						default:
						// Ammo types without their own case, and Incendiary itself, map to
						// WeaponAmmoIncendiary.
						case WeaponData.AmmoType.Incendiary:
							return UpgradeType.WeaponAmmoIncendiary;
					}
				}
				return UpgradeType.WeaponAmmoIncendiary;
			}

			if(damageToHumansAdd > 0 || damageToRobotsAdd > 0)
				return UpgradeType.WeaponDamage;
			if(damageToCoversAdd > 0)
				return UpgradeType.WeaponDamageVsCovers;
			if(this.successChanceMin < 100) {
				return UpgradeType.BreakThrough;
			}

			return UpgradeType.WeaponIcon;
		}

		/// <summary>
		/// Nodes with no classified bonus are treated as always completed, whatever the saved
		/// progress says.
		/// </summary>
		public override bool IsCompleted(string entityId) {
			if(this.GetUpgradeType() == UpgradeType.WeaponIcon) {
				return true;
			}
			return base.IsCompleted(entityId);
		}
	}

	/// <summary>
	/// Extra player HP granted each time CompleteUpgrade runs on a break-through node.
	/// </summary>
	public const float BreakThroughHPBonus = 2.0f;

	public UpgradeTreeData(string id_) {
		this.id = id_;
	}

	public string id                        { get; private set; }
	public NodeData rootNode                { get; private set; }

	/// <summary>
	/// Holds every node of this tree by nodeId. AddNode uses Dictionary.Add, so a repeated id
	/// throws ArgumentException.
	/// </summary>
	private Dictionary<string, NodeData> _nodes = new Dictionary<string, NodeData>(32);

	public IEnumerable<NodeData> GetAllNodes() { return this._nodes.Values; }

	public bool HasNode(string nodeId) {
		return this._nodes.ContainsKey(nodeId);
	}

	/// <summary>
	/// Throws KeyNotFoundException for an unknown id; HasNode can be checked first.
	/// </summary>
	public NodeData GetNode(string nodeId) {
		return this._nodes[nodeId];
	}

	/// <summary>
	/// Classifies every node again on each call, since the type is computed rather than stored.
	/// </summary>
	public int GetNodesCountOfType(UpgradeType type) {
		int count = 0;
		foreach(var kv in this._nodes) {
			if(kv.Value.GetUpgradeType() == type) {
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// Counts nodes that are of the given kind and also report completion for the entity.
	/// WeaponIcon nodes and first-level suit nodes always count as completed.
	/// </summary>
	public int GetCompletedNodesCountOfType(UpgradeType type, string entityId) {
		int count = 0;
		foreach(var kv in this._nodes) {
			if(kv.Value.GetUpgradeType() == type && kv.Value.IsCompleted(entityId)) {
				++count;
			}
		}
		return count;
	}

	public void AddNode(NodeData node) {
		this._nodes.Add(node.nodeId, node);
	}

	/// <summary>
	/// Each node's parent list is filled only from its own three parent ids, so IsRoot is final
	/// right after those calls, whatever the enumeration order. If several nodes lack parents,
	/// rootNode is the last one met during enumeration; if none do, rootNode stays null and CalcPos
	/// throws NullReferenceException.
	/// </summary>
	public void Build() {
		this.rootNode = null;

		foreach(KeyValuePair<string, NodeData> kv in this._nodes) {
			var node = kv.Value;
			this.ConnectNode(node.parentNode1, node);
			this.ConnectNode(node.parentNode2, node);
			this.ConnectNode(node.parentNode3, node);
			if(node.IsRoot()) {
				this.rootNode = node;
			}
		}

		this.rootNode.CalcPos();
	}

	/// <summary>
	/// Null or empty parent ids are skipped. An id that is not in this tree throws
	/// KeyNotFoundException, which is why every node must be added before Build.
	/// </summary>
	private void ConnectNode(string parentId, NodeData node) {
		if(!string.IsNullOrEmpty(parentId)) {
			NodeData parent = this._nodes[parentId];
			parent.AddChild(node);
		}
	}
}
