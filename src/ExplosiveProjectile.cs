/*
 * Adds a delayed explosion to the guided projectile. Each hit is remembered and can freeze a
 * sticky projectile in place. Once the projectile has collided, or while it sits on the Ignore
 * Raycast layer, FixedUpdate counts timeout down and calls Action. Action spawns the effect, deals
 * area damage, plays the sound, stops the body, hides its meshes and deactivates the projectile.
 */
using UnityEngine;

public class ExplosiveProjectile : GuidedProjectile
{
	public GameObject EffectPrefab;
	public GameObject Smoke;
	public float SmokeLifetime;
	public float ActionDelay = 1.0f;
	public float ActionInnerRadius;
	public float ActionRadius = 7.5f;
	public string ActionSound = string.Empty;
	public float MinDamage = 50.0f;
	public float MaxDamage = 750.0f;
	public float DamageRandomness = 0.2f;
	public float MaxImpulse = 20.0f;
	public bool AutoAiming;
	public bool Sticky;

	/// <summary>
	/// Set from ActionDelay in Start only when the delay is positive. A zero or negative delay
	/// leaves it at 0, so the first counting step fires Action.
	/// </summary>
	public float timeout { get; private set; }
	private Vector3 _lastHitPoint = Vector3.zero;
	private Vector3 _lastHitNormal = Vector3.up;
	private GameObject _lastHitObject;

	protected override void OnCollision(GameObject hitObject, Vector3 hitPoint, Vector3 hitNormal, CollisionMode collisionMode)
	{
		_lastHitObject = hitObject;
		_lastHitPoint = hitPoint;
		_lastHitNormal = hitNormal;

		if (Sticky)
		{
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
			// A kinematic body ignores forces, so the projectile stays at the hit point, and
			// Action later skips stopping it.
			rigidbody.isKinematic = true;
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		if (ActionDelay > 0.0f)
		{
			timeout = ActionDelay;
		}

		base.Start();
	}

	protected override void FixedUpdate()
	{
		if (Active){
			// Action clears Active, so it runs only once from here, and base.FixedUpdate then
			// returns early.
			if (NumCollisions > 0 || gameObject.layer == LayerMask.NameToLayer("Ignore Raycast")){
				timeout -= Time.fixedDeltaTime;
				if (timeout <= 0.0f)
				{
					Action ();
				}
			}
		}

		base.FixedUpdate();
	}

	public virtual void Action()
	{		
		if (Smoke){
			Smoke.transform.parent = transform.parent;
			Destroy (Smoke, SmokeLifetime);
		}
		if (EffectPrefab){
			Vector3 n = _lastHitNormal;
			// Drops the downward part of the hit normal and adds up, so the effect faces between
			// the surface and straight up. A normal of (1,0,0) becomes about (0.707,0.707,0), and
			// (0,-1,0) becomes straight up.
			n.y = n.y < 0.0f ? 0.0f : n.y; n = (n + Vector3.up).normalized;
			Quaternion rot = Quaternion.LookRotation(n);
			GameObject eff = Instantiate(EffectPrefab, transform.position, rot) as GameObject;

            TrailRenderer tr = GetComponent<TrailRenderer>();
            if (tr) {
                // Destruction is delayed by the trail's time. Without EffectPrefab the object is
                // not destroyed here.
                Destroy(gameObject, tr.time);
            } else {
                Destroy(gameObject);
            }
			Destroy(eff.gameObject, 5.0f);
		}
		
		// Area damage uses a predicate that accepts every candidate and has no callback.
		Util.ExplosionDealsDamage(MaxDamage, MinDamage, DamageRandomness, transform.position, ActionRadius, ActionInnerRadius, Source, this.Consumable, MaxImpulse, c => true, null);
		
		if (ActionSound != string.Empty){
			Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(ActionSound);
			if (effect != null){
				effect.Play (transform.position);
				effect.Dispose ();
			}
		}
		
		if (rigidbody && !rigidbody.isKinematic)
		{
			rigidbody.detectCollisions = false;
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.Sleep();
		}
		
		MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer r in renderers)
		{
			r.enabled = false;
		}
			
		Scene.Camera.OnExplosion(transform.position);
		Active = false;
	}
}
