/*
 * A destructible car that keeps body hit points plus separate hit points for windows, wheels and
 * door locks, and routes each hit or explosion to the part it struck before subtracting damage
 * from the body. Start caches the child rigidbodies, hides the broken visuals, starts the alarm
 * and subscribes to stage-start and player cover events. Update eases the startup drag off, blinks
 * the emergency lights and freezes or releases part rigidbodies with the pause state. When body
 * hit points reach zero, Explode breaks every part, launches the doors and wheels, swaps to the
 * destroyed model and schedules OnAfterExplosion.
 */
using System;
using UnityEngine;
using Zenmetor.SoundManager;

public class DestructibleCar : Destructible
{
	/// <summary>
	/// Window part: hitPoints counts down per hit, and at zero the unbroken object is swapped for
	/// the broken one.
	/// </summary>
	[Serializable]
	public class Window
	{
		public int hitPoints;
		public GameObject unbroken;
		public GameObject broken;
	}

	/// <summary>
	/// Wheel part: when hitPoints reaches zero, its sphere collider radius shrinks to three
	/// quarters.
	/// </summary>
	[Serializable]
	public class Wheel
	{
		public int hitPoints;
		public GameObject gameObject;
	}

	/// <summary>
	/// Door part: lockHitPoints is how much damage the lock absorbs before its FixedJoint is
	/// removed. The two deltas then widen the hinge limits, and a zero for both leaves the hinge
	/// untouched.
	/// </summary>
	[Serializable]
	public class Door
	{
		public int lockHitPoints;
		public float jointMinLimitDelta;
		public float jointMaxLimitDelta;
		public GameObject gameObject;
	}

	public GameObject chassis;
	public DestructibleCar.Door[] doors;
	public DestructibleCar.Window[] windows;
	public Wheel[] wheels;
	public GameObject[] headlights;
	public GameObject emergencyLights;
	public GameObject baseModel;
	public GameObject destroyedModel;
	public GameObject lampsModel;
	public GameObject fxEngineSmokePrefab;
	public GameObject fxExplosionPrefab;
	/// <summary>
	/// Blast damage at the centre and at the borders; SetCover replaces either one only when the
	/// cover value is non-negative.
	/// </summary>
	public float explosionDamageMin;
	public float explosionDamageMax = 100f;
	/// <summary>
	/// Margin added to each half-extent of the car's bounds to size the explosion area.
	/// </summary>
	public float explosionNeigborehoodZone = 1f;
	/// <summary>
	/// When true, Update keeps trying for a first player distance, and OnStageStarted may destroy
	/// the car.
	/// </summary>
	public bool destroyOnStageStart = true;
	public float explosionForce;

	private float _hitPoints;
	private bool _isExploded;
	private Rigidbody[] _rigidbodies;

	/// <summary>
	/// Startup drag: each child rigidbody starts at drag 25 and blends linearly to its own drag
	/// over 2 seconds; _dragBuffer holds the original drags by index into _rigidbodies.
	/// </summary>
	private bool _startupDragEnabled = true;
	private const float StartupDrag = 25f;
	private const float StartupDragDuration = 2f;
	private float[] _dragBuffer;
	private float _startupDragTime;

	/// <summary>
	/// Angular frequency of the light blink, always 10 or 11 because the integer Random.Range
	/// excludes its max.
	/// </summary>
	private float _emergencyOmega;

	/// <summary>
	/// _playerDistanceDelta is the change between the last two measurements and is positive when
	/// the player has moved away.
	/// </summary>
	private int _playerDistanceMeasurements;
	private float _playerDistance;
	private float _playerDistanceDelta;
	private ISoundEffectInstance _iAlarmSound;

	private Zenmetor.SoundManager.ISoundEffect _explosionSound;
	private Zenmetor.SoundManager.ISoundEffect _windowCrashSound;

	public float hitPoints
	{
		get
		{
			return _hitPoints;
		}
	}

	/// <summary>
	/// Makes every pair of currently enabled colliders in the hierarchy ignore each other, so
	/// jointed parts don't push apart. Colliders disabled at this moment get no ignore pairs, and
	/// each pair is visited twice.
	/// </summary>
	private void DisableLocalCollisions()
	{
		Collider[] colliders = GetComponentsInChildren<Collider>();
		foreach (Collider c0 in colliders) {
			if (c0.enabled) {
				foreach (Collider c1 in colliders) {
					if (c1.enabled && c0 != c1) {
						Physics.IgnoreCollision(c0, c1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Disables every child collider except the one on the wheel object itself, and returns whether
	/// any such collider exists.
	/// </summary>
	private bool DisableConvexColliders(Wheel wheel)
	{
		bool disabledAnything = false;
		Collider wheelCollider = wheel.gameObject.collider;
		foreach (Collider c in wheel.gameObject.GetComponentsInChildren<Collider>()) {
			if (c != wheelCollider) {
				c.enabled = false;
				disabledAnything = true;
			}
		}
		return disabledAnything;
	}

	/// <summary>
	/// Mirror of DisableConvexColliders; the return value tells whether the wheel has any extra
	/// colliders at all.
	/// </summary>
	private bool EnableConvexColliders(Wheel wheel)
	{
		bool enabledAnything = false;
		Collider wheelCollider = wheel.gameObject.collider;
		foreach (Collider c in wheel.gameObject.GetComponentsInChildren<Collider>()) {
			if (c != wheelCollider) {
				c.enabled = true;
				enabledAnything = true;
			}
		}
		return enabledAnything;
	}

	/// <summary>
	/// Needs _rigidbodies to be filled first. With no rigidbodies _dragBuffer stays null, and
	/// UpdateStartupDrag skips because of its length check.
	/// </summary>
	private void InitStartupDrag()
	{
		int rigidbodyCount = _rigidbodies.Length;
		if (rigidbodyCount > 0) {
			_dragBuffer = new float[rigidbodyCount];
			for (int i = 0; i < rigidbodyCount; i++) {
				_dragBuffer[i] = _rigidbodies[i].drag;
				_rigidbodies[i].drag = StartupDrag;
			}
		}
	}

	/// <summary>
	/// Example: after 0.5 s t = 0.25, so drag = 25·0.75 + original·0.25; an original drag of 0
	/// gives 18.75.
	/// </summary>
	private void UpdateStartupDrag()
	{
		if (_startupDragEnabled && _rigidbodies != null && _rigidbodies.Length > 0) {
			_startupDragTime += Time.deltaTime;
			// Clamping makes the last frame land exactly on the original drag, after which the
			// flag turns off and the loop stops.
			_startupDragTime = _startupDragTime > StartupDragDuration ? StartupDragDuration : _startupDragTime;
			float t = Mathf.Clamp01(_startupDragTime / StartupDragDuration);
			int rigidbodyCount = _rigidbodies.Length;
			for (int i = 0; i < rigidbodyCount; i++) {
				_rigidbodies[i].drag = StartupDrag * (1f - t) + _dragBuffer[i] * t;
			}
			_startupDragEnabled = _startupDragTime < StartupDragDuration;
		}
	}

	/// <summary>
	/// Takes a forced measurement first so the delta compares against the previous distance; e.g.
	/// 10 then 14 gives a delta of 4, and the car is destroyed.
	/// </summary>
	private void OnStageStarted(int index)
	{
		OnPlayerCoverStateChange(Scene.Player, true);
		// A first-ever measurement yields delta 0, so the car stays unless an earlier distance was
		// recorded.
		bool playerMissed = _playerDistanceMeasurements > 0 && _playerDistanceDelta > 0f;
		if (destroyOnStageStart && gameObject != null && playerMissed) {
			Destroy(gameObject);
		} else if (emergencyLights != null) {
			emergencyLights.SetActive(false);
		}
	}

	void OnPlayerCoverStateChange(Character character)
	{
		OnPlayerCoverStateChange(character, false);
	}

	/// <summary>
	/// Records distance only while the player is in cover, or when forced.
	/// </summary>
	void OnPlayerCoverStateChange(Character character, bool forceMeasurement)
	{
		Player player = character as Player;
		if (player) {
			if (player.IsCoveredIn() || forceMeasurement) {
				float d = (player.transform.position - transform.position).magnitude;
				// The first measurement has no earlier distance, so its delta is 0.
				_playerDistanceDelta = _playerDistanceMeasurements > 0 ? d - _playerDistance : 0f;
				_playerDistance = d;
				_playerDistanceMeasurements++;
			}
		}
	}

	/// <summary>
	/// Negative cover values keep the inspector settings.
	/// </summary>
	protected override void SetCover()
	{
		base.SetCover();
		if (_coverData != null) {
			if (_coverData.explosionDamageCenter >= 0)
				explosionDamageMin = _coverData.explosionDamageCenter;
			if (_coverData.explosionDamageBorders >= 0)
				explosionDamageMax = _coverData.explosionDamageBorders;
			if (_coverData.explosionRadius >= 0)
				explosionNeigborehoodZone = _coverData.explosionRadius;
			if (_coverData.explosionImpulse >= 0)
				explosionForce = _coverData.explosionImpulse;
		}
	}

	/// <summary>
	/// Releases the sounds and unsubscribes; the Exists checks skip singletons that are already
	/// gone.
	/// </summary>
	protected override void OnDestroy()
	{
		if (_windowCrashSound != null)
			_windowCrashSound.Dispose();

		if (_explosionSound != null)
			_explosionSound.Dispose();

		if (_iAlarmSound != null) {
			_iAlarmSound.Stop();
			_iAlarmSound.Dispose();
		}

		if (Singleton.Exists()) {
			Singleton.events.onStageStarted -= OnStageStarted;
		}
		if (Scene.Exists()) {
			Scene.Player.onCoverStateChange -= OnPlayerCoverStateChange;
		}
		base.OnDestroy();
	}

	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Order matters: rigidbodies are collected before InitStartupDrag, and collision pairs are
	/// ignored before the wheels' extra colliders are disabled, so those colliders already ignore
	/// the car when Explode re-enables them.
	/// </summary>
	protected override void Start()
	{
		_emergencyOmega = UnityEngine.Random.Range(10, 12);
		_hitPoints = maxHitPoints;

		_rigidbodies = GetComponentsInChildren<Rigidbody>();

		DisableLocalCollisions();

		foreach (Window window in windows) {
			window.broken.SetActive(false);
		}

		// Enable followed by Disable always leaves the extra colliders disabled; the Enable call
		// only reports whether any exist.
		foreach (Wheel wheel in wheels) {
			if (EnableConvexColliders(wheel)) {
				DisableConvexColliders(wheel);
			}
		}

		if (destroyedModel != null) destroyedModel.SetActive(false);
		if (lampsModel != null) lampsModel.SetActive(true);
		if (emergencyLights) {
			Projector projector = emergencyLights.GetComponent<Projector>();
			projector = projector ? projector : emergencyLights.GetComponentInChildren<Projector>();
			if (projector) {
				// The material is copied so that each car's light direction and position don't
				// overwrite a shared material.
				projector.material = Instantiate(projector.material) as Material;
				projector.material.SetVector("_LightDir", projector.transform.forward);
				projector.material.SetVector("_LightPos", projector.transform.position);
			}
			// Only the spawned instance is kept; the effect handle is disposed by the using block.
			using (Zenmetor.SoundManager.ISoundEffect effect = SoundManager.Instance.GetEffect("car_alarm"))
			{
				_iAlarmSound = effect.SpawnInstance();
				if (_iAlarmSound != null) {
					_iAlarmSound.position = transform.position;
					_iAlarmSound.Play();
				}
			}
		}

		Singleton.events.onStageStarted += OnStageStarted;
		Scene.Player.onCoverStateChange += OnPlayerCoverStateChange;

		// With projected textures off, the lights are destroyed and the field is nulled so Update
		// and OnStageStarted skip them.
		if (emergencyLights && !Singleton.quality.ProjectedTexturesEnabled) {
			Destroy(emergencyLights.gameObject);
			emergencyLights = null;
		}

		InitStartupDrag();
		base.Start();
	}

	protected override void Update()
	{
		UpdateStartupDrag();

		if (emergencyLights && Singleton.quality.ProjectedTexturesEnabled) {
			// The sine is positive for half of each period, so with ω = 10 the lights stay on for
			// about 0.31 s and then off for the same time.
			bool wantsEmergency = Mathf.Sin(_emergencyOmega * Time.time) > 0f && !_isExploded;
			if (wantsEmergency) {
				if (!emergencyLights.activeSelf) {
					emergencyLights.SetActive(true);
				}
			} else {
				if (emergencyLights.activeSelf) {
					emergencyLights.SetActive(false);
				}
			}
		}

		// Keeps measuring each frame until a first distance exists.
		if (destroyOnStageStart && _playerDistanceMeasurements == 0) {
			OnPlayerCoverStateChange(Scene.Player, true);
		}

		SpringJoint springJoint = chassis.GetComponent<SpringJoint>();
		Rigidbody springJointBody = springJoint.GetComponent<Rigidbody>();

		// While paused, the chassis spring body, wheels and doors are fully frozen with zero
		// velocity. Unpaused, only yaw is frozen; doors still held by a FixedJoint also keep their
		// height, and loose doors are unconstrained.
		if (TimeControl.IsPaused()) {
			springJointBody.constraints = RigidbodyConstraints.FreezeAll;
			springJointBody.velocity = Vector3.zero;
			for (int i = 0; i < wheels.Length; i++) {
				if (wheels[i].gameObject) {
					wheels[i].gameObject.rigidbody.constraints = RigidbodyConstraints.FreezeAll;
					wheels[i].gameObject.rigidbody.velocity = Vector3.zero;
				}
			}
			for (int i = 0; i < doors.Length; i++) {
				if (doors[i].gameObject) {
					doors[i].gameObject.rigidbody.constraints = RigidbodyConstraints.FreezeAll;
					doors[i].gameObject.rigidbody.velocity = Vector3.zero;
				}
			}
		} else {
			springJointBody.constraints = RigidbodyConstraints.FreezeRotationY;
			for (int i = 0; i < wheels.Length; i++) {
				if (wheels[i].gameObject) {
					wheels[i].gameObject.rigidbody.constraints = RigidbodyConstraints.FreezeRotationY;
				}
			}
			for (int i = 0; i < doors.Length; i++) {
				if (doors[i].gameObject) {
					FixedJoint fixedJoint = doors[i].gameObject.GetComponent<FixedJoint>();
					if (fixedJoint) {
						doors[i].gameObject.rigidbody.constraints = (RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationY);
					} else {
						doors[i].gameObject.rigidbody.constraints = RigidbodyConstraints.None;
					}
				}
			}
		}

		base.Update();
	}

	public override bool IsExplosive()
	{
		return true;
	}

	public override Destructible.Priority GetDestructiblePriority()
	{
		return Destructible.Priority.BeforeEffects;
	}

	/// <summary>
	/// Callers only call this while hitPoints &gt; 0, so the radius shrinks at most once; hit
	/// points may go negative.
	/// </summary>
	private void DamageWheel(Wheel wheel, int damage)
	{
		wheel.hitPoints -= damage;
		if (wheel.hitPoints <= 0) {
			wheel.gameObject.GetComponent<SphereCollider>().radius *= 0.75f;
		}
	}

	/// <summary>
	/// The crash sound is fetched on first use and reused, then disposed in OnDestroy.
	/// </summary>
	private void DamageWindow(Window window, int damage)
	{
		window.hitPoints -= damage;
		if (window.hitPoints <= 0) {
			Scene.EffectsManager.HideDecals(window.unbroken);
			window.unbroken.SetActive(false);
			window.broken.SetActive(true);
			if (_windowCrashSound == null) {
				_windowCrashSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("car_window");
			}
			if (_windowCrashSound != null) {
				_windowCrashSound.Play(window.broken.transform.position);
			}
		}
	}

	/// <summary>
	/// Example: hinge limits −10..0 with deltas −20 and +5 become −30..5.
	/// </summary>
	private void DamageDoor(Door door, int damage)
	{
		door.lockHitPoints -= damage;
		if (door.lockHitPoints <= 0) {
			FixedJoint fixedJoint = door.gameObject.GetComponent<FixedJoint>();
			if (fixedJoint) {
				Destroy(fixedJoint);
			}

			if (door.jointMinLimitDelta != 0 || door.jointMaxLimitDelta != 0) {
				HingeJoint doorJoint = door.gameObject.GetComponent<HingeJoint>();
				if (doorJoint) {
					JointLimits limits = doorJoint.limits;
					limits.min += door.jointMinLimitDelta;
					limits.max += door.jointMaxLimitDelta;
					doorJoint.limits = limits;
				}
			}
		}
	}

	/// <summary>
	/// The damage amount is ignored; any hit breaks the headlight.
	/// </summary>
	private void DamageHeadlight(GameObject headlight, int damage)
	{
		if (headlight) {
			Scene.EffectsManager.HideDecals(headlight);
			headlight.SetActive(false);
		}
	}

	/// <summary>
	/// The _isExploded guard makes this run once.
	/// </summary>
	private void Explode(DamageInfo damageInfo)
	{
		if (_isExploded)
			return;
		_isExploded = true;

		// Speed-dependent drag: k is 0 at or below 1 m/s and 1 at or above 10, then raised to the
		// 4th power. At 5.5 m/s, k = 0.5⁴ = 0.0625, so drag ≈ 0.109.
		Action<Rigidbody> slowdown = body => {
			float bodyVelocity = body.velocity.magnitude;

			float k = Mathf.Clamp01((bodyVelocity - 1) / (10 - 1));
			k = Mathf.Pow(k, 4);

			float drag = 0.05f * (1 - k) + 1 * k;

			body.drag = drag;
		};

		// The blast origin falls back to the car root when there is no FxExplosion child.
		GameObject explosionPoint = Util.FindChildInHierarchy(gameObject, "FxExplosion");
		if (!explosionPoint) {
			explosionPoint = gameObject;
		}

		// Damage
		Bounds extent = this.GetBounds();
		// Example: extents (2,1,1) with a zone of 1 become (3,2,2).
		extent.extents += Vector3.one * explosionNeigborehoodZone;

		float explosionRadius = extent.extents.magnitude;

		// Damage is passed as a midpoint and a half-range; a min of 0 and a max of 100 give 50 and
		// 50.
		Util.ExplosionDealsDamage(
			explosionDamageMin + (explosionDamageMax - explosionDamageMin) / 2, (explosionDamageMax - explosionDamageMin) / 2, extent, null, null, StartupDrag,
			c => true,
			d => d == this);

		Util.SetLayer(gameObject, false, Const.LayerRagdoll);

		GameObject fxExplosion = Instantiate(fxExplosionPrefab, explosionPoint.transform.position, explosionPoint.transform.rotation) as GameObject;
		Destroy(fxExplosion, 5f);
		// Nulling the prefab makes the Damage methods' explode condition false from now on.
		fxExplosionPrefab = null;

		// Chassis
		chassis.rigidbody.AddExplosionForce(explosionForce, explosionPoint.transform.position, 0f, UnityEngine.Random.Range(0f, 0.3f));

		// Wheels
		for (int i = 0; i < wheels.Length; i++) {
			// Dealing the remaining hit points brings each part exactly to zero.
			if (wheels[i].hitPoints > 0) {
				DamageWheel(wheels[i], wheels[i].hitPoints);
			}

			HingeJoint wheelJoint = wheels[i].gameObject.GetComponent<HingeJoint>();
			// Break force and torque are set to twice the mass so the wheels can tear off.
			wheelJoint.breakForce = wheels[i].gameObject.rigidbody.mass * 2;
			wheelJoint.breakTorque = wheels[i].gameObject.rigidbody.mass * 2;
		}

		// Windows
		for (int i = 0; i < windows.Length; i++) {
			if (windows[i].hitPoints > 0) {
				DamageWindow(windows[i], windows[i].hitPoints);
			}
		}

		// Doors
		for (int i = 0; i < doors.Length; i++) {
			if (doors[i].lockHitPoints > 0) {
				DamageDoor(doors[i], doors[i].lockHitPoints);
			}
			doors[i].gameObject.rigidbody.AddExplosionForce(explosionForce, explosionPoint.transform.position, 0f, UnityEngine.Random.Range(0f, 0.3f));

			// Fire
			fxExplosion = Instantiate(fxExplosion, doors[i].gameObject.transform.position, doors[i].gameObject.transform.rotation) as GameObject;
			Destroy(fxExplosion, 5f);

			Scene.EffectsManager.Kill(doors[i].gameObject.rigidbody, slowdown);
		}

		// On a 50% chance, the wheel nearest the camera is thrown toward a point 1 unit above the
		// camera with a small random offset. The impulse is 20 per unit of mass, a 20 m/s speed
		// change, and that wheel skips the general blast force.
		bool wantsPushTheWheel = Util.Chance(50);
		int pushedWheelIndex = -1;

		if (wantsPushTheWheel) {
			Vector3 cameraPos = Scene.Camera.transform.position;
			float pushedWheelDistance = float.MaxValue;

			for (int i = 0; i < wheels.Length; i++) {
				float wheelDistance = (wheels[i].gameObject.transform.position - cameraPos).sqrMagnitude;
				if (wheelDistance < pushedWheelDistance) {
					pushedWheelIndex = i;
					pushedWheelDistance = wheelDistance;
				}
			}

			if (pushedWheelIndex >= 0) {
				Wheel pushedWheel = wheels[pushedWheelIndex];
				float m = pushedWheel.gameObject.rigidbody.mass;
				pushedWheel.gameObject.rigidbody.AddForce((cameraPos + Vector3.up * 1 + UnityEngine.Random.onUnitSphere * 0.3f - pushedWheel.gameObject.transform.position).normalized * m * 20, ForceMode.Impulse);
			}
		}

		for (int i = 0; i < wheels.Length; i++) {
			if (i != pushedWheelIndex) {
				wheels[i].gameObject.rigidbody.AddExplosionForce(explosionForce, explosionPoint.transform.position, 0f, UnityEngine.Random.Range(0f, 0.3f));
			}
			// Re-enables the extra colliders and, if there are any, removes the wheel's own
			// collider.
			if (EnableConvexColliders(wheels[i])) {
				Destroy(wheels[i].gameObject.collider);
			}
			Scene.EffectsManager.Kill(wheels[i].gameObject.rigidbody, slowdown);
		}

		// Headlights
		for (int i = 0; i < headlights.Length; i++) {
			DamageHeadlight(headlights[i], int.MaxValue);
		}

		if (baseModel) baseModel.SetActive(false);
		if (destroyedModel) destroyedModel.SetActive(true);
		if (lampsModel) lampsModel.SetActive(false);

		// Invoked by name, so renaming OnAfterExplosion breaks this call.
		Invoke("OnAfterExplosion", 0.125f);
		// The next UpdateStartupDrag clamps this to the full duration, writes the original drags
		// and ends the blend.
		_startupDragTime = StartupDragDuration + 1;

		_explosionSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("car_explosion");
		if (_explosionSound != null) {
			_explosionSound.Play(explosionPoint.transform.position);
		}

		if (_iAlarmSound != null) {
				_iAlarmSound.Stop();
				_iAlarmSound.Dispose();
				_iAlarmSound = null;
			}

	}

	/// <summary>
	/// Removes each door hinge and spins the door with a random impulse torque of half its mass,
	/// then starts bullet time.
	/// </summary>
	private void OnAfterExplosion()
	{
		// Doors
		for (int i = 0; i < doors.Length; i++) {
			HingeJoint doorJoint = doors[i].gameObject.GetComponent<HingeJoint>();
			if (doorJoint) {
				Destroy(doorJoint);
				Vector3 random = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
				doors[i].gameObject.rigidbody.AddTorque(random.normalized * doors[i].gameObject.rigidbody.mass * 0.5f, ForceMode.Impulse);
			}
		}

		Singleton.timeControl.RunBulletTime(2.5f, 0.05f, 0.25f, 0.25f);
	}

	/// <summary>
	/// Nulling the prefab makes the smoke one-shot; without an FxEngineSmoke child the prefab is
	/// kept, so later calls try again.
	/// </summary>
	private void ShowEngineSmoke()
	{
		if (fxEngineSmokePrefab) {
			GameObject engineSmoke = Util.FindChildInHierarchy(gameObject, "FxEngineSmoke");
			if (engineSmoke) {
				GameObject fxEngineSmoke = Instantiate(fxEngineSmokePrefab, engineSmoke.transform.position, engineSmoke.transform.rotation) as GameObject;
				fxEngineSmoke.transform.parent = engineSmoke.transform;
				fxEngineSmokePrefab = null;
			}
		}
	}

	/// <summary>
	/// A hit on a wheel or window damages only that part and zeroes the body damage. Doors are
	/// matched through the hit object's parent: an intact lock takes the damage and the body still
	/// takes the full amount, while a door with a broken lock absorbs it. Headlights break without
	/// reducing body damage.
	/// </summary>
	private void Damage(HitInfo hitInfo)
	{
		// Wheels
		for (int i = 0; i < wheels.Length; i++) {
			if (hitInfo.hitObject == wheels[i].gameObject) {
				if (wheels[i].hitPoints > 0) {
					DamageWheel(wheels[i], (int)hitInfo.damage);
				}
				hitInfo.damage = 0;
			}
		}

		// Windows
		for (int i = 0; i < windows.Length; i++) {
			if (hitInfo.hitObject == windows[i].unbroken) {
				if (windows[i].hitPoints > 0) {
					DamageWindow(windows[i], (int)hitInfo.damage);
				}
				hitInfo.damage = 0;
			}
		}

		// Doors
		Transform hitTransform = hitInfo.hitObject ? hitInfo.hitObject.transform.parent : null;
		for (int i = 0; i < doors.Length; i++) {
			if (hitTransform && (hitTransform.gameObject == doors[i].gameObject)) {
				if (doors[i].lockHitPoints > 0) {
					DamageDoor(doors[i], (int)hitInfo.damage);
				} else {
					hitInfo.damage = 0;
				}
			}
		}

		// Headlights
		for (int i = 0; i < headlights.Length; i++) {
			if (hitInfo.hitObject == headlights[i]) {
				DamageHeadlight(headlights[i], int.MaxValue);
			}
		}

		// Body
		hitInfo.actualDamage = Mathf.Min(_hitPoints, hitInfo.damage);
		_hitPoints -= hitInfo.actualDamage;

		// Fire
		if (_hitPoints < maxHitPoints * 2 / 3) {
			ShowEngineSmoke();
		}

		// Without a destroyed model the body never drops below 1, so this car cannot explode.
		if (destroyedModel == null) {
			_hitPoints = Mathf.Max(_hitPoints, 1);
		}
		if (_hitPoints <= 0 && fxExplosionPrefab) {
			Explode(hitInfo);
		}
	}

	/// <summary>
	/// Any explosion breaks all windows and headlights. Doors and wheels take damage scaled by k,
	/// which is 1 at the epicentre and 0 at or beyond the radius; at radius 10 and distance 4, k =
	/// 0.6, so 50 damage becomes 30. Each part also receives the momentum as an impulse, and the
	/// body takes the full, unscaled damage.
	/// </summary>
	private void Damage(ExplosionInfo explosionInfo)
	{
		// Windows
		for (int i = 0; i < windows.Length; i++) {
			if (windows[i].hitPoints > 0) {
				DamageWindow(windows[i], windows[i].hitPoints);
			}
		}

		// Headlights
		for (int i = 0; i < headlights.Length; i++) {
			if (headlights[i]) {
				DamageHeadlight(headlights[i], int.MaxValue);
			}
		}

		// Doors
		for (int i = 0; i < doors.Length; i++) {
			float d = (doors[i].gameObject.transform.position - explosionInfo.epicenter).magnitude;
			float k = 1f - Mathf.Clamp01(d / explosionInfo.radius);

			if (doors[i].lockHitPoints > 0) {
				DamageDoor(doors[i], (int)(explosionInfo.damage * k));
			}
			doors[i].gameObject.rigidbody.AddForce(explosionInfo.momentum, ForceMode.Impulse);
		}

		// Wheels
		for (int i = 0; i < wheels.Length; i++) {
			float d = (wheels[i].gameObject.transform.position - explosionInfo.epicenter).magnitude;
			float k = 1f - Mathf.Clamp01(d / explosionInfo.radius);

			if (wheels[i].hitPoints > 0) {
				DamageWheel(wheels[i], (int)(explosionInfo.damage * k));
			}
			wheels[i].gameObject.rigidbody.AddForce(explosionInfo.momentum, ForceMode.Impulse);
		}

		// Body
		explosionInfo.actualDamage = Mathf.Min(_hitPoints, explosionInfo.damage);
		_hitPoints -= explosionInfo.actualDamage;

		// Fire
		if (_hitPoints < maxHitPoints * 2 / 3) {
			ShowEngineSmoke();
		}

		if (destroyedModel == null) {
			_hitPoints = Mathf.Max(_hitPoints, 1);
		}
		if (_hitPoints <= 0 && fxExplosionPrefab) {
			Explode(explosionInfo);
		}
	}

	/// <summary>
	/// Ignored until the base reports initialized; other damage types skip the local handling but
	/// still reach the base.
	/// </summary>
	public override void OnDamage(DamageInfo damageInfo)
	{
		if (!isInitialized) {
			return;
		}

		if (damageInfo is HitInfo) {
			Damage(damageInfo as HitInfo);
		} else if (damageInfo is ExplosionInfo) {
			Damage(damageInfo as ExplosionInfo);
		}

		base.OnDamage(damageInfo);
	}

	public override bool IsDestroyed()
	{
		return _isExploded;
	}

	/// <summary>
	/// Scales only the part hit points, truncating; 7 × 0.5 gives 3. Body hit points are not
	/// touched here.
	/// </summary>
	public override void RestructureHitPoints(float ratio)
	{
		// Doors
		foreach (Door door in doors) {
			door.lockHitPoints = (int)(door.lockHitPoints * ratio);
		}

		// Windows
		foreach (Window window in windows) {
			window.hitPoints = (int)(window.hitPoints * ratio);
		}

		// Wheels
		foreach (Wheel wheel in wheels) {
			wheel.hitPoints = (int)(wheel.hitPoints * ratio);
		}
	}

	/// <summary>
	/// Draws a wire cube around the car's bounds, enlarged by the blast margin, when the object is
	/// selected in the editor.
	/// </summary>
	public override void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Bounds extent = this.GetBounds();
		Gizmos.DrawWireCube(extent.center, extent.extents + Vector3.one * explosionNeigborehoodZone);
	}
}
