/*
 * Gives a box hit points that hits, explosions or a hard landing on a static collider use up, and
 * at zero swaps it for a fractured copy. OnDamage sends each damage kind to a Damage overload,
 * which clamps damage to the points left and calls Explode once. Explode adds an effect, debris
 * from LeaveDebris and jointed fragments thrown outward, then destroys the box; InstantDestroy
 * only leaves debris and destroys it.
 */
using System.Linq;
using LitJson;
using UnityEngine;

public class DestructibleBox : Destructible {
	
	/// <summary>
	/// Copied onto every FixedJoint of the fracture in Explode; a landing on a static collider
	/// first cuts both joint values to a tenth.
	/// </summary>
	public float jointBreakForce = 1.0f;
	public float jointBreakTorque = 1.0f;
	/// <summary>
	/// Explosion force on each fragment; such a landing replaces it with its square root, so 1000
	/// becomes about 31.6.
	/// </summary>
	public float breakForce = 1000;

	public GameObject fractureEffectPrefab;
	public GameObject fracturePhysicsPrefab;
	public GameObject fractureTrashPrefab;
	
	private float _hitPoints;
	private bool _isDestroyed = false;

	
	public float hitPoints { get { return _hitPoints; } }

	/// <summary>
	/// Without the effect or physics prefab, or without a rigidbody, the component removes itself
	/// before base.Awake, so hit points are never set.
	/// </summary>
	protected override void Awake() {
		if (!fractureEffectPrefab || !fracturePhysicsPrefab) {
			Destroy(this);
			return;
		}
		
		if (!rigidbody) {
			Destroy(this);
			return;
		}
		
		base.Awake();

		_hitPoints = maxHitPoints;
	}
	
	
	void OnCollisionEnter(Collision collision) {
		bool noRigidBody = collision.rigidbody == null;

		if (noRigidBody) {
			// Only a collider without a rigidbody, hit faster than 1 unit/s, counts; damage equal
			// to the remaining hit points always destroys the box.
			if(collision.relativeVelocity.magnitude > 1) {
				breakForce = Mathf.Sqrt(breakForce);
				jointBreakForce *= 0.1f;
				jointBreakTorque *= 0.1f;
				
				OnDamage(new ExplosionInfo(_hitPoints, DamageInfo.Type.Explosion, null, Vector3.zero, 0, 0, 0, transform.position, 1, null));
			}
		}
		
	}

	public override bool IsDestroyed() {
		return _isDestroyed;
	}

	public override Priority GetDestructiblePriority() {
		return Priority.BeforeEffects;
	}

	public override void OnDamage(DamageInfo damageInfo) {
		if (damageInfo is HitInfo) {
			Damage((HitInfo) damageInfo);
		} else if (damageInfo is ExplosionInfo) {
			Damage((ExplosionInfo) damageInfo);
		}
		
		base.OnDamage(damageInfo);
		if (_isDestroyed)
			WakeUp(); // the box is gone before its deferred wake-up would come: it wakes now and its neighbours after the timeout
	}

	public override void OnWakeUp() {
		
		if (rigidbody.isKinematic) {
			rigidbody.isKinematic = false;
			
			// This is a fix. The body doesn't fall unless it is applied a WakeUp.
			rigidbody.WakeUp();
		}
		
		base.OnWakeUp();
	}
	
	public override void InstantDestroy() {
		
		// Instantiate trash pieces
		LeaveDebris();
		
		Destroy(gameObject);
		
		base.InstantDestroy();
	}
	/// <summary>
	/// Searches down twice the bounds' half-diagonal on obstacle layers, skipping colliders under a
	/// Destructible; a hit replaces the pick whenever it lies farther, so the farthest one gets the
	/// trash prefab, and with no hit nothing is placed.
	/// </summary>
	void LeaveDebris() {
		Bounds pBounds = GetBounds();
		
		// RayCast from center of renderer.
		RaycastHit[] hits = Physics.RaycastAll(transform.position, Vector3.down, pBounds.extents.magnitude * 2, Const.MaskObstacles);
		
		int hitsMatchingCriteria = 0;
		RaycastHit firstHit = new RaycastHit();
		// Count only the hits that fit instantiation criteria.
		foreach (RaycastHit h in hits) {
			// Not hit any destructible.
			if (Util.FindComponentUpwards<Destructible>(h.collider.gameObject) == null) {

				// No hit selected yet.
				if(hitsMatchingCriteria == 0 || (hitsMatchingCriteria > 0 && firstHit.distance < h.distance)) {
					firstHit = h;
					hitsMatchingCriteria++;
				}
			}
		}
		
		// we got at least a point to position.
		if (hitsMatchingCriteria > 0) {

			GameObject newTrash = Instantiate(fractureTrashPrefab, firstHit.point, transform.rotation) as GameObject;
			Util.SetLayer(newTrash, Const.LayerRagdoll);

		} 
	}
	
	void Explode()
	{
		Scene.EffectsManager.PlayCachedSound("wood_box_collapse", transform.position);
		
		Util.SetLayer(gameObject, Const.LayerRagdoll);
		
		
		Bounds pBounds = GetBounds();
		
		// Explosion Effect
		GameObject explode = Instantiate(fractureEffectPrefab, transform.position, transform.rotation) as GameObject;
		
		
		// Leave a piece of debris
		LeaveDebris();
		
		// Instantiate fracture object
		GameObject fracture = Instantiate(fracturePhysicsPrefab, transform.position, transform.rotation) as GameObject;
		Util.SetLayer(fracture, Const.LayerRagdoll);

		fracture.transform.localScale = transform.localScale;
		
		FixedJoint[] joints = fracture.GetComponentsInChildren<FixedJoint>();
		foreach(FixedJoint joint in joints) {
			joint.breakForce = jointBreakForce;
			joint.breakTorque = jointBreakTorque;
		}
		
		Renderer renderer = (this.renderer) ? this.renderer : GetComponentInChildren<Renderer>();
		if (renderer) {
			Renderer[] rends = fracture.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in rends) {
				r.material = renderer.material;
			}
		}

		Rigidbody[] bodies = fracture.GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody rigidbody in bodies) {
			// Fragments are pushed from the bounds centre within four half-diagonals, spun at a
			// random whole rate from -90 to 89 per axis, and passed to Kill with 5.
			rigidbody.AddExplosionForce(breakForce, pBounds.center, pBounds.extents.magnitude*2*2);
			rigidbody.angularVelocity = new Vector3(Random.Range(-90,90),Random.Range(-90,90),Random.Range(-90,90));
			Scene.EffectsManager.Kill(rigidbody, 5);
		}
		
		// Destroy explode effect
		Destroy(explode, explode.particleSystem.startLifetime);
		
		// Hide base object
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Damage is clamped to the points left, so 30 points hit for 50 records 30 and ends at 0;
	/// _isDestroyed keeps later damage from exploding again.
	/// </summary>
	private void Damage(HitInfo hitInfo) {
		hitInfo.actualDamage = Mathf.Min(_hitPoints, hitInfo.damage);
		_hitPoints -= hitInfo.actualDamage;
		
		if (_hitPoints <= 0 && !_isDestroyed) {
			_isDestroyed = true;
			Explode();
		}
	}
	
	/// <summary>
	/// Same clamping and single explosion as for hits.
	/// </summary>
	private void Damage(ExplosionInfo explosionInfo) {
		explosionInfo.actualDamage = Mathf.Min(_hitPoints, explosionInfo.damage);
		_hitPoints -= explosionInfo.actualDamage;
		
		if (_hitPoints <= 0 && !_isDestroyed) {
			_isDestroyed = true;
			Explode();
		}
	}

}
