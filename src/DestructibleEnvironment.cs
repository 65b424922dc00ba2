/*
 * A destructible prop whose element renderers stay hidden until its hit points, reduced only by
 * direct hits, reach zero. At that point it hides the cap's decals, swaps the cap's physic
 * material, spawns the destruction effect and reveals the elements.
 */
using UnityEngine;

public class DestructibleEnvironment : Destructible
{
	public GameObject[] elements;
	public Collider capCollider;
	public PhysicMaterial destructedMaterial;
	public GameObject destructionEffect;

	private float _hitPoints;

	protected override void Start()
	{
		_hitPoints = maxHitPoints;
		foreach (GameObject element in elements) {
			element.renderer.enabled = false;
		}
		base.Start();
	}

	public override Destructible.Priority GetDestructiblePriority()
	{
		return Destructible.Priority.AfterEffects;
	}

	/// <summary>
	/// Destroy(this) removes only this component, so the object and its revealed elements remain;
	/// the effect lives for its particle system's start lifetime.
	/// </summary>
	private void Damage(HitInfo hitInfo)
	{
		hitInfo.actualDamage = Mathf.Min(_hitPoints, hitInfo.damage);
		_hitPoints -= hitInfo.actualDamage;
		if (_hitPoints <= 0) {
			if (capCollider) {
				Scene.EffectsManager.HideDecals(capCollider.gameObject);
			}
			if (capCollider && destructedMaterial) {
				capCollider.material = destructedMaterial;
			}
			if (destructionEffect) {
				GameObject fxDestruction = Instantiate(destructionEffect, transform.position, transform.rotation) as GameObject;
				Destroy(fxDestruction, destructionEffect.particleSystem.startLifetime);
			}

			foreach (GameObject element in elements) {
				element.renderer.enabled = true;
			}

			Destroy(this);
		}
	}

	/// <summary>
	/// Explosions and other damage types go straight to the base without touching hit points.
	/// </summary>
	public override void OnDamage(DamageInfo damageInfo)
	{
		if (damageInfo is HitInfo) {
			Damage(damageInfo as HitInfo);
		}

		base.OnDamage(damageInfo);
	}
}
