/*
 * Runs an explosive barrel that loses hit points only from direct hits and explodes once when they
 * run out. Cover data from SetCover can override the explosion settings. Explode damages nearby
 * targets other than the player and the barrel itself, spawns the effect, shakes the camera and
 * may schedule a bullet-time follow-up through OnAfterExplosion. The barrel is then deactivated,
 * and gizmos preview the blast falloff.
 */
using System.Linq;
using LitJson;
using UnityEngine;

public class DestructibleBarrel : Destructible {
	public float explosionDamageCenter = 1000.0f;
	public float explosionDamageBorders = 0.0f;
	public float explosionRadius = 10.0f;
	public float explosionImpulse = 1000.0f;

	public GameObject fxExplosionPrefab;
	public ParticleEmitter fxFireEmitter;

	private float _hitPoints = 0.0f;
	private bool _isExploded = false;
	private bool _willSlowmo = false;
	
	protected override void SetCover () {
		base.SetCover ();
		// A negative value in the cover data keeps the inspector value, so only non-negative
		// overrides apply.
		if (_coverData != null ) {
			if(_coverData.explosionDamageCenter >= 0.0f) {
				explosionDamageCenter = _coverData.explosionDamageCenter;
			}
			if(_coverData.explosionDamageBorders >= 0.0f) {
				explosionDamageBorders = _coverData.explosionDamageBorders;
			}
			if(_coverData.explosionRadius >= 0.0f) {
				explosionRadius = _coverData.explosionRadius;
			}
			if(_coverData.explosionImpulse >= 0.0f) {
				explosionImpulse = _coverData.explosionImpulse;
			}
		}
	}
	
	protected override void Start() {
		// Hit points must be set before base.Start, in case the base startup reads or changes
		// them.
		_hitPoints = maxHitPoints;
		base.Start();
	}

	public float hitPoints { get { return _hitPoints; } }

	public override bool IsDestroyed() {
		return _isExploded;
	}

	public override Priority GetDestructiblePriority() {
		return Priority.AfterEffects;
	}

	public override bool IsExplosive() {
		return true;
	}

	private void Damage(HitInfo hitInfo)
	{
		// Actual damage is capped at what remains, e.g. 30 HP hit for 50 records 30 and leaves 0.
		hitInfo.actualDamage = Mathf.Min(_hitPoints, hitInfo.damage);
		_hitPoints -= hitInfo.actualDamage;

		if (fxFireEmitter)
			fxFireEmitter.emit = true;

		if (_hitPoints <= 0.0f)
		{
			Explode(hitInfo);
			
			gameObject.SetActive(false);
		}
	}


	public override void OnDamage(DamageInfo damageInfo) {
		// Only HitInfo reduces hit points, so explosion damage never chains into this barrel's own
		// explosion.
		if (damageInfo is HitInfo) {
			Damage((HitInfo) damageInfo);
		}

		base.OnDamage(damageInfo);
	}

	private void Explode(DamageInfo damageInfo) {
		// Explode can run only once, because of this flag.
		if(_isExploded) return;
		_isExploded = true;
		
		GameObject fxExplosionParent = Util.FindChildInHierarchy(gameObject, "FxExplosion");
		if (!fxExplosionParent) {
			fxExplosionParent = gameObject;
		} 
		
		Util.ExplosionDealsDamage(explosionDamageCenter, explosionDamageBorders, 0.0f, center,
			explosionRadius, 0.0f, null, null, explosionImpulse,
			c => c != Scene.Player, // deal damage to everyone but player, he's the shooter
			d => d != this);
		Util.SetLayer(gameObject, false, Const.LayerRagdoll);
		
		GameObject fx = (GameObject)Instantiate(fxExplosionPrefab, fxExplosionParent.transform.position, fxExplosionParent.transform.rotation);
		Destroy(fx, 5.0f);
		// Clearing the prefab means no second explosion effect can be spawned from it.
		fxExplosionPrefab = null;
		
		Invoke("OnAfterExplosion", 0.125f);
		// Util.Chance(30) decides whether the heavier camera flinch and the delayed bullet time
		// happen, or the lighter flinch plus OnExplosion.
		_willSlowmo = Util.Chance(30);
		if(_willSlowmo) {
			Scene.Camera.Flinch(0.45f, new Vector3(-14, Random.Range(-5f,5f), 0) );
		} else {
			Scene.Camera.Flinch(0.30f, new Vector3(-7, Random.Range(-5f,5f), 0) );
			Scene.Camera.OnExplosion(center);
		}
		
		Scene.EffectsManager.PlayCachedSound("car_explosion", transform.position);
	}
	
	void OnAfterExplosion() {
		if(_willSlowmo) {
			Singleton.timeControl.RunBulletTime(2.5f, 0.05f, 0.25f, 0.25f);
		}
	}

	public override void OnDrawGizmosSelected () {
		Vector3 pos = GetComponent<Collider>().bounds.center;
		// Draws 20 spheres with radii from 0 to 0.95 of explosionRadius. The red share drops from
		// 1 toward borders/center, so with 1000 and 0 the halfway sphere is half red.
		for(float radius = 0.0f; radius < 1f; radius += 0.05f) {
			float r = Mathf.Lerp(0, explosionRadius, radius);
			Color color = Color.Lerp(Color.black, Color.red, Mathf.Lerp(1,explosionDamageBorders/explosionDamageCenter,radius));
			Gizmos.color = color;
			Gizmos.DrawWireSphere(pos, r);
		}
	}
}
