/*
 * Base behaviour for damageable scene objects. Awake loads per-tier cover data, which may override
 * maxHitPoints, registers the object with Scene and records nearby Destructibles found by an
 * overlap sphere. The first damage schedules a delayed wake-up that spreads hop by hop to those
 * neighbours through one shared HashSet. OnDamage also raises the destroy event once and adds the
 * damage to cover statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Destructible : MonoBehaviourExt
{
	public enum Priority
	{
		AfterEffects,
		BeforeEffects
	}

	/// <summary>
	/// Delay of one third of a second, used both after a hit and for each hop of the wake-up chain.
	/// </summary>
	private const float WakeUpTimeout = 0.33333334f;

	public int maxHitPoints = 1000;
	[NonSerialized]
	public Vector3 center;
	protected CoverTierData _coverData;
	/// <summary>
	/// Shared by every object in one wake-up chain; non-null means a wake-up is pending, null means
	/// idle.
	/// </summary>
	private HashSet<Destructible> _wakeupSources;
	private List<Destructible> _wakeupList = new List<Destructible>();
	private bool _onDestroyWasSent;
	private bool _isInitialized;
	
	public bool isInitialized
	{
		get
		{
			return this._isInitialized;
		}
	}
	
	protected void WakeUp()
	{
		// Adding itself before spreading stops cycles between neighbours, and neighbours that
		// already hold a set are skipped; clearing the reference afterwards lets a later hit start
		// a new chain.
		if (this._wakeupSources != null && !this._wakeupSources.Contains(this))
		{
			this.OnWakeUp();
			this._wakeupSources.Add(this);

			foreach (Destructible d in this._wakeupList)
			{
				if (d && !this._wakeupSources.Contains(d) && d._wakeupSources == null)
				{
					d._wakeupSources = this._wakeupSources;
					d.Invoke("WakeUp", WakeUpTimeout);
				}
			}

			this._wakeupSources = null;
		}
	}
	
	private System.Collections.IEnumerator DeferredDamage(KeyValuePair<float, DamageInfo> timeoutAndDamage)
	{
		// A zero or negative timeout still defers the damage, until the end of the current frame.
		if (timeoutAndDamage.Key > 0.0f)
		{
			yield return new WaitForSeconds(timeoutAndDamage.Key);
		}
		else
		{
			yield return new WaitForEndOfFrame();
		}

		this.OnDamage(timeoutAndDamage.Value);
	}
	
	protected virtual void SetCover()
	{
		// Дополнительные настройки кавера
		if (Singleton.game.lastMission != null && this._coverData == null)
		{
			int currentTier = Singleton.game.lastMission.tier;
			
			if (Singleton.data.covers != null && Singleton.data.covers.Values.Count > 0)
			{
				// Коллекция данных покрытия, которые подходят для этой миссии
				List<CoverTierData> coverDataGroup = Singleton.data.covers.Values.Where(w => w.coverName == this.name && w.tier == currentTier).ToList();
				
				if (coverDataGroup != null && coverDataGroup.Count > 0)
				{
					this._coverData = coverDataGroup[0];
				
					// A negative value in the data keeps the serialized default.
					if (this._coverData.maxHitPoints >= 0)
					{
						this.maxHitPoints = (int)this._coverData.maxHitPoints;
					}
				}
			}
		}
	}
	
	public void SetCoverData(CoverTierData data)
	{
		this._coverData = data;
		this.SetCover();
	}

	protected virtual void Awake()
	{
		this._coverData = null;
		this.LogTo("Destructible");
		this.SetCover();
		
		Scene.AddDestructible(this);
		
		Bounds bounds = this.GetBounds();
		// The radius is twice the bounds half-diagonal plus 10%, so an extents magnitude of 1
		// gives 2.2.
		foreach (Collider c in Physics.OverlapSphere(bounds.center, bounds.extents.magnitude * 2.0f * 1.1f))
		{
			Destructible d = Util.FindComponentUpwards<Destructible>(c.gameObject);
			if (d && (d != this))
				this._wakeupList.Add(d);
		}

		this.center = bounds.center;
	}
	
	protected virtual void Start()
	{
		this._isInitialized = true;
	}

	protected virtual void Update()
	{
	}

	protected virtual void OnDestroy()
	{
		Scene.RemoveDestructible(this);
	}
	
	public virtual bool IsExplosive()
	{
		return false;
	}
	
	public virtual bool IsDestroyed()
	{
		return false;
	}

	public virtual Destructible.Priority GetDestructiblePriority()
	{
		return Destructible.Priority.BeforeEffects;
	}

	public virtual bool CanBeDamaged(DamageInfo info)
	{
		// Damage from a player is refused while this object belongs to any player-side cover.
		if (info.source != null && info.source is Player)
		{
			if (Scene.Mission.GetCovers(Mission.CoverFilter.Player).Any<Cover>(c => c.GetDestructibles().Contains(this)))
			{
				return false;
			}
		}
		return true; 
	}
	
	public virtual void OnDamage(DamageInfo damageInfo)
	{
		// Only a hit taken while idle schedules a wake-up; further hits during the delay join the
		// pending one.
		if (this._wakeupSources == null)
		{
			this._wakeupSources = new HashSet<Destructible>();
			this.Invoke("WakeUp", WakeUpTimeout);
		}

		// The flag keeps the destroy event from firing again on later hits.
		if (!_onDestroyWasSent && IsDestroyed())
		{
			Singleton.events.onDestroy.Invoke(damageInfo.source, this, damageInfo);
			_onDestroyWasSent = true;
		}
		
		if (damageInfo.source)
		{
			if (damageInfo.source.IsEnemy())
			{
				Scene.Hive.realDamageCover += damageInfo.actualDamage;
			}
			else
			{
				Scene.Hive.dealtDamageCover += damageInfo.actualDamage;
			}
			
			if (damageInfo.source.IsEnemy())
			{
				damageInfo.source.dealtDamageCover += damageInfo.actualDamage;
			}
		}
	}

	public virtual void OnWakeUp()
	{
	}
	
	public virtual void InstantDestroy()
	{
		Scene.Mission.GetComponentsInChildren<Cover>(true).Where (c => c.GetDestructibles().Contains (this)).ToList ().ForEach (c => c.OnInstantlyDestroyed (this));
	}

	public virtual void RestructureHitPoints(float ratio)
	{
	}

	public Bounds GetBounds()
	{
		Collider[] colliders = GetComponentsInChildren<Collider>();
		// Needs at least one collider among the children, since the first one seeds the bounds.
		Bounds bounds = colliders[0].bounds;
		for (int i = 1; i < colliders.Length; i++) {
			bounds.Encapsulate(colliders[i].bounds);
		}
		
		return bounds;
	}
	
	public void OnDeferredDamage(DamageInfo damageInfo, float timeout)
	{
		this.StartCoroutine(this.DeferredDamage(new KeyValuePair<float, DamageInfo>(timeout, damageInfo)));
	}
	
	public virtual void OnDrawGizmosSelected()
	{
	}
}
