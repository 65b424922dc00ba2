/*
 * Simulates bullets from a fixed ring of pooled GameObjects. Update polls registered firearms and
 * splits each frame into sub-steps that end exactly at the next triggered firearm's cooldown. In
 * each sub-step it advances every live projectile and calls Generate to spawn shots at that
 * moment. Afterwards each projectile is linecast from its frame-start position to its new one, and
 * the hit passes through, ricochets, pierces or stops the shot. Tracer meshes and LineRenderer
 * trails are then posed and faded. Init must run first, because Update returns immediately until
 * it has.
 */
using UnityEngine;
using System;

public class ProjectileManager : MonoBehaviour
{
	/// <summary>
	/// Per-ammo visual settings, matched to a firearm by ammo type in Generate. The 0 values apply
	/// while a trail is new and the 1 values are blended in as it fades over trailLifeTime. All
	/// widths are multiplied by the firearm's tracer width.
	/// </summary>
	[Serializable]
	public class AmmoMaterial
	{
		public WeaponData.AmmoType type;
		public Material bulletMaterial;
		public Material trailMaterial;
		public Color trailStartColor0 = Color.white;
		public Color trailStartColor1 = Color.white;
		public Color trailEndColor0 = Color.black;
		public Color trailEndColor1 = Color.black;
		public float trailStartWidth0 = 0.01f;
		public float trailStartWidth1 = 0.01f;
		public float trailEndWidth0 = 0.01f;
		public float trailEndWidth1 = 0.01f;
		public float trailLifeTime = 1f;
		public float trailAnimationSpeed = 1f;
		public float trailTextureScale = 0.25f;
		public float trailColorFadePower = 0.5f;
		public float trailWidthFadePower = 1f;
	}
	
	/// <summary>
	/// A mutable value type, so fields are changed in place through _projectiles[i], and
	/// GetProjectileById returns a copy.
	/// </summary>
	public struct Projectile
	{
		public GameObject gameObject;
		public MeshFilter meshFilter;
		public MeshRenderer meshRenderer;
		public LineRenderer lineRenderer;
		public bool enabled;
		public float lifeTimeLeft;
		public Vector3 startPos; // Copy of 'prevPos' used after ricochet
		public Vector3 prevPos; // Copy of 'pos' from a previous frame
		public Vector3 pos;
		public Vector3 vel;
		public int collisions;
		public float ricochetTime;
		public Firearm source; // Source weapon
		public int collisionMask;
		public Vector3 lastCollisionPos;
		public Collider lastCollider;
		public Character lastCharacter;
		public Destructible lastDestructible;
	}
	
	
	/// <summary>
	/// Speed multiplier applied on each pierced surface, so a speed of 400 becomes 300 and then
	/// 225.
	/// </summary>
	const float PiercingDecelerationRate = 0.75f;
	const float BouncingFriction = 0.55f;
	const float BouncingRestitution = 0.45f;
	/// <summary>
	/// Seconds after a ricochet during which the tracer's tail stays at the bounce point before it
	/// is dragged along behind the projectile.
	/// </summary>
	const float MaxRicochetTime = 0.15f;
	
	/// <summary>
	/// Cap on trail points per projectile. Once the cap is reached, no more points are added.
	/// </summary>
	const int MaxTrailVertices = 16;

	public Mesh DefaultMesh;

	public Material DefaultMaterial;

	public AmmoMaterial[] AmmoMaterials;

	public int MaxProjectiles = 32;

	public float MaxLifeTime = 2f;

	/// <summary>
	/// Firearms polled every frame for trigger state and cooldown. The array is null when none are
	/// registered, and Update handles that case.
	/// </summary>
	Firearm[] _generators; 
	Projectile[] _projectiles;
	
	int[] _trailAmmoIndices; // Index in array 'AmmoMaterials'
	float[] _trailLengths;
	float[] _trailTracerWidth;
	/// <summary>
	/// Trail points per slot, of which only the first _numTrailVertices[i] entries of row i are in
	/// use.
	/// </summary>
	Vector3[,] _trailVertices;
	int[] _numTrailVertices;

	int _numActiveProjectiles;
	/// <summary>
	/// The slot the next shot writes into. It wraps to 0, so the oldest slot is reused whether or
	/// not it is still in flight.
	/// </summary>
	int _nextProjectileID;

	bool _isInitialized;
	
	public Projectile GetProjectileById(int id)
	{
		return _projectiles[id];
	}

	/// <summary>
	/// Returns the signed angle in degrees between two vectors treated as unit length. A dot
	/// product past ±1 maps to 0 or 180, and the result is negated when v1×v2 points against axis.
	/// Parallel vectors give a zero cross product and keep the positive sign.
	/// </summary>
	public static float GetAngle(Vector3 v1, Vector3 v2, Vector3 axis)
	{
		float angle = Vector3.Dot(v1, v2);
		if (angle > 1.0f)
		{
			angle = 0.0f;
		}
		else
		if (angle < -1.0f)
		{
			angle = 180.0f;
		}
		else
		{
			angle = Mathf.Rad2Deg * Mathf.Acos(angle);
		}
		
		Vector3 cross = Vector3.Cross(v1, v2);
		if (!Mathf.Approximately(cross.sqrMagnitude, 0.0f))
		{
			angle *= Mathf.Sign(Vector3.Dot(cross, axis));
		}
		
		return angle;
	}

	/// <summary>
	/// Creates MaxProjectiles hidden, unparented GameObjects with mesh and line renderers, plus the
	/// parallel trail arrays. Changing MaxProjectiles later does not resize any of them.
	/// </summary>
	public void Init()
	{
		_projectiles = new Projectile[MaxProjectiles];
		
		for (int i = 0; i < MaxProjectiles; i++)
		{
			_projectiles[i].gameObject = new GameObject(string.Format("Projectile_{0}", i));
			_projectiles[i].gameObject.transform.parent = null;
			_projectiles[i].meshFilter = _projectiles[i].gameObject.AddComponent<MeshFilter>();
			_projectiles[i].meshFilter.mesh = DefaultMesh;
			_projectiles[i].meshRenderer = _projectiles[i].gameObject.AddComponent<MeshRenderer>();
			_projectiles[i].meshRenderer.material = DefaultMaterial;
			_projectiles[i].meshRenderer.transform.localScale = Vector3.one;
			_projectiles[i].meshRenderer.enabled = false;
			_projectiles[i].lineRenderer = _projectiles[i].gameObject.AddComponent<LineRenderer>();
			_projectiles[i].lineRenderer.material = null;
			_projectiles[i].lineRenderer.enabled = false;
			_projectiles[i].pos = Vector3.zero;
			_projectiles[i].startPos = Vector3.zero;
			_projectiles[i].prevPos = Vector3.zero;
			_projectiles[i].vel = Vector3.zero;
			_projectiles[i].enabled = false;
			_projectiles[i].lifeTimeLeft = 0.0f;
			_projectiles[i].collisions = 0;
			_projectiles[i].ricochetTime = 0.0f;
			_projectiles[i].source = null;
			_projectiles[i].collisionMask = 0;	
			_projectiles[i].lastCollisionPos = Vector3.zero;
			_projectiles[i].lastCollider = null;
			_projectiles[i].lastCharacter = null;
			_projectiles[i].lastDestructible = null;
		}
		
		_trailLengths = new float[MaxProjectiles];
		_trailTracerWidth = new float[MaxProjectiles];
		_trailAmmoIndices = new int[MaxProjectiles];
		_trailVertices = new Vector3[MaxProjectiles, MaxTrailVertices];
		_numTrailVertices = new int[MaxProjectiles];
		
		for (int i = 0; i < MaxProjectiles; i++)
		{
			_numTrailVertices[i] = 0;
			_trailLengths[i] = 0.0f;
			_trailTracerWidth[i] = 0f;
		}
		
		_isInitialized = true;
	}

	/// <summary>
	/// Fires one shot event of NumBarrels × numPellets projectiles into consecutive ring slots,
	/// starting from _nextProjectileID. That id is given to the firearm before any slot is filled.
	/// Pellets vary fastest, so 2 barrels of 3 pellets fill barrel 0's three slots and then barrel
	/// 1's.
	/// </summary>
	void Generate(Firearm firearm, bool muzzleFlash)
	{
		Transform muzzle;
		Vector3 muzzleUp = Vector3.zero;
		Vector3 muzzleRight = Vector3.zero;
		Quaternion randQuat; // Random rotation quaternion (orientation of bullet)
		Matrix4x4 randMat; // Random rotation matrix (orientation of bullet)
		Vector3 randDir; // (Random) direction vector of shot projectile (orientation of bullet)
		bool checkBarrel = true;

		firearm.OnCreateProjectile(_nextProjectileID);

		bool isAiming = false;

		Vector3 aimingPos = Scene.Camera.transform.position
								+ Scene.Camera.transform.forward * 0.25f
									- Scene.Camera.transform.right * 0.1f
										- Scene.Camera.transform.up * 0.1f;

		int barrels = firearm.NumBarrels;
		int pellets = firearm.numPellets;
		bool shellgun = pellets > 1;

		Material bulletMaterial = DefaultMaterial;
		Material ammoTrailMaterial = null;
		int ammoIndex = -1;

		// The first AmmoMaterials entry with the firearm's ammo type wins. A null bulletMaterial
		// on that entry keeps DefaultMaterial, and ammoIndex stays -1 when nothing matches.
		if (AmmoMaterials != null)
		{
			for (int i = 0; i < AmmoMaterials.Length; ++i)
			{
				if (AmmoMaterials[i].type == firearm.ammunition)
				{
					bulletMaterial = AmmoMaterials[i].bulletMaterial ? AmmoMaterials[i].bulletMaterial : bulletMaterial;
					ammoTrailMaterial = AmmoMaterials[i].trailMaterial;
					ammoIndex = i;
					break;
				}	
			}
		}

		float muzzleVelocity = firearm.muzzleVelocity;
		float spreadAngle = firearm.GetSpreadAngle();
		int barrelIndex = 0;
		int pelletIndex = 0;
		int totalProjectiles = barrels * pellets;

		for (int i = 0; i < totalProjectiles; i++)
		{
			muzzle = firearm.GetMuzzle(barrelIndex);
			Vector3 origin = isAiming ? aimingPos : muzzle.position;

			Vector3 dir = (firearm.ShootingTo - origin).normalized;
			
			checkBarrel = true;
			
			// Builds a right/up basis perpendicular to the aim direction. The spread code below
			// rotates muzzleRight around dir to get the tilt axes.
			muzzleUp = Vector3.up;
			muzzleRight = Vector3.Cross(muzzleUp, dir);
			muzzleUp = Vector3.Cross(dir, muzzleRight);
			
			_projectiles[_nextProjectileID].enabled = true;
			_projectiles[_nextProjectileID].meshRenderer.enabled = checkBarrel;
			_projectiles[_nextProjectileID].meshRenderer.material = bulletMaterial;
			
			if (checkBarrel && ammoTrailMaterial)
			{	
				_trailLengths[_nextProjectileID] = 0.0f;
				_trailTracerWidth[_nextProjectileID] = firearm.tracerWidth;
				_trailAmmoIndices[_nextProjectileID] = ammoIndex;
				_projectiles[_nextProjectileID].lineRenderer.enabled = true;
				// Each slot owns an instantiated copy of the trail material, so the previous copy
				// is destroyed before the new one is assigned.
				if (_projectiles[_nextProjectileID].lineRenderer.sharedMaterial)
					Destroy(_projectiles[_nextProjectileID].lineRenderer.sharedMaterial);
				_projectiles[_nextProjectileID].lineRenderer.material = (Material)Instantiate(ammoTrailMaterial) as Material;
				_projectiles[_nextProjectileID].lineRenderer.SetVertexCount(0);
				_projectiles[_nextProjectileID].lineRenderer.SetColors(AmmoMaterials[ammoIndex].trailStartColor0, AmmoMaterials[ammoIndex].trailEndColor0);
				_projectiles[_nextProjectileID].lineRenderer.SetWidth(AmmoMaterials[ammoIndex].trailStartWidth0 * firearm.tracerWidth, 
				                                                      AmmoMaterials[ammoIndex].trailEndWidth0 * firearm.tracerWidth);
			}
			else
				_projectiles[_nextProjectileID].lineRenderer.enabled = false;
			
			_projectiles[_nextProjectileID].pos = origin;
			_projectiles[_nextProjectileID].prevPos = origin;
			_projectiles[_nextProjectileID].startPos = origin;
			_projectiles[_nextProjectileID].vel = dir * muzzleVelocity;
			
			_projectiles[_nextProjectileID].lifeTimeLeft = MaxLifeTime;
			_projectiles[_nextProjectileID].collisions = 0;
			_projectiles[_nextProjectileID].ricochetTime = 0.0f;
			
			_projectiles[_nextProjectileID].source = firearm;
			// The owner decides which layers the projectile's linecasts can hit.
			_projectiles[_nextProjectileID].collisionMask = (firearm.owner is Player ? Const.MaskHitByPlayerProjectile : Const.MaskHitByProjectile);
			
			_projectiles[_nextProjectileID].lastCollisionPos = origin;
			_projectiles[_nextProjectileID].lastCollider = null;
			_projectiles[_nextProjectileID].lastCharacter = null;
			_projectiles[_nextProjectileID].lastDestructible = null;
			
			// The trail starts with a single point at the origin, and Update appends further
			// points as the projectile travels.
			_trailVertices[_nextProjectileID, 0] = origin;
			_numTrailVertices[_nextProjectileID] = 1;

			//Only do 1 flash
			if(muzzleFlash && pelletIndex == 0)
				Scene.EffectsManager.OnShot(origin, dir, firearm.owner as Character, firearm.cartridge, firearm.ammunition);
			
			// Pellet 0 keeps the aimed velocity. Pellet k>0 tilts around an axis set
			// (k-1)*360/(pellets-1) degrees past -180, using integer arithmetic. Pellet 1 gets
			// zero tilt, and later pellets get spread/2 ± spread/2. With 5 pellets the axes fall
			// at -180, -90, 0 and 90 degrees.
			if (shellgun)
			{
				if (pelletIndex > 0)
				{
					randQuat = Quaternion.AngleAxis(-180 + (pelletIndex - 1) * 360 / (pellets - 1), dir);
					randMat = Matrix4x4.TRS(Vector3.zero, randQuat, Vector3.one);
					randDir = randMat.MultiplyVector(muzzleRight);
					
					randQuat = Quaternion.AngleAxis(pelletIndex == 1 ? 0 : spreadAngle * 1f / 2 + UnityEngine.Random.Range(-spreadAngle / 2, spreadAngle / 2), randDir);
					randMat = Matrix4x4.TRS(Vector3.zero, randQuat, Vector3.one);
					_projectiles[_nextProjectileID].vel = randMat.MultiplyVector(_projectiles[_nextProjectileID].vel);
				}
			}
			else
			{
				// A single projectile tilts by up to ±spreadAngle around a random axis
				// perpendicular to the aim direction.
				randQuat = Quaternion.AngleAxis(UnityEngine.Random.Range(-180, 180), dir);
				randMat = Matrix4x4.TRS(Vector3.zero, randQuat, Vector3.one);
				randDir = randMat.MultiplyVector(muzzleRight);
				
				randQuat = Quaternion.AngleAxis(UnityEngine.Random.Range(-spreadAngle, spreadAngle), randDir);
				randMat = Matrix4x4.TRS(Vector3.zero, randQuat, Vector3.one);
				_projectiles[_nextProjectileID].vel = randMat.MultiplyVector(_projectiles[_nextProjectileID].vel);
			}

			_numActiveProjectiles++;

			// The counter is capped at MaxProjectiles because new shots overwrite slots that are
			// still live.
			if (_numActiveProjectiles > MaxProjectiles)
				_numActiveProjectiles = MaxProjectiles;
			
			_nextProjectileID++;

			if (_nextProjectileID > MaxProjectiles - 1)
				_nextProjectileID = 0;

			pelletIndex++;
			if (pelletIndex >= pellets)
			{
				pelletIndex = 0;
				barrelIndex++;
			}
		}
	}

	/// <summary>
	/// The per-frame order is: snapshot positions, sub-step movement and firing, resolve
	/// collisions, then pose tracers and trails.
	/// </summary>
	void Update()
	{
		if (!_isInitialized)
			return;

		float dt;
		Vector3 offset, up, normal, projection; // Temporary space fo ricochet calculations
		float angle, tracerProgress, tracerScaleZY;
		Vector3 pos;

		// Positions are recorded before any sub-steps run, so the later linecast spans the whole
		// frame's movement. A slot filled during a sub-step has prevPos at its origin instead.
		for (int i = 0; i < MaxProjectiles; i++)
		{
			if (_projectiles[i].enabled)
				_projectiles[i].prevPos = _projectiles[i].pos;
		}

		float remainingDeltaTime = Time.deltaTime;
		// With deltaTime 0.05 and a cooldown of 0.02, the first pass moves 0.02. The second pass
		// has dt 0, fires and resets the cooldown to 1/rate, for example 0.1. The third pass moves
		// the remaining 0.03.
		while (remainingDeltaTime > 0.0f)
		{
			// Determine TOF for closest weapon
			Firearm closestCooldown = null;
			int closestCooldownIndex = -1;
			if (_generators != null)
			{
				for (int i = 0; i < _generators.Length; i++)
				{
					if (_generators[i].IsTriggered())
					{
						// Only triggered firearms compete, and the one whose next shot is soonest
						// bounds this sub-step.
						if (!closestCooldown ||
						    (closestCooldown && (_generators[i].CooldownTime < closestCooldown.CooldownTime)))
						{
							closestCooldown = _generators[i];
							closestCooldownIndex = i;
						}
					}
				}
			}

			// Move all projectiles for the closest weapon's time-of-flight
			// Move all other projectiles for the same amount of time
			if (closestCooldown)
			{
				if (closestCooldown.CooldownTime < 0.0f)
				{
					closestCooldown.CooldownTime = 0.0f;
				}

                // The step is the smaller of the remaining frame time and the time left until that
                // firearm's next shot.
                dt = (remainingDeltaTime > closestCooldown.CooldownTime) ? closestCooldown.CooldownTime : remainingDeltaTime;
			}
			else
				dt = remainingDeltaTime;

			for (int i = 0; i < MaxProjectiles; i++)
			{
				if (_projectiles[i].enabled)
				{
					offset = _projectiles[i].vel * dt;
					_projectiles[i].pos += offset;

                    // Once a bounced projectile has been flying longer than MaxRicochetTime,
                    // startPos is moved toward prevPos by the excess distance. The tracer tail
                    // then follows instead of staying at the bounce point.
                    if(_projectiles[i].collisions > 0)
                    {
                        _projectiles[i].ricochetTime += dt;
                        if (_projectiles[i].ricochetTime > MaxRicochetTime)
                        {
                            float dist = (_projectiles[i].vel.magnitude * (_projectiles[i].ricochetTime - MaxRicochetTime));
                            _projectiles[i].startPos += (_projectiles[i].prevPos - _projectiles[i].startPos).normalized * dist;
                            _projectiles[i].ricochetTime = MaxRicochetTime;
                        }
                    }
					_projectiles[i].lifeTimeLeft -= dt;

					// Disable bullet once lifetime is expired
					if (_projectiles[i].lifeTimeLeft <= 0.0f)
					{
						_projectiles[i].enabled = false;
						_projectiles[i].meshRenderer.enabled = false;
						_numActiveProjectiles--;
					}
				}
				else
				{
					// Disabled slots still count down. The trail fade below measures time since
					// spawn from lifeTimeLeft, so a trail keeps fading after its bullet has
					// stopped.
					_projectiles[i].lifeTimeLeft -= dt;
				}
			}
			
			// A shot is spawned at the instant the cooldown reaches zero, at the end of this
			// sub-step's movement.
			if (closestCooldown && closestCooldown.CooldownTime == 0.0f && closestCooldown.CanShoot())
			{
				Generate(closestCooldown, true);
			}
			
			remainingDeltaTime -= dt;
			
			if (closestCooldown)
			{
				// After reaching zero, the cooldown reloads with the burst interval while burst
				// shots remain. Otherwise it reloads with the normal rate, and the burst count is
				// refilled first when burst mode is on.
				if (closestCooldown.CooldownTime == 0.0f)
				{
					if(closestCooldown.burstModeEnabled && closestCooldown.BurstShotsLeft > 0)
					{
						closestCooldown.CooldownTime = 1.0f / closestCooldown.burstRateOfFire;
					}
					else
					{
						if(closestCooldown.burstModeEnabled)
							closestCooldown.BurstShotsLeft = closestCooldown.burstNumShots;
						closestCooldown.CooldownTime = 1.0f / closestCooldown.GetRateOfFire();
					}
				}
				else
				{
					closestCooldown.CooldownTime -= dt;
				}
			}
			
			if (_generators != null)
			{
				for (int i = 0; i < _generators.Length; i++)
				{
					if (i != closestCooldownIndex)
					{
						// Firearms that did not bound this step still tick down, floored at zero
						// so they never go negative.
						_generators[i].CooldownTime = Mathf.Clamp(_generators[i].CooldownTime - dt, 0.0f, float.MaxValue);
					}
				}
			}
		}

		for (int i = 0; i < MaxProjectiles; i++)
		{
			Firearm firearm = _projectiles[i].source;
			Character character =
				(firearm != null) ? firearm.owner as Character : null;

			if (_projectiles[i].enabled)
			{
				RaycastHit cRaycastHit;
				// The segment from the frame-start position to the new position catches hits
				// anywhere along this frame's path.
				if (Physics.Linecast(_projectiles[i].prevPos, _projectiles[i].pos, out cRaycastHit, _projectiles[i].collisionMask))
				{
					// Enemy capsule colliders on the hitable layer are passed through. The
					// projectile is nudged just past the hit point along its velocity so the next
					// linecast starts beyond it.
					if (cRaycastHit.collider.gameObject.layer == Const.LayerHitable && cRaycastHit.collider is CapsuleCollider &&
						cRaycastHit.collider.gameObject.GetComponent<Character>().IsEnemy())
					{
						_projectiles[i].pos = cRaycastHit.point + 0.001f * _projectiles[i].vel.normalized;
					}
					else
					{
						GameObject hitObject = cRaycastHit.collider.gameObject;

						Character hitCharacter = Util.FindComponentUpwards<Character>(cRaycastHit.collider.gameObject);
						Destructible hitDestructible = Util.FindComponentUpwards<Destructible>(cRaycastHit.collider.gameObject);
						GameObject hitObstacle = (!hitCharacter && !hitDestructible) ? hitObject : null;

						// A projectile passes through its own shooter.
						if (hitCharacter && hitCharacter == character)
						{
							_projectiles[i].pos = cRaycastHit.point + 0.001f * _projectiles[i].vel.normalized;
						}
						else
						{
							// A hit counts again only if it is a different collider, character and
							// destructible from the last one. Repeat hits on the same target are
							// passed through.
							bool isFirstHit =
								(cRaycastHit.collider != _projectiles[i].lastCollider) &&
								(!hitCharacter || hitCharacter != _projectiles[i].lastCharacter) &&
								(!hitDestructible || hitDestructible != _projectiles[i].lastDestructible);
							bool isExtraHit = !isFirstHit;

							if (isExtraHit)
							{
								_projectiles[i].pos = cRaycastHit.point + 0.001f * _projectiles[i].vel.normalized;
							}
							else
							{
								// When the owner's ballistics reject the hit, processing of this
								// projectile ends and it stays live at its advanced position.
								if (character && character.IsBallisticsUsed() && !character.ProjectileHit(cRaycastHit, hitCharacter, hitDestructible, hitObstacle))
								{
									continue;
								}

								// Angle between the surface normal and the reversed travel
								// direction: 0 is head-on and 90 is grazing.
								angle = Mathf.Acos(Vector3.Dot(cRaycastHit.normal, -_projectiles[i].vel.normalized)) * Mathf.Rad2Deg;

								float ricochetProbability = Scene.EffectsManager.GetRicochetProbability(cRaycastHit.collider, angle);

								// A ricochet needs all of these: a first collision, a non-Bot
								// shooter, Jacketed ammo, an obstacle or hitable layer, and a roll
								// against the surface's probability.
								if (_projectiles[i].collisions == 0 && !(character is Bot) && firearm.ammunition == WeaponData.AmmoType.Jacketed &&
								    ((1 << hitObject.layer) & (Const.MaskObstacles | Const.MaskAllHitable)) != 0 &&
								    Util.Chance(ricochetProbability*100)
								    )
								{
									// Ricochet!
									normal = cRaycastHit.normal * Vector3.Dot(cRaycastHit.normal, _projectiles[i].vel);
									projection = _projectiles[i].vel - normal;
									// The normal part is reversed and scaled by 0.45, and the
									// tangential part is kept at 0.55. Velocity (0,-10,10) on a
									// floor becomes (0,4.5,5.5).
									_projectiles[i].vel = normal * -BouncingRestitution + projection * BouncingFriction;
									
									// Resetting startPos restarts the tracer's tail at the bounce,
									// and the collision count then bars any further ricochet.
									_projectiles[i].startPos = _projectiles[i].pos;
									_projectiles[i].collisions++;
									_projectiles[i].ricochetTime = 0.0f;

									// Position projectile a little bit outside of it's solid hitable
									// so we don't generate the fake ricochet. The value (0.001) has 
									// got to be a max. speed it can travel during a frame.
									_projectiles[i].pos = cRaycastHit.point - 0.001f * (_projectiles[i].vel.normalized - normal*2);
									
									// The firearm callback runs only on a projectile's first
									// collision, and the hit effect up to its second.
									if (_projectiles[i].collisions < 2)
									{
										firearm.OnCollideProjectile(hitObject, ref cRaycastHit, ref _projectiles[i].pos, ref _projectiles[i].vel);
									}

									if (_projectiles[i].collisions < 3)
									{
										Scene.EffectsManager.OnHit(null, cRaycastHit.collider, cRaycastHit.point, cRaycastHit.normal, _projectiles[i].vel, true);
									}
								}
								else
								{
									firearm.OnCollideProjectile(hitObject, ref cRaycastHit, ref _projectiles[i].pos, ref _projectiles[i].vel);

									_projectiles[i].collisions++;
									_projectiles[i].lastCollisionPos = cRaycastHit.point;
									_projectiles[i].lastCollider = cRaycastHit.collider;
									_projectiles[i].lastCharacter = hitCharacter;
									_projectiles[i].lastDestructible = hitDestructible;

									bool armorPiercing =
										firearm ? (firearm.ammunition == WeaponData.AmmoType.ArmorPiercing ||
												 firearm.ammunition == WeaponData.AmmoType.Railgun) : false;
									bool pointShoot = character != null && character is Player && (character as Player).isPointShooting; 

									// Determine if this thing can be hit by the ballistics
									if (character && character.IsBallisticsUsed() && character.ProjectilePiercing(cRaycastHit, hitCharacter, hitDestructible, hitObstacle))
									{
										// When the owner's ballistics let the shot pierce, the
										// projectile carries on just past the surface at full
										// speed.
										_projectiles[i].pos = cRaycastHit.point + 0.001f * _projectiles[i].vel.normalized;
									}
									else
									if ((armorPiercing || pointShoot) && cRaycastHit.collider.gameObject.layer != Const.LayerAntiProjectile &&
										_projectiles[i].collisions < 5)
									{
										// AP or Railgun rounds, or player point-shooting, pierce
										// up to four surfaces unless the layer is anti-projectile,
										// losing speed each time.
										_projectiles[i].vel *= PiercingDecelerationRate;
										_projectiles[i].pos = cRaycastHit.point + 0.001f * _projectiles[i].vel.normalized;
									}
									else
									{
										// Disable the projectile
										_projectiles[i].enabled = false;
										_projectiles[i].meshRenderer.enabled = false;

										// Clear fields
										_projectiles[i].source = null;
										_projectiles[i].collisionMask = 0;
										_projectiles[i].lastCollider = null;
										_projectiles[i].lastCharacter = null;
										_projectiles[i].lastDestructible = null;
									}
								}
							}
						}
					}
				}
			}
		}
		
		Vector3 projectileScale = new Vector3(0f, 0f, 0f);
		Vector3 projectileOrientation = new Vector3(0, 0, 0);
		
		// Without a main camera, tracer and trail posing are skipped for this frame, while the
		// simulation above has still run.
		if (!Scene.MainCamera)
			return;
		Vector3 cameraPos = Scene.MainCamera.transform.position;
		
		for (int i = 0; i < MaxProjectiles; i++)
		{
			if (_projectiles[i].enabled && _projectiles[i].meshRenderer.enabled)
			{
				GameObject projectile = _projectiles[i].gameObject;
				Transform projectileTransform = projectile.transform;
				
				// The tracer tail is the midpoint of prevPos and startPos, and the mesh is centred
				// between that tail and the current position.
				pos = _projectiles[i].prevPos;
				pos = (pos + _projectiles[i].startPos) / 2;

				offset = _projectiles[i].pos - pos;
				projectileTransform.position = pos + offset/2;
				projectileTransform.right = _projectiles[i].vel.normalized;

				Vector3 relativePos = cameraPos - _projectiles[i].pos;
				// The camera offset is projected onto the plane perpendicular to the travel
				// direction, and the mesh is rolled about its right axis by the angle from forward
				// to that projection. This turns the flat tracer's face toward the camera.
				up = projectileTransform.up * Vector3.Dot(relativePos, projectileTransform.up) + projectileTransform.forward * Vector3.Dot(relativePos, projectileTransform.forward);
				up = up.normalized;
				angle = ProjectileManager.GetAngle(up, projectileTransform.forward, projectileTransform.right);
				projectileOrientation.x = -angle;
				projectileTransform.Rotate(projectileOrientation);

				// Progressive tracer
				tracerProgress = relativePos.magnitude / _projectiles[i].source.tracerProgressiveDistance;
				// Width blends from tracerWidth up close to tracerProgressiveWidth at
				// tracerProgressiveDistance and beyond. At half that distance it is the average of
				// the two widths.
				tracerProgress = tracerProgress > 1 ? 1 : tracerProgress;
				tracerScaleZY = _projectiles[i].source.tracerWidth * (1 - tracerProgress) + _projectiles[i].source.tracerProgressiveWidth * tracerProgress;
				
				projectileScale.x = _projectiles[i].source.tracerLengthScale * offset.magnitude; //like in some games you can see the tracer lenght depends on the distance
				projectileScale.y = tracerScaleZY;
				projectileScale.z = tracerScaleZY;
				
				projectileTransform.localScale = projectileScale;
			}
			
			if (_projectiles[i].lineRenderer.enabled && _trailAmmoIndices[i] != -1)
			{
				AmmoMaterial ammoTrailMaterial = AmmoMaterials[_trailAmmoIndices[i]];
				
				// A trail point is added only after the projectile moves more than one unit from
				// the last point. Every point is then re-sent to the LineRenderer.
				if (_projectiles[i].enabled && _numTrailVertices[i] < MaxTrailVertices)
				{
					float localTrailLength = (_trailVertices[i, _numTrailVertices[i] - 1] - _projectiles[i].pos).magnitude;
					if (localTrailLength > 1)
					{
						_trailVertices[i, _numTrailVertices[i]] = _projectiles[i].pos;
						_trailLengths[i] += localTrailLength;
						_numTrailVertices[i]++;
						_projectiles[i].lineRenderer.SetVertexCount(_numTrailVertices[i]);
						for (int j = 0; j < _numTrailVertices[i]; j++)
						{
							_projectiles[i].lineRenderer.SetPosition(j, _trailVertices[i, j]);
						}
					}
				}
				
				// Texture tiling grows with the accumulated trail length, and the offset scrolls
				// with the remaining lifetime plus a phase term that depends on the slot index.
				_projectiles[i].lineRenderer.material.mainTextureScale = new Vector2(_trailLengths[i] * ammoTrailMaterial.trailTextureScale, 1.0f);
				_projectiles[i].lineRenderer.material.mainTextureOffset = new Vector2(1.0f / (Mathf.Sin(i) + 1.0f) + _projectiles[i].lifeTimeLeft * ammoTrailMaterial.trailAnimationSpeed, 0.0f);

				// Time since spawn, which keeps growing after the projectile is disabled because
				// lifeTimeLeft still counts down.
				float deltaLifeTime = MaxLifeTime - _projectiles[i].lifeTimeLeft;
				deltaLifeTime = (deltaLifeTime < 0.0f) ? 0.0f : deltaLifeTime;

				// Runs from 1 at spawn to 0 at trailLifeTime. With trailLifeTime 1, after 0.25 s
				// it is 0.75, and a fade power of 0.5 gives 0.866. The colours are then 0.134 of
				// the way toward the 1 values.
				float colorBlendFactor = (ammoTrailMaterial.trailLifeTime - 
				                          Mathf.Clamp(deltaLifeTime, 0.0f, ammoTrailMaterial.trailLifeTime)) / ammoTrailMaterial.trailLifeTime;
				float colorDistFactor = Mathf.Pow(colorBlendFactor, ammoTrailMaterial.trailColorFadePower);

				_projectiles[i].lineRenderer.SetColors(Color.Lerp(ammoTrailMaterial.trailStartColor0, ammoTrailMaterial.trailStartColor1, 1.0f - colorDistFactor),
				                                       Color.Lerp(ammoTrailMaterial.trailEndColor0, ammoTrailMaterial.trailEndColor1, 1.0f - colorDistFactor));

				float widthDistFactor = Mathf.Pow(colorBlendFactor, ammoTrailMaterial.trailWidthFadePower);

				_projectiles[i].lineRenderer.SetWidth(_trailTracerWidth[i] * Mathf.Lerp(ammoTrailMaterial.trailStartWidth0, ammoTrailMaterial.trailStartWidth1, 1.0f - widthDistFactor),
				                                      _trailTracerWidth[i] * Mathf.Lerp(ammoTrailMaterial.trailEndWidth0, ammoTrailMaterial.trailEndWidth1, 1.0f - widthDistFactor));

				// A trail that has nearly faded out is hidden and is no longer updated.
				if (colorBlendFactor <= 0.01f)
				{
					_projectiles[i].lineRenderer.enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Appends the firearm unless it is already registered, growing the array by one.
	/// </summary>
	public void AddFirearm(Firearm source)
	{
		bool exists = false;
		
		if (_generators != null)
		{
			for (int i = 0; i < _generators.Length; i++)
			{
				if (_generators[i] == source)
				{
					exists = true;
					break;
				}
			}
		}

		if (!exists)
		{
			if (_generators != null)
			{
				Array.Resize<Firearm>(ref _generators, _generators.Length + 1);
			}
			else
			{
				_generators = new Firearm[1];
			}

			_generators[_generators.Length - 1] = source;
		}
	}

	/// <summary>
	/// Removes the first matching firearm by shifting later entries down and shrinking the array.
	/// Removing the last one sets _generators to null.
	/// </summary>
	public void RemoveFirearm(Firearm source)
	{
		bool exists = false;
		
		if (_generators != null)
		{
			for (int i = 0; i < _generators.Length; i++)
			{
				if (_generators[i] == source)
				{
					exists = true;
					if (_generators.Length > 1)
					{
						for (int j = i + 1; j < _generators.Length; j++)
						{
							_generators[j - 1] = _generators[j];
						}
						
						Array.Resize<Firearm>(ref _generators, _generators.Length - 1);
					}
					else
					{
						_generators = null;
					}
					
					break;
				}
			}
		}
	}
}
