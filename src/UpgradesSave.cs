/*
 * Stores timed upgrades for each entity and node and decides when they finish. RunUpgrade records
 * a finish time in ticks and forces Update. Update asks each unfinished Upgrade to run
 * UpdateState, and when one completes it raises onUpgradeCompleted and sets flush. A finished
 * upgrade keeps completePlayed false until something sets that flag, and GetJustCompletedUpgrade
 * returns such upgrades. The summary methods fold the completed nodes of an upgrade tree into one
 * NodeData.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

using Zenmetor.RuntimeDataProtection;
public class UpgradesSave : BaseSave<UpgradesSave, UpgradesSave.Controller>
{
	/// <summary>
	/// The outer key is the entity id and the inner key is the node id. Each node holds at most one
	/// Upgrade, which is replaced when the node is run again.
	/// </summary>
	public XmlDictionary< string, XmlDictionary< string, Upgrade > > upgrades = new XmlDictionary< string, XmlDictionary< string, Upgrade > >();
	
	public class Upgrade
	{
		public string treeId;
		
		public string nodeId;
		
		public bool completed;
		
		/// <summary>
		/// The finish moment as DateTime ticks, compared against Util.UtcNow.
		/// </summary>
		public long finishTime;
		/// <summary>
		/// This field is private, so XmlSerializer does not store it, and a loaded upgrade starts
		/// with no pending deferral.
		/// </summary>
		private DateTime _completedSafeTime = DateTime.MinValue;
		
		[XmlIgnore]
		public bool completePlayed = true;
		
		public Upgrade()
		{
		}
		
		public Upgrade( string treeId_, string nodeId_, long finishTime_ )
		{
			treeId = treeId_;
			nodeId = nodeId_;
			finishTime = finishTime_;
			_completedSafeTime = DateTime.MinValue;
		}
		
		public TimeSpan GetUpgradeTimeLeft()
		{
			// Zero once the upgrade is completed; otherwise the value turns negative after the
			// finish time.
			return completed ? TimeSpan.Zero : new DateTime( finishTime ) - Util.UtcNow;
		}
		
		public bool IsUpgrading()
		{
			return !completed && GetUpgradeTimeLeft().Ticks > 0;
		}
		
		public void Complete()
		{
			// Zeroing the finish time puts it in the past, which lets the next UpdateState
			// complete the upgrade.
			finishTime = 0;
		}
		
		/// <summary>
		/// Returns true only on the call that marks the upgrade completed. If server time reads as
		/// DateTime.MinValue, the first expired check sets a one-second deferral and completion
		/// waits until that passes. Otherwise, an expired upgrade completes at once.
		/// </summary>
		public bool UpdateState()
		{
			// if upgrade is not completed, but time is to, or less, finish
			if( !completed && GetUpgradeTimeLeft().Ticks <= 0 )
			{
				if( ServerTime.GetCurrentUTCTime() == DateTime.MinValue && _completedSafeTime == DateTime.MinValue )
				{
					_completedSafeTime = DateTime.UtcNow + new TimeSpan( 0, 0, 1 );
				}

				if( _completedSafeTime != DateTime.MinValue && DateTime.UtcNow >= _completedSafeTime )
				{
					//second case - if upgradetimeleft <0 complete it other wise just reset
					if( !completed && GetUpgradeTimeLeft().Ticks <= 0 )
					{
						return CompleteEndUpgrade();
					}
					else
					{
						_completedSafeTime = DateTime.MinValue;	//если где-то обманули счётчик, то убираем затычку
					}
				}
				else if( _completedSafeTime == DateTime.MinValue )
					return CompleteEndUpgrade();
			}
			
			return false;
		}


		private bool CompleteEndUpgrade(){
			completed = true;
			// Leaves the completion pending for GetJustCompletedUpgrade to find.
			completePlayed = false;
			return completed;
		}
		
		public UpgradeTreeData.NodeData GetNodeData()
		{
			return Singleton.data.upgradeTrees[treeId].GetNode( nodeId );
		}
	}
	
	public class Controller : BaseController
	{
		public bool IsUpgraded( string entityId, UpgradeTreeData.NodeData node )
		{
			// Checks only the completed flag, not the remaining time.
			var upg = GetUpgrade( entityId, node );
			return upg != null && upg.completed;
		}
		
		public float GetTotalUpgradeTimeLeftInMinutes()
		{
			// Returns the longest remaining time, not the sum. For example, 5 and 12 minutes left
			// gives 12, and the result is 0 when nothing is running.
			float maxTime = 0f;
			foreach( var entity in _save.upgrades.Values )
				foreach( var upgrade in entity.Values )
					if( upgrade.IsUpgrading() )
					{
						TimeSpan timeLeftSpan = upgrade.GetUpgradeTimeLeft();
						float minutesLeftFloat = (float)timeLeftSpan.TotalMinutes;
						maxTime = Mathf.Max( maxTime, minutesLeftFloat );
					}
			
			return maxTime;
		}
		
		/// <summary>
		/// Returns the first completed upgrade not yet shown and writes its entity into entityId.
		/// It leaves completePlayed unchanged, so it keeps returning the same upgrade until that
		/// flag is set. When there is none, entityId is left as it was and null is returned.
		/// </summary>
		public Upgrade GetJustCompletedUpgrade( ref string entityId )
		{
			foreach( var entity in _save.upgrades )
				foreach( var upgrade in entity.Value.Values )
					if( upgrade.completed && !upgrade.completePlayed )
					{
						entityId = entity.Key;
						return upgrade;
					}
			
			return null;
		}
		
		public int GetTotalUpgradesInProcessCount()
		{
			int val = 0;
			
			foreach( var entity in _save.upgrades.Values )
			{
				foreach( var upgrade in entity.Values )
				{
					if( upgrade.IsUpgrading() )
					{
						++val;
					}
				}
			}

			return val;
		}
		
		public int GetUpgradesInProcessCount( string entityId )
		{
			XmlDictionary< string, Upgrade > entityUpgrades;
			_save.upgrades.TryGetValue( entityId, out entityUpgrades );
			
			if( entityUpgrades != null )
			{
				var res = entityUpgrades.Values.Where( u => u.IsUpgrading() );
				return res.Count();
			}
			return 0;
		}
		
		public Upgrade GetUpgrade( string entityId, UpgradeTreeData.NodeData node )
		{
			XmlDictionary< string, Upgrade > entityUpgrades;
			_save.upgrades.TryGetValue( entityId, out entityUpgrades );
			
			if( entityUpgrades != null )
			{
				Upgrade upgrade;
				entityUpgrades.TryGetValue( node.nodeId, out upgrade );
				// The stored upgrade must also match the node's tree, so a node id reused in
				// another tree reads as not started.
				if( upgrade != null && upgrade.nodeId == node.nodeId && upgrade.treeId == node.treeId )
					return upgrade;
			}
			
			return null;
		}
		
		public Upgrade RunUpgrade( string entityId, UpgradeTreeData.NodeData node )
		{
			XmlDictionary< string, Upgrade > entityUpgrades;
			_save.upgrades.TryGetValue( entityId, out entityUpgrades );
			
			if( entityUpgrades == null )
			{
				entityUpgrades = new XmlDictionary<string, Upgrade>();
				_save.upgrades.Add( entityId, entityUpgrades );
			}
			
			// upgradeTime is in seconds; for example, 90 finishes one and a half minutes from now.
			long finishTime = ( Util.UtcNow + new TimeSpan( 0, 0, node.upgradeTime ) ).Ticks;

			Upgrade upgrade = new Upgrade( node.treeId, node.nodeId, finishTime );
			// Overwrites any earlier upgrade of this node.
			entityUpgrades[node.nodeId] = upgrade;
			// The forced update lets an upgrade with no duration complete right away when server
			// time is available.
			Update( true );
			
			flush = true;
			return upgrade;
		}
		
		public void Update( bool force )
		{
			// Unforced calls are throttled through Util.DoRarely.
			if( !force && !Util.DoRarely( this, "updating_upgrades", 1f ) ) return;
			
			foreach( var entity in _save.upgrades )
			{
				foreach( var it in entity.Value )
				{
					var upgrade = it.Value;
					if( !upgrade.completed )
					{
						bool hasChanged = upgrade.UpdateState();
						if( hasChanged ) 
						{
							flush = true;
							Singleton.events.onUpgradeCompleted( entity.Key, upgrade );
						}
					}
				}
			}
		}
		
		public T GetSummaryUpgrade< T >( string treeId, string entityId ) where T : UpgradeTreeData.NodeData, new()
		{
			T summary = new T();
			UpgradeTreeData upgradeTree;
			Singleton.data.upgradeTrees.TryGetValue( treeId, out upgradeTree );
			// A tree id missing from Singleton.data.upgradeTrees yields a fresh T with nothing
			// summed.
			if( upgradeTree != null )
			{
				var allNodes = upgradeTree.GetAllNodes();
				foreach( var node in allNodes )
				{
					// Breakthrough nodes count toward neither the maximum nor the sum.
					if( node.GetUpgradeType() == UpgradeTreeData.UpgradeType.BreakThrough )
						continue;
					
					if( node.ShouldCountThisNode() )
						++summary.summedNodesMax;
					
					if( node.IsCompleted( entityId ) )
						summary.Sum( node );
				}
			}
			
			return summary;
		}
		
		public UpgradeTreeData.WeaponNodeData GetSummaryWeaponUpgrade( string weaponId )
		{
			return GetSummaryUpgrade< UpgradeTreeData.WeaponNodeData >( Singleton.data.weapons[weaponId].upgradeTreeId, weaponId );
		}
		
		public UpgradeTreeData.StatNodeData GetSummaryStatsUpgrade()
		{
			return GetSummaryUpgrade< UpgradeTreeData.StatNodeData >( "stats", "player" );
		}
		
		//вернёт SummaryStatsUpgrade.summedNodes
		public int GetSuitUpgradesLevel()
		{
			return GetSummaryStatsUpgrade().summedNodes;
		}
		
		public bool IsBlackSuitUnlocked()
		{
			return GetSummaryStatsUpgrade().suitUnlock == 2;
		}
		
	}
}
