/*
 * Moves a rigidbody projectile and detects its hits three ways: Unity's collision callback, a
 * raycast along the path travelled since a trailing previous position, and a backward raycast
 * guarded by a collision-count comparison and a velocity reversal. Each detected hit records the
 * object, point and normal, damages any Character found above the hit object, and then calls the
 * virtual OnCollision so subclasses can react. FixedUpdate ages the projectile, applies custom
 * gravity and runs the collision pass, but it does nothing until Start has set Active. Create
 * spawns an instance and makes it ignore the owner's enabled colliders.
 */
using System.Collections.Generic; 
using System.Linq;
using UnityEngine;

public class AbstractProjectile : MonoBehaviourExt {
	/// <summary>
	/// Tells OnCollision which path found the hit: Primitive comes from OnCollisionEnter,
	/// Trajectory from the segment raycast, and Velocity from the backward raycast.
	/// </summary>
	protected enum CollisionMode {
		Primitive,
		Trajectory,
		Velocity
	}

	/// <summary>
	/// When nonzero, this replaces Unity gravity with a world-Y acceleration. FixedUpdate
	/// multiplies it by mass, so a value of -20 pulls down at 20 units/s² whatever the mass.
	/// </summary>
	public float CustomGravity = 0;
	/// <summary>
	/// Seconds of accumulated FixedUpdate time after which the projectile destroys itself.
	/// </summary>
	public float MaxLifeTime = 60;

    private float _lifeTime = 0;
    private int _numUpdateFrames = 0;
    private int _numCollisions = 0;
	private int _numHitableCollisions = 0;

    private Rigidbody _rigidbody;
    private Collider _collider;
    private Vector3 _prevVel = Vector3.zero;
    /// <summary>
    /// Start of the trajectory raycast. It is set in Start and afterwards only pulled forward, so
    /// that it trails the current position by at most 1 unit.
    /// </summary>
    private Vector3 _prevPos = Vector3.zero;

    private GameObject _hitObject;
    /// <summary>
    /// Colliders that both raycast passes skip. Create fills this with the owner's colliders.
    /// </summary>
    private HashSet<Collider> _ignoreCollisions = new HashSet<Collider>();
    private Vector3 _hitPoint = Vector3.zero;
    private Vector3 _hitNormal = Vector3.up;

    public float LifeTime { get { return _lifeTime; } }
    public int NumUpdateFrames { get { return _numUpdateFrames; } }
    public int NumCollisions { get { return _numCollisions; } }
	public int NumHitableCollisions { get { return _numHitableCollisions; } }
    public HashSet<Collider> IgnoreCollisions { get { return _ignoreCollisions; } }
    public Vector3 PrevPos { get { return _prevPos; } }
    public Vector3 PrevVel { get { return _prevVel; } }
    public Character Source { get; set; }
	public Consumable Consumable { get; set; }
    /// <summary>
    /// Gates FixedUpdate and OnCollisionEnter. It is false until Start, after the lifetime expires,
    /// and whenever a subclass clears it.
    /// </summary>
    public bool Active { get; set; }


    /// <summary>
    /// Called after ImpactDamage for every detected hit. Clearing Active here skips the bounce
    /// handling that follows a trajectory hit.
    /// </summary>
    protected virtual void OnCollision(GameObject hitObject, Vector3 hitPoint, Vector3 hitNormal, CollisionMode collisionMode) { }

    protected virtual void Awake() {
        LogTo("Other.Projectile");
        
        _rigidbody = rigidbody;
        // First collider on this object or its children. Its bounds size the push-back after a
        // trajectory hit, and its material feeds the bounce math.
        _collider = GetComponentInChildren<Collider>();
    }

    protected virtual void Start() {
        // Built-in gravity is switched off so that only CustomGravity acts.
        if (CustomGravity != 0) {
            _rigidbody.useGravity = false;
        }

        _prevPos = transform.position;
        Active = true;
    }

    protected virtual void Update() { }
	
    protected virtual void FixedUpdate() {
		if (!Active){
			return;
		}
		
        _lifeTime += Time.fixedDeltaTime;
        // An expired projectile is destroyed before the collision pass runs.
        if (_lifeTime >= MaxLifeTime) {
            Active = false;
            Destroy(gameObject);
            return;
        }

        if (CustomGravity != 0 && _rigidbody) {
            _rigidbody.AddForce(new Vector3(0, CustomGravity, 0) * _rigidbody.mass);
        }

        FixedUpdateCollision();
    }

    void OnCollisionEnter(Collision collision) {
        if (!Active || !enabled) {
            return;
        }
        // Only the first contact point is used.
        if (collision.contacts.Length > 0) {
            _hitObject = collision.collider.gameObject;
            _hitPoint = collision.contacts[0].point;
            _hitNormal = collision.contacts[0].normal;
            _numCollisions++;
            ImpactDamage(collision.collider.gameObject, collision.contacts[0].point);
            OnCollision(_hitObject, _hitPoint, _hitNormal, CollisionMode.Primitive);
			
			// Shift binds tighter than &, so this tests the hit layer's bit in MaskAllHitable. The
			// first hitable hit zeroes velocity; later hitable hits are only counted.
			if ((1 << collision.collider.gameObject.layer & Const.MaskAllHitable) != 0){
				if (_numHitableCollisions == 0){
					rigidbody.velocity = Vector3.zero;
				}
				_numHitableCollisions ++;
			}
        }
    }

    private void FixedUpdateCollision() {
        int numCollisions = _numCollisions;
		
        // trajectory
        if (_numUpdateFrames > 0 && (transform.position-_prevPos).magnitude > float.Epsilon && gameObject.layer != LayerMask.NameToLayer("Ignore Raycast")) {
            Ray r = new Ray(_prevPos, transform.position - _prevPos);
            float d = (transform.position - _prevPos).magnitude;
            r.direction.Normalize();
            RaycastHit[] hits = Physics.RaycastAll(r, d, Const.MaskHitByProjectile);
            bool didHit = false;
            // The infinite sentinel distance lets the loop keep the nearest hit that is neither in
            // this projectile's own hierarchy nor in IgnoreCollisions.
            RaycastHit hit = new RaycastHit(); hit.distance = Mathf.Infinity;

            foreach (RaycastHit h in hits) {
                // Comparing root objects excludes the projectile's own colliders.
                if (h.collider.transform.root.gameObject != gameObject && !_ignoreCollisions.Contains(h.collider)) {
                    didHit = true;
                    if (hit.distance > h.distance) {
                        hit = h;
                    }
                }
            }

            if (didHit) {
                _hitObject = hit.collider.gameObject;
                _hitPoint = hit.point;
                _hitNormal = hit.normal;
                // Backs the projectile off the surface along the normal by the collider's bounds
                // half-diagonal. For a 0.2 cube that is about 0.173.
                transform.position = hit.point + hit.normal * _collider.bounds.extents.magnitude;
                ImpactDamage(hit.collider.gameObject, hit.point);
                OnCollision(_hitObject, _hitPoint, _hitNormal, CollisionMode.Trajectory);

                // Rechecked because OnCollision may have deactivated the projectile.
                if (Active) {
                    float ba = _collider.material.bounciness;
                    float bb = hit.collider.material.bounciness;
                    // Combines the two materials using this collider's combine mode; Average and
                    // any unlisted mode keep the mean. For 0.4 and 0.8: average 0.6, maximum 0.8,
                    // minimum 0.4, multiply 0.32.
                    float bounciness = (ba + bb) / 2;
                    switch (_collider.material.bounceCombine) {
                        case PhysicMaterialCombine.Maximum: bounciness = Mathf.Max(ba, bb); break;
                        case PhysicMaterialCombine.Minimum: bounciness = Mathf.Min(ba, bb); break;
                        case PhysicMaterialCombine.Multiply: bounciness = ba * bb; break;
                    }

                    float fa = _collider.material.dynamicFriction;
                    float fb = hit.collider.material.dynamicFriction;
                    float friction = (fa + fb) / 2;
                    switch (_collider.material.frictionCombine) {
                        case PhysicMaterialCombine.Maximum: friction = Mathf.Max(fa, fb); break;
                        case PhysicMaterialCombine.Minimum: friction = Mathf.Min(fa, fb); break;
                        case PhysicMaterialCombine.Multiply: friction = fa * fb; break;
                    }

                    // Splits velocity into the part n along the hit normal and the tangential
                    // remainder p.
                    Vector3 n = hit.normal * Vector3.Dot(hit.normal, _rigidbody.velocity);
                    Vector3 p = _rigidbody.velocity - n;

                    // Reverses the normal part scaled by bounciness and damps the tangential part
                    // by the clamped friction. For velocity (10,-5,0), normal up, bounciness 0.5
                    // and friction 0.2, the result is (8,2.5,0).
                    rigidbody.velocity = (-n * bounciness + p * (1 - Mathf.Clamp01(friction)));

                    // A trajectory hit is counted only after OnCollision and only if the
                    // projectile is still active, unlike the Primitive path.
                    _numCollisions++;
					
					if ((1 << hit.collider.gameObject.layer & Const.MaskAllHitable) != 0){
						if (_numHitableCollisions == 0){
							rigidbody.velocity = Vector3.zero;
						}
						_numHitableCollisions ++;
					}
                }
            }
        }

        // velocity
		if (Active){
			if (numCollisions > _numCollisions) {
				// A negative dot product means the velocity now points more than 90 degrees away
				// from the previous step's velocity.
				if (Vector3.Dot(_rigidbody.velocity, _prevVel) < 0) {
					Ray r = new Ray(transform.position, -_rigidbody.velocity.normalized);
					// The ray covers twice one step's travel; at speed 50 with a 0.02 s step that
					// is 2 units.
					float d = _rigidbody.velocity.magnitude * Time.fixedDeltaTime * 2.0f;
					RaycastHit[] hits = Physics.RaycastAll(r, d, Const.MaskHitByProjectile);
					bool didHit = false;
					RaycastHit hit = new RaycastHit(); hit.distance = Mathf.Infinity;
	
					foreach (RaycastHit h in hits) {
						if (h.collider.transform.root.gameObject != gameObject && !_ignoreCollisions.Contains(h.collider)) {
							didHit = true;
							if (hit.distance > h.distance) {
								hit = h;
							}
						}
					}
	
					if (didHit) {
						_numCollisions++;
						_hitObject = hit.collider.gameObject;
						_hitPoint = hit.point;
						_hitNormal = hit.normal;
						transform.position = _hitPoint;
						ImpactDamage(_hitObject, _hitPoint);
						OnCollision(_hitObject, _hitPoint, _hitNormal, CollisionMode.Velocity);
					}
				}
			}
		}
        // Stored after both passes so the next step compares against this step's final velocity.
        _prevVel = _rigidbody.velocity;
		
		// compensate position for speedy tranjectories (optimalization)
		const float MAX_DISTANCE_AND_COMPENSATE = 1;
		Vector3 compensation = transform.position-_prevPos;
		// Moves _prevPos forward so that it ends exactly 1 unit behind. For example, a gap of 3.5
		// moves it 2.5.
		if (compensation.magnitude > MAX_DISTANCE_AND_COMPENSATE){
			_prevPos = _prevPos + compensation.normalized * (compensation.magnitude-MAX_DISTANCE_AND_COMPENSATE);
		}

        // After the first step the count is nonzero, which enables the trajectory pass.
        _numUpdateFrames++;
    }


    /// <summary>
    /// Finds the nearest Character at or above obj and sends it a bullet HitInfo built from the
    /// rigidbody's current speed and velocity plus fixed constants.
    /// </summary>
    private void ImpactDamage(GameObject obj, Vector3 hitPoint) {
        Character ch = Util.FindComponentUpwards<Character>(obj);
        if (ch) {
            ch.OnDamage(new HitInfo(rigidbody.velocity.magnitude, DamageInfo.Type.Bullet, WeaponData.AmmoType.Jacketed, Source, rigidbody.velocity, 0, 0, 100, 1.0f, hitPoint, obj, 50));
        }
    }


    /// <summary>
    /// Spawns the prefab at the given position with identity rotation, parents it under the
    /// projectile group and sets its velocity. If the prefab has this component, each enabled
    /// collider under owner is both physics-ignored and added to IgnoreCollisions; owner must then
    /// be non-null.
    /// </summary>
    public static GameObject Create(GameObject prefab, Vector3 position, Vector3 velocity, Character owner, Consumable consumable) {
        GameObject instance = Instantiate(prefab, position, Quaternion.identity) as GameObject;
        instance.transform.parent = Scene.Groups.Projectiles;
        instance.transform.position = position;
        instance.rigidbody.velocity = velocity;

        AbstractProjectile projectile = instance.GetComponent<AbstractProjectile>();
        if (projectile) {
            var colliders = owner.gameObject.GetComponentsInChildren<Collider>(false).Where(c => c.enabled);
            foreach (Collider col in colliders) {
                projectile.IgnoreCollisions.Add(col);
                Physics.IgnoreCollision(instance.collider, col);
            }

            projectile.Source = owner;
			projectile.Consumable = consumable;
        }

        return instance;
    }
}
