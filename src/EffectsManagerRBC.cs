/*
 * Spawns and recycles hit, shot and shell effects, plus hit sounds and pooled bullet-hole decals
 * and projector-based muzzle lights, and removes physics debris. Awake fills the sound, decal and
 * light pools, lays out a fixed ring of decal slots, and subscribes to frame-rate events. Callers
 * drive it through OnShot, OnHit, ShowDynamicLightFlash, HideDecals and Kill. Update fades active
 * muzzle lights along an intensity curve, returns finished lights to their pool, and runs the
 * per-body callbacks queued by Kill, destroying each body once it sleeps. A BoxCollider trigger is
 * resized below the loaded scene once loading ends, and it destroys anything that falls into it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.SoundManager;
using Zenmetor;

public class EffectsManagerRBC : MonoBehaviour
{
	/// <summary>
	/// Maps camera distance to a particle scale: scale blends linearly from minScale at minDistance
	/// to maxScale at maxDistance, clamped at both ends.
	/// </summary>
	[Serializable]
	public class ScaleByDistance
	{
		public bool enabled;
		public float minDistance;
		public float minScale = 1;
		public float maxDistance = 1;
		public float maxScale = 2;
	}

	/// <summary>
	/// Particle burst played on a bullet hit for one surface material.
	/// </summary>
	[Serializable]
	public class EmissionByMaterial
	{
		public ParticleSystem emitter;
		public int numParticles;
	}

	/// <summary>
	/// Decal settings for one surface material; decalSize is the world scale given to AddDecal.
	/// </summary>
	[Serializable]
	public class DecalByMaterial
	{
		public GameObject[] decalPrefab;
		public bool randomOrientation;
		public bool useLightProbes;
		public float decalSize = 0.1f;
	}


	/// <summary>
	/// Hit sound, particles, decals and ricochet settings for one surface; the ricochet chance
	/// blends from ricochetProbability0 at incidenceAngle0 to ricochetProbability1 at
	/// incidenceAngle1 (degrees).
	/// </summary>
	[Serializable]
	public class EffectByMaterial
	{
		public PhysicMaterial material;
		public string hitSound;
		public EmissionByMaterial[] emitters;
		public DecalByMaterial decals;
		public float ricochetProbability0;
		public float incidenceAngle0 = 45;
		public float incidenceAngle1 = 90;
		public float ricochetProbability1 = 1;
	}

	/// <summary>
	/// Shell-ejection emitter chosen in OnShot by cartridge type.
	/// </summary>
	[Serializable]
	public class EffectByCartridgeType
	{
		public WeaponData.CartridgeType cartridgeType;
		public ParticleSystem emitter;
	}

	/// <summary>
	/// Hit effect keyed by ammo type; when it matches in OnHit, it plays instead of the material
	/// effect unless a character was hit.
	/// </summary>
	[Serializable]
	public class EffectByAmmoType
	{
		public WeaponData.AmmoType ammoType;
		public string hitSound;
		public ParticleSystem emitter;
		public int numParticles;
		public GameObject actionPrefab;
	}

	/// <summary>
	/// Hit sounds keyed by sound name, filled in Awake or lazily in PlayCachedSound and disposed in
	/// OnDestroy.
	/// </summary>
	private class SoundCache : Dictionary<string, ISoundEffect> {}

	/// <summary>
	/// Per-prefab pool of hidden decal instances parented under _decalsCasheGroup.
	/// </summary>
	private class DecalCache : Dictionary<GameObject, List<GameObject>> {}

	/// <summary>
	/// One active muzzle light: prefab is its pool key, time advances along
	/// muzzleFireLightIntensityCurve at a per-light random timeScale, and sourceObject limits each
	/// shooter to one light.
	/// </summary>
	private class MuzzleFireLight
	{
		public GameObject prefab;
		public GameObject gameObject;
		public Projector projector;
		public GameObject sourceObject;
		public float time;
		public float timeScale;
	}

	private class MuzzleFireLights : List<MuzzleFireLight> {}

	/// <summary>
	/// Per-prefab pool of inactive light instances, each with its own copy of its projector
	/// material.
	/// </summary>
	private class MuzzleFireLightCache : Dictionary<GameObject, List<GameObject>> {}

	private SoundCache _soundCache = new SoundCache();
	
	private DecalCache _decalsCache = new DecalCache();

	private MuzzleFireLights _muzzleFireLights = new MuzzleFireLights();

	private MuzzleFireLightCache _muzzleFireLightCache = new MuzzleFireLightCache();

	public ScaleByDistance scaleByDistance;

	public EffectByCartridgeType[] effectByCartridgeType;

	public EffectByAmmoType[] effectByAmmoType;

	public EffectByMaterial[] effectByMaterial;

	public PhysicMaterial robotCharacterMaterial;

	public PhysicMaterial humanCharacterMaterial;

	public ParticleSystem enemyASRMuzzleFlash;

	public ParticleSystem enemyMGMuzzleFlash;

	public ParticleSystem enemyShotgunMuzzleFlash;

	public ParticleSystem firearmMuzzleFlash;
	
	public ParticleSystem firearmMuzzleFlare;

	public ParticleSystem plasmaMuzzleFlash;

	public ParticleSystem plasmaMuzzleFlare;

	public ParticleSystem electroShock;

	public ParticleSystem robotDismemberment;

	public GameObject dynamicSpotLight;

	public GameObject dynamicPointLightFPP;

	public GameObject dynamicPointLightCPP;

	public GameObject dynamicPointLightPV;

	public AnimationCurve muzzleFireLightIntensityCurve;

	/// <summary>
	/// Size of the decal ring; once it is full, each new decal recycles the oldest slot.
	/// </summary>
	public int decalLimit = 256;
	
	/// <summary>
	/// Maximum number of muzzle lights shown at once; further flashes are dropped.
	/// </summary>
	public int muzzleFireLightLimit = 3;
	
	private Transform _decalsCasheGroup;
	
	private Decal[] _decals;

	/// <summary>
	/// Scratch list for HideDecals; each recursion level works only on entries past the count it
	/// found on entry.
	/// </summary>
	private List<int> _decalIndexBuffer = new List<int>();
	
	/// <summary>
	/// Next ring slot AddDecal writes to; wraps to 0 at decalLimit.
	/// </summary>
	private int _nextDecalIndex;

	private bool _addDecalExLock;

	/// <summary>
	/// 0, 1 or 2, set by the frame-rate events and read through GetQualityLevel.
	/// </summary>
	private int _qualityLevel;

	private bool _killBoxBoundsCalculated;

	/// <summary>
	/// Bodies queued by Kill with a per-frame callback; Update destroys a body once it sleeps, and
	/// OnTriggerEnter drops it if it falls into the kill box.
	/// </summary>
	private List<KeyValuePair<Rigidbody, Action<Rigidbody>>> _deathRow = new List<KeyValuePair<Rigidbody, Action<Rigidbody>>>();

	void Awake()
	{
		// Sounds are only preloaded when both quality flags are on; otherwise PlayCachedSound
		// loads them on first use, and OnHit, which only reads the cache, plays none.
		if (Singleton.quality.HitSoundsOnScene && Singleton.quality.PrecacheSoundEffects)
		{
			foreach (EffectByMaterial effect in effectByMaterial)
			{
				if (!_soundCache.ContainsKey(effect.hitSound))
				{
					ISoundEffect hitSound = SoundManager.Instance.GetEffect(effect.hitSound);
					if (hitSound != null)
					{
						_soundCache.Add(effect.hitSound, hitSound);
					}
				}
			}

			foreach (EffectByAmmoType effect in effectByAmmoType)
			{
				if (effect.hitSound != string.Empty && !_soundCache.ContainsKey(effect.hitSound))
				{
					ISoundEffect hitSound = SoundManager.Instance.GetEffect(effect.hitSound);
					if (hitSound != null)
					{
						_soundCache.Add(effect.hitSound, hitSound);
					}
				}
			}
		}

		// Pre-warms one instance of each muzzle light prefab: each is created and at once returned
		// to the pool, inactive.
		if (Singleton.quality.MuzzleFireLightEnabled)
		{
			CacheDynamicLight(dynamicPointLightFPP, CreateDynamicLight(dynamicPointLightFPP));
			CacheDynamicLight(dynamicPointLightCPP, CreateDynamicLight(dynamicPointLightCPP));
			CacheDynamicLight(dynamicPointLightPV, CreateDynamicLight(dynamicPointLightPV));
		}
		
		_decalsCasheGroup = new GameObject("_DecalsCache").transform;
		_decalsCasheGroup.parent = transform;

		// Decal is a struct, so every slot exists at once and starts empty; gameObject null marks
		// a free slot.
		_decals = new Decal[decalLimit];
		
		for (int i = 0; i < decalLimit; i++)
		{
			_decals[i].prefab = null;
			_decals[i].gameObject = null;
			_decals[i].exclusive = false;
			_decals[i].scale = 0;
		}

		// Every material decal prefab gets four hidden instances, so GetRandomCachedPrefab and
		// GetDecal can index _decalsCache by these prefabs without a missing key.
		foreach (EffectByMaterial effect in effectByMaterial)
		{
			foreach (GameObject decalPrefab in effect.decals.decalPrefab)
			{
				PrecacheDecals(decalPrefab);
			}
		}

		Singleton.events.onFpsDecreased += OnFpsDecreased;
		Singleton.events.onFpsIncreased += OnFpsIncreased;
	}

	/// <summary>
	/// Places the trigger box under every renderer in the scene: it keeps the scene's x/z extent
	/// and spans y from min.y-20 to min.y-10. Example: scene bottom at y=0 gives center y=-15 and
	/// height 10. Bounds start as a zero box at the origin, so the origin is always included.
	/// </summary>
	private void CalculateKillboxBounds()
	{
		BoxCollider collider = GetComponent<BoxCollider>();
		if (collider)
		{
			Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
			Renderer[] renderers = FindObjectsOfType(typeof(Renderer)) as Renderer[];
			foreach (Renderer renderer in renderers)
			{
				bounds.Encapsulate(renderer.bounds);
			}
			
			Vector3 max = bounds.max;
			Vector3 min = bounds.min;
			max.y = min.y - 10;
			min.y = min.y - 10 - 10;
			
			collider.center = min + 0.5f * (max - min);
			collider.size = max - min;
		}
		// Set even without a BoxCollider, so the renderer scan runs only once.
		_killBoxBoundsCalculated = true;
	}

	void OnDestroy()
	{
		if (Singleton.Exists())
			Singleton.events.onFpsDecreased -= OnFpsDecreased;
		
		if (Singleton.Exists())
			Singleton.events.onFpsIncreased -= OnFpsIncreased;

		// Every cached sound is cast to IDisposable and disposed; each cached effect must
		// implement it.
		foreach (KeyValuePair<string, ISoundEffect> e in _soundCache)
		{
			((IDisposable)e.Value).Dispose();
		}

		StopCoroutine("AddDecalEx");
	}
	
	void Update()
	{
		// Waits for loading to finish so the scan sees the level's renderers.
		if (!_killBoxBoundsCalculated && !Singleton.loader.IsLoading())
			CalculateKillboxBounds();

		if (_muzzleFireLights.Count > 0)
		{
			// Several lights can finish in one frame, but only the last one found is pooled and
			// removed per frame; the rest go on later frames.
			int indexOfShutdown = -1;
			for (int i = 0; i < _muzzleFireLights.Count; i++)
			{
				MuzzleFireLight mfl = _muzzleFireLights[i];
				// Time runs five times faster than real time, scaled by timeScale (0.9 to 1.25).
				// Example: with a curve ending at time 1 and timeScale 1, a light lasts 0.2 s.
				mfl.time += mfl.timeScale * Time.deltaTime * 5;
				mfl.projector.material.SetFloat("_LightIntensity", muzzleFireLightIntensityCurve.Evaluate(mfl.time));
				if (mfl.time > muzzleFireLightIntensityCurve.keys[muzzleFireLightIntensityCurve.length - 1].time)
					indexOfShutdown = i;
			}
			if (indexOfShutdown >= 0)
			{
				CacheDynamicLight(_muzzleFireLights[indexOfShutdown].prefab, _muzzleFireLights[indexOfShutdown].gameObject);
				_muzzleFireLights.RemoveAt(indexOfShutdown);
			}
		}

		// A null or sleeping body marks its entry for removal; only the last such entry is removed
		// per frame, and the rest wait for later frames.
		int count = _deathRow.Count;
		int removeAt = -1;
		for (int i = 0; i < count; i++)
		{
			KeyValuePair<Rigidbody, Action<Rigidbody>> pair = _deathRow[i];
			if (pair.Key != null && !pair.Key.IsSleeping())
			{
				if (pair.Value != null)
					pair.Value(pair.Key);
			}
			else
			{
				removeAt = i;
			}
		}

		if (removeAt != -1)
		{
			KeyValuePair<Rigidbody, Action<Rigidbody>> pair = _deathRow[removeAt];
			if (pair.Key != null)
				Destroy(pair.Key.gameObject);
			_deathRow.RemoveAt(removeAt);
		}
		
	}

	/// <summary>
	/// Anything entering the kill box is destroyed; its body is first dropped from the death row so
	/// Update never sees it again.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		Rigidbody body = Util.FindComponentUpwards<Rigidbody>(other.gameObject);
		for (int i = 0; i < _deathRow.Count; i++)
		{
			if (_deathRow[i].Key == body)
			{
				_deathRow.RemoveAt(i);
				break;
			}
		}

		Destroy(other.gameObject);
	}

	/// <summary>
	/// Randomly tilts a direction by up to angle degrees. An axis built by permuting the vector's
	/// components is spun by a random angle about the direction, and the direction is then rotated
	/// about that axis by a random angle in [-angle, angle].
	/// </summary>
	private Vector3 Spread(Vector3 normal, float angle)
	{
		Vector3 lateral = new Vector3(normal.y, normal.z, normal.x);
		Quaternion quaternion = Quaternion.AngleAxis(UnityEngine.Random.Range(-180, 180), normal);
		Matrix4x4 submatrix = Matrix4x4.TRS(Vector3.zero, quaternion, Vector3.one);
		Vector3 rotationAxis = submatrix.MultiplyVector(lateral);
		quaternion = Quaternion.AngleAxis(UnityEngine.Random.Range(-angle, angle), rotationAxis);
		submatrix = Matrix4x4.TRS(Vector3.zero, quaternion, Vector3.one);
		return submatrix.MultiplyVector(normal);
	}

	/// <summary>
	/// Blend factor t = (distance - minDistance) / (maxDistance - minDistance), clamped to 0..1.
	/// Example with the defaults (0 to 1 m, scale 1 to 2): 0.5 m gives 1.5, and 3 m clamps to 2.
	/// </summary>
	private float GetParticleScale(ref Vector3 position)
	{
		float scale = 1;
		if (scaleByDistance.enabled)
		{
			float distance = (Scene.MainCamera.transform.position - position).magnitude;
			float t = (distance - scaleByDistance.minDistance) / (scaleByDistance.maxDistance - scaleByDistance.minDistance);
			t = Mathf.Clamp(t, 0, 1);
			scale = scaleByDistance.minScale * (1 - t) + scaleByDistance.maxScale * t;
		}
		return scale;
	}

	/// <summary>
	/// The emitter is one shared system, so each call moves and turns it before emitting; forward
	/// points along normal.
	/// </summary>
	private void EmitParticles(ParticleSystem emitter, int numParticles, Vector3 position, Vector3 normal, bool useScaleByDistance)
	{
		emitter.transform.position = position;
		emitter.transform.forward = normal;
		emitter.Emit(numParticles);
	}

	/// <summary>
	/// At or above LiteEffectsFPS a drop leaves the level unchanged.
	/// </summary>
	private void OnFpsDecreased(int fps)
	{
		if(fps < Const.MinEffectsFPS)
		{
			_qualityLevel = 2;
		}
		else if(fps < Const.LiteEffectsFPS)
		{
			_qualityLevel = 1;
		}
	}

	/// <summary>
	/// At or below LiteEffectsFPS a rise leaves the level unchanged.
	/// </summary>
	private void OnFpsIncreased(int fps)
	{
		if(fps > Const.FullEffectsFPS)
		{
			_qualityLevel = 0;
		}
		else if(fps > Const.LiteEffectsFPS)
		{
			_qualityLevel = 1;
		}
	}

	/// <summary>
	/// Adds four hidden instances per call, so a prefab listed under several materials gets four
	/// per listing. They go on the TransparentFX layer until AddDecal moves them to the decal
	/// layer.
	/// </summary>
	private void PrecacheDecals(GameObject prefab)
	{
		if (_decalsCache.ContainsKey(prefab))
		{
			for (int i = 0; i < 4; i++)
			{
				GameObject decal = Instantiate(prefab) as GameObject;
				decal.renderer.enabled = false;
				decal.transform.parent = _decalsCasheGroup;
				decal.layer = Const.LayerTransparentFX;
				_decalsCache[prefab].Add(decal);
			}
		}
		else
		{
			List<GameObject> list = new List<GameObject>();
			for (int i = 0; i < 4; i++)
			{
				GameObject decal = Instantiate(prefab) as GameObject;
				decal.renderer.enabled = false;
				decal.transform.parent = _decalsCasheGroup;
				decal.layer = Const.LayerTransparentFX;
				list.Add(decal);
			}
			_decalsCache.Add(prefab, list);
		}
	}

	/// <summary>
	/// Starts at a random prefab and walks forward cyclically to the first one whose pool is not
	/// empty. If every pool is empty, after prefabs.Length steps it ends back at the starting
	/// prefab, and GetDecal instantiates a new one. Every prefab must already be a key in
	/// _decalsCache.
	/// </summary>
	private GameObject GetRandomCachedPrefab(ref GameObject[] prefabs)
	{
		int lookFor = UnityEngine.Random.Range(0, prefabs.Length);
		int attempts = prefabs.Length;
		while (_decalsCache[prefabs[lookFor]].Count == 0 && attempts > 0)
		{
			lookFor++;
			lookFor = lookFor < prefabs.Length ? lookFor : 0;
			attempts--;
		}

		return prefabs[lookFor];
	}

	/// <summary>
	/// Pops the last pooled instance and shows it; with an empty pool it instantiates a fresh one,
	/// which ReuseDecal later adds to that prefab's pool, so pools grow under load.
	/// </summary>
	private GameObject GetDecal(GameObject prefab)
	{
		List<GameObject> list = _decalsCache[prefab];
		int lastItem = list.Count;
		if (lastItem > 0)
		{
			GameObject decal = list[lastItem - 1];
			list.RemoveAt(lastItem - 1);
			decal.renderer.enabled = true;
			decal.transform.parent = null;
			return decal;
		}
		else
		{
			return Instantiate(prefab) as GameObject;
		}
	}

	/// <summary>
	/// Linear scan of the whole ring; returns -1 when the object is not in a decal slot.
	/// </summary>
	private int GetDecalIndex(GameObject gameObject)
	{
		for (int i = 0; i < decalLimit; i++)
			if (gameObject == _decals[i].gameObject)
				return i;
		return -1;
	}

	/// <summary>
	/// Hides the instance and parks it in its prefab's pool; the slot that referenced it must be
	/// overwritten or cleared by the caller.
	/// </summary>
	private void ReuseDecal(GameObject prefab, GameObject gameObject)
	{
		gameObject.transform.parent = _decalsCasheGroup;
		gameObject.renderer.enabled = false;
		_decalsCache[prefab].Add(gameObject);
	}

	/// <summary>
	/// Writes the decal into the next ring slot, recycling the slot's previous occupant, and
	/// returns the placed instance. Position is pushed 0.01 along the normal so the decal sits just
	/// off the surface.
	/// </summary>
	private GameObject AddDecal(GameObject parent, Vector3 position, Vector3 normal, float scale, bool randomOrientation, bool useLightProbes, GameObject prefab, bool exclusive)
	{
		GameObject gameObject = null;

		position += normal * 0.01f;

		if (_decals[_nextDecalIndex].gameObject)
			ReuseDecal(_decals[_nextDecalIndex].prefab, _decals[_nextDecalIndex].gameObject);

		_decals[_nextDecalIndex].prefab = prefab;
		_decals[_nextDecalIndex].gameObject = GetDecal(prefab);
		_decals[_nextDecalIndex].gameObject.layer = Const.LayerDecal;
		_decals[_nextDecalIndex].gameObject.renderer.useLightProbes = useLightProbes;
		if (useLightProbes == true)
			_decals[_nextDecalIndex].gameObject.renderer.lightProbeAnchor = Scene.MainCamera.transform;
		_decals[_nextDecalIndex].exclusive = exclusive;

		// Builds an orthonormal frame with z along the surface normal, using a component
		// permutation of z as a helper for the two crossed axes.
		Vector3 z = normal;
		Vector3 y = new Vector3(z.y, z.z, z.x);
		Vector3 x = Vector3.Cross(y, z);
		y = Vector3.Cross(z, x);

		// Random orientation mixes x and y with random weights and rebuilds y so the frame stays
		// orthogonal.
		if (randomOrientation)
		{
			x = (x * UnityEngine.Random.Range(-1f, 1f) + y * UnityEngine.Random.Range(-1f, 1f)).normalized;
			y = Vector3.Cross(z, x);
		}

		// Columns are the three axes plus the position (w=1); the rotation is taken from this
		// matrix.
		Vector4 cx = x;
		cx.w = 0;
		Vector4 cy = y;
		cy.w = 0;
		Vector4 cz = z;
		cz.w = 0;
		Vector4 cw = position;
		cw.w = 1;
		
		Matrix4x4 rotation;
		rotation = new Matrix4x4();
		rotation.SetColumn(0, cx);
		rotation.SetColumn(1, cy);
		rotation.SetColumn(2, cz);
		rotation.SetColumn(3, cw);
		
		_decals[_nextDecalIndex].gameObject.transform.position = position;
		_decals[_nextDecalIndex].gameObject.transform.rotation = Util.MatrixToQuaternion(rotation);
		_decals[_nextDecalIndex].gameObject.transform.localScale = Vector3.one * scale;
		// Parenting to the hit object makes the decal follow it, and HideDecals later finds it
		// among that object's children.
		if(parent)
			_decals[_nextDecalIndex].gameObject.transform.parent = parent.transform;
		_decals[_nextDecalIndex].scale = scale;

		gameObject = _decals[_nextDecalIndex].gameObject;

		_nextDecalIndex++;
		if (_nextDecalIndex >= decalLimit)
			_nextDecalIndex = 0;

		return gameObject;
	}

	/// <summary>
	/// Returns false when an exclusive decal lies closer than 0.125 × (scale + its scale). Example:
	/// two decals of size 0.1 collide within 0.025 units.
	/// </summary>
	private bool IsExclusive(Vector3 position, float scale)
	{
		for (int i = 0; i < decalLimit; i++)
			if (_decals[i].exclusive && _decals[i].gameObject)
				if ((_decals[i].gameObject.transform.position - position).magnitude < (scale + _decals[i].scale) * Mathf.Clamp01(0.125f))
					return false;

		return true;
	}

	/// <summary>
	/// Returns the closest of all hits; when nothing is hit, distance stays Infinity, which callers
	/// test as "no hit" before reading other fields.
	/// </summary>
	static RaycastHit RaycastNearest(Vector3 origin, Vector3 dir, float distance, int layerMask)
	{
		RaycastHit res = new RaycastHit();
		res.distance = Mathf.Infinity;

		RaycastHit[] hits = Physics.RaycastAll(origin, dir, distance, layerMask);

		if (hits.Length > 0)
		{
			foreach (RaycastHit hit in hits)
			{
				if (res.distance > hit.distance)
				{
					res = hit;
				}
			}
		}

		return res;
	}

	delegate void AddDecalCallback(GameObject decal);

	/// <summary>
	/// Coroutine that casts a spread ray, then shrinks and shifts a decal until it fits on a flat
	/// surface. It exits early when nothing is hit within maxProjectionDistance, or when exclusize
	/// is set and the spot clashes with an exclusive decal. _addDecalExLock is true while it runs.
	/// </summary>
	private IEnumerator AddDecalEx(Ray ray, GameObject prefab, float spread, float maxProjectionDistance, float maxSize, float minSize,
		bool randomOrientation, bool useLightProbes, bool exclusize, AddDecalCallback callback)
	{
		_addDecalExLock = true;

		ray.direction = Spread(ray.direction, spread);
		RaycastHit hit = RaycastNearest(ray.origin, ray.direction, maxProjectionDistance, Const.MaskObstacles);

		if(hit.distance == Mathf.Infinity || (hit.distance != Mathf.Infinity && exclusize && !IsExclusive(hit.point, maxSize)))
		{
			_addDecalExLock = false;
			yield break;
		}
		
		GameObject parent = hit.collider.gameObject;

		// The fitting raycasts run after a one-frame wait, at end of frame.
		yield return new WaitForEndOfFrame();

		Vector3 dz = hit.normal;
		Vector3 dy = new Vector3(dz.y, dz.z, dz.x);
		Vector3 dx = Vector3.Cross(dy, dz);
		dy = Vector3.Cross(dz, dx);

		// Test center sits 0.01 above the surface, so a flat corner ray hits at a distance of
		// exactly 0.01.
		Vector3 dp = hit.point + dz * 0.01f;

		float DecalSize = maxSize;
		int numIterations = 16;

		int numYields = 8;

		// Although numIterations starts at 16, numYields reaches zero after eight attempts, so at
		// most eight sizes are tried.
		while (numIterations > 0)
		{
			bool test = true;

			float HalfDecalsSize = 0.5f * DecalSize;

			Vector3[] offsets = new Vector3[] 
			{ 
				dx *  HalfDecalsSize + dy *  HalfDecalsSize, 
				dx *  HalfDecalsSize - dy *  HalfDecalsSize, 
				-dx *  HalfDecalsSize + dy *  HalfDecalsSize, 
				-dx *  HalfDecalsSize - dy *  HalfDecalsSize 
			};

			Vector3[] normals = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
			float[] distances = new float[4];

			// Casts down from the four corners of a DecalSize square; a corner that hits nothing
			// within 1 unit fails the test.
			for(int i = 0; i < 4; i++)
			{
				hit = RaycastNearest(dp + offsets[i], -dz, 1, Const.MaskObstacles);
				if(hit.distance == Mathf.Infinity)
				{
					test = false;
				}
				else
				{
					normals[i] = hit.normal;
					distances[i] = hit.distance;
				}
			}

			Vector3 corrector = Vector3.zero;
			for(int i = 0; i < 4; i++)
			{
				// A corner fails if its normal differs from the center normal or its hit distance
				// is not 0.01 (within 0.001), meaning a step, edge or slope; failing corner
				// offsets add into corrector.
				if((normals[i] - dz).magnitude > 0.001f || Mathf.Abs(distances[i] - 0.01f) > 0.001f)
				{
					corrector += offsets[i];
					test = false;
				}
			}

			// On success the 0.01 lift is removed because AddDecal adds it back; the decal is
			// always placed as exclusive, whatever exclusize was.
			if(test)
			{
				dp -= dz * 0.01f;
				GameObject decal = AddDecal(parent, dp, dz, DecalSize, randomOrientation, useLightProbes, prefab, true);
				if(callback != null) callback(decal);
				break;
			}

			// Moves the center away from the failing corners by maxSize/16 and shrinks by 15/16.
			// Example: maxSize 1 gives 0.9375, then 0.879; the loop stops once the size drops
			// below minSize.
			dp += corrector.normalized * maxSize * -0.0625f;
			DecalSize *= 0.9375f;

			numIterations--;

			numYields--;
			if(numYields == 0 || DecalSize < minSize)
			{
				break;
			}
		}

		_addDecalExLock = false;

		yield break;
	}

	public int GetQualityLevel()
	{
		return _qualityLevel;
	}

	public void PlayCachedSound(string soundName, Vector3 point = default(Vector3))
	{
		ISoundEffect hitSound = null;
		if (!_soundCache.TryGetValue(soundName, out hitSound))
		{
			hitSound = SoundManager.Instance.GetEffect(soundName);
			if (hitSound != null)
				_soundCache.Add(soundName, hitSound);
		}
		if (hitSound != null)
			hitSound.Play(point);
	}

	/// <summary>
	/// Matches by friction and bounciness values rather than by reference, so any material with the
	/// same three values matches. Returns the first match, or null.
	/// </summary>
	public EffectByMaterial GetEffectByMaterial(PhysicMaterial hitMaterial)
	{
		for (int i = 0; i < effectByMaterial.Length; i++)
		{
			EffectByMaterial effect = effectByMaterial[i];
			if (effect.material.staticFriction == hitMaterial.staticFriction	&&
				effect.material.dynamicFriction == hitMaterial.dynamicFriction &&
				effect.material.bounciness == hitMaterial.bounciness
			)
				return effect;
		}
		return null;
	}

	/// <summary>
	/// Blend factor t = clamp01((|angle| - incidenceAngle0) / (incidenceAngle1 - incidenceAngle0)),
	/// squared. Example with the defaults 45°, 90°, 0 and 1: 67.5° gives t = 0.25, so a 0.25
	/// chance. Unknown materials never ricochet.
	/// </summary>
	public float GetRicochetProbability(Collider collider, float incidenceAngle)
	{
		EffectByMaterial effect = GetEffectByMaterial(collider.material);
		if (effect != null)
		{
			float t = Mathf.Pow(Mathf.Clamp01((Mathf.Abs(incidenceAngle) - effect.incidenceAngle0) / (effect.incidenceAngle1 - effect.incidenceAngle0)), 2);
			return effect.ricochetProbability0 * (1 - t) + effect.ricochetProbability1 * t;
		}
		return 0;
	}

	/// <summary>
	/// Plays the impact for one hit. An ammo-type effect runs first; the material effect runs only
	/// if none matched or a character was hit, and only for bullet damage. Particles and decals are
	/// skipped for ricochets and for points behind the camera, and only hits on non-character
	/// objects get decals.
	/// </summary>
	public void OnHit(Character character, Collider collider, Vector3 point, Vector3 normal, Vector3 vel, bool ricochet, DamageInfo info = null, Weapon weapon = null)
	{
		// Behind the camera means the camera's forward and the direction to the point form an
		// angle of 90° or more.
		bool backSide = Vector3.Dot(Scene.Camera.transform.forward, (point - Scene.Camera.transform.position).normalized) <= 0;

		bool played = false;
		if (info is HitInfo)
		{
			WeaponData.AmmoType ammoType = (info as HitInfo).ammoType;
			foreach (EffectByAmmoType effect in effectByAmmoType)
			{
				if (effect.ammoType == ammoType)
				{
					if (Singleton.quality.HitSoundsOnScene)
					{
						ISoundEffect hitSound = null;
						if (_soundCache.TryGetValue(effect.hitSound, out hitSound))
							hitSound.Play(point);
					}
					if (effect.emitter)
					{
						if (!backSide)
						{
							// An emitter with StopParticleOnDestroyObject needs weapon, since its
							// shockDuration sets the particle lifetime.
							StopParticleOnDestroyObject stodo = effect.emitter.GetComponent<StopParticleOnDestroyObject>();
							if (stodo != null)
							{
								effect.emitter.startLifetime = weapon.shockDuration;
								stodo.Init((info as HitInfo).hitObject, point, normal, weapon.shockDuration, effect.numParticles);
							}
							EmitParticles(effect.emitter, effect.numParticles, point, normal, true);
						}
					}
					played = true;
					break;
				}
			}
		}

		if(!played || character != null)
		{
			if (info != null && info.type == DamageInfo.Type.Bullet)
			{
				PhysicMaterial material = collider.material;
				if (character != null)
				{
					// Character hits ignore the collider's material: players, chickens, drones and
					// robots use robotCharacterMaterial, all others humanCharacterMaterial.
					if(character is Player || character is Chicken || character is Drone || character.IsRobot())
						material = robotCharacterMaterial;
					else
						material = humanCharacterMaterial;
				}

				foreach (EffectByMaterial effect in effectByMaterial)
				{
					if (effect.material.staticFriction == material.staticFriction	&& 
						effect.material.dynamicFriction == material.dynamicFriction &&
						effect.material.bounciness == material.bounciness
					)
					{
						if (Singleton.quality.HitSoundsOnScene)
						{
							// A ricochet sounds only if its speed exceeds 1 (squared speed above
							// 1).
							if(!ricochet || (ricochet && vel.sqrMagnitude > 1))
							{
								ISoundEffect hitSound = null;
								if (_soundCache.TryGetValue(effect.hitSound, out hitSound))
									hitSound.Play(point);
							}
						}
	
						if (!ricochet && !backSide)
						{
							foreach (EmissionByMaterial emission in effect.emitters)
							{
								EmitParticles(emission.emitter, emission.numParticles, point, normal, true);
							}

							if (character == null && Singleton.quality.DecalsOnScene)
							{
								// Decals appear only within DecalLayerCullDistance + 1 of the
								// camera, and only when the material lists at least one prefab.
								if ((Scene.Camera.transform.position - point).magnitude < (Singleton.quality.DecalLayerCullDistance + 1) && effect.decals.decalPrefab != null && effect.decals.decalPrefab.Length > 0)
								{
									bool exclusive = true;
									AddDecal(collider.gameObject, point, normal, effect.decals.decalSize, effect.decals.randomOrientation, effect.decals.useLightProbes,
										GetRandomCachedPrefab(ref effect.decals.decalPrefab), exclusive);
								}
							}
						}

						break;
					}
				}
			}
		}

		// Weapons whose name contains "Cannon" add an explosion effect at the hit point; the
		// callback given to Charge destroys the "Boom" object, and a light flash is added.
		if (weapon && weapon.name.Contains("Cannon"))
		{
			GameObject boomCannon = new GameObject("Boom").MoveTo(point);
			Util.AttachInstantiated(boomCannon, "FxExplosionCannon").AddComponent<MiniScript>().Charge(3, null, null, null, (s) => { Destroy(s.gameObject.GetParent()); });
			ShowDynamicLightFlash(point, Scene.Player.gameObject, Util.ColorFromBytes(205, 136, 106, 255));
		}
			
	}
	
	/// <summary>
	/// Limits each shooter to one active muzzle light.
	/// </summary>
	private bool AlreadyOwnMuzzleLight(GameObject shooter)
	{
		foreach (MuzzleFireLight muzzleFireLight in _muzzleFireLights)
		{
			if (muzzleFireLight.sourceObject == shooter)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Takes the oldest pooled instance and activates it; otherwise instantiates under
	/// "/DynamicLight" and clones the projector material, so per-light color and intensity changes
	/// never touch the shared asset.
	/// </summary>
	private GameObject CreateDynamicLight(GameObject prefab)
	{
		GameObject result = null;
		List<GameObject> cache = null;
		if (_muzzleFireLightCache.TryGetValue(prefab, out cache))
		{
			if (cache.Count > 0)
			{
				result = cache[0];
				cache.RemoveAt(0);
				result.SetActive(true);
			}
		}
		
		if (!result)
		{
			result = Instantiate(prefab) as GameObject;
			result.SetParent(Util.FindOrCreate(gameObject, "/DynamicLight"));
			Projector projector = result.gameObject.GetComponent<Projector>();
			projector.material = Instantiate(projector.material) as Material;
		}

		return result;
	}

	/// <summary>
	/// Deactivates the instance and files it under its prefab, creating the pool list on first use.
	/// </summary>
	private void CacheDynamicLight(GameObject prefab, GameObject instance)
	{
		instance.SetActive(false);
		List<GameObject> cache;
		if (_muzzleFireLightCache.TryGetValue(prefab, out cache))
		{
			cache.Add(instance);
		}
		else
		{
			cache = new List<GameObject>();
			cache.Add(instance);
			_muzzleFireLightCache.Add(prefab, cache);
		}
	}
	
	/// <summary>
	/// Shows a projector light at position for one shooter. It is skipped when lights are disabled,
	/// when the limit is reached, when the shooter already has a light, or when the shader LOD is
	/// not 200, 400 or 600. The player gets a richer prefab at LOD 400 and 600 than other shooters.
	/// </summary>
	public void ShowDynamicLightFlash(Vector3 position, GameObject shooter, Color lightColor)
	{
		if(!Singleton.quality.MuzzleFireLightEnabled)
			return;
		
		if (_muzzleFireLights.Count >= muzzleFireLightLimit)
			return;

		bool FirstPerson = false;
		GameObject dynamicLightPrefab = null;
		if (shooter.GetComponent<Player>())
		{
			FirstPerson = true;
			switch(Shader.globalMaximumLOD)
			{
				case 200:
					dynamicLightPrefab = dynamicPointLightPV;
					break;
				case 400:
					dynamicLightPrefab = dynamicPointLightCPP;
					break;
				case 600:
					dynamicLightPrefab = dynamicPointLightFPP;
					break;
			}
		}
		else
		{
			switch(Shader.globalMaximumLOD)
			{
				case 200:
					dynamicLightPrefab = dynamicPointLightPV;
					break;
				case 400:
					dynamicLightPrefab = dynamicPointLightPV;
					break;
				case 600:
					dynamicLightPrefab = dynamicPointLightCPP;
					break;
			}
		}

		if(!dynamicLightPrefab)
			return;

		// True unless the chosen prefab is the dynamicSpotLight object itself.
		bool usePointLight = dynamicLightPrefab != dynamicSpotLight;

		if (AlreadyOwnMuzzleLight(shooter))
			return;

		MuzzleFireLight muzzleFireLight = new MuzzleFireLight();
		muzzleFireLight.prefab = dynamicLightPrefab; 
		muzzleFireLight.gameObject = CreateDynamicLight(dynamicLightPrefab);
		muzzleFireLight.projector = muzzleFireLight.gameObject.GetComponent<Projector>();
		muzzleFireLight.projector.material.SetColor("_LightColor", lightColor);

		if (usePointLight)
		{
			muzzleFireLight.gameObject.transform.forward = Vector3.down;
			
			Vector3 muzzleDirectionOffset = Vector3.zero;
			// For the player, the light moves one unit along the shooter's right axis toward the
			// side the camera is on, ignoring height.
			if (FirstPerson)
			{
				muzzleDirectionOffset = Scene.Camera.camera.transform.position - shooter.transform.position;
				muzzleDirectionOffset.y = 0;
				muzzleDirectionOffset.Normalize();
				muzzleDirectionOffset = shooter.transform.right * Vector3.Dot(shooter.transform.right, muzzleDirectionOffset);
				muzzleDirectionOffset.Normalize();
			}

			Vector3 originPosition = position + muzzleDirectionOffset * 1;
			muzzleFireLight.projector.material.SetVector("_LightPosAndRange", new Vector4(originPosition.x, originPosition.y, originPosition.z, muzzleFireLight.projector.farClipPlane));
			
			// The farthest hit below the origin is the lowest surface; the projector is raised
			// 0.95 × farClipPlane above it so its range reaches down to that surface. With no hit
			// it stays at the origin.
			RaycastHit[] nearestPointHits = Physics.RaycastAll(originPosition, Vector3.down, muzzleFireLight.projector.farClipPlane, Const.MaskObstacles);
			Vector3 projectorOrigin = originPosition;
			if (nearestPointHits.Length > 0)
			{
				foreach (RaycastHit hit in nearestPointHits)
				{
					if ((hit.point - originPosition).magnitude > (projectorOrigin - originPosition).magnitude)
						projectorOrigin = hit.point;
				}
				projectorOrigin += Vector3.up * muzzleFireLight.projector.farClipPlane * 0.95f;
			}
			muzzleFireLight.gameObject.transform.position = projectorOrigin;
		}
		else
		{
			// Spot-style light: placed at the muzzle and aimed halfway between the camera
			// direction and straight down.
			muzzleFireLight.gameObject.transform.position = position;
			muzzleFireLight.gameObject.transform.forward =
				((Scene.Camera.camera.transform.position - position).normalized +
				Vector3.down).normalized;
			
			muzzleFireLight.projector.material.SetVector("_LightDir", muzzleFireLight.gameObject.transform.forward);
		}
		
		muzzleFireLight.sourceObject = shooter;
		muzzleFireLight.time = 0;
		muzzleFireLight.timeScale = UnityEngine.Random.Range(0.9f, 1.25f);
		_muzzleFireLights.Add(muzzleFireLight);
	}

	/// <summary>
	/// Emits the muzzle flash and flare, a light flash and one ejected shell. The player's effects
	/// are chosen by ammo type, where Electric gets a flare only; other shooters' are chosen by
	/// cartridge type.
	/// </summary>
	public void OnShot(Vector3 position, Vector3 normal, Character shooter, WeaponData.CartridgeType cartridgeType, WeaponData.AmmoType ammoType)
	{
		if (shooter is Player)
		{
			switch(ammoType)
			{
				case WeaponData.AmmoType.Electric:
					if(Singleton.quality.MuzzleFireFlaresEnabled)
						EmitParticles(plasmaMuzzleFlare, 1, position, normal, false);
					break;
				case WeaponData.AmmoType.Plasma:
					EmitParticles(plasmaMuzzleFlash, 1, position, normal, false);
					if(Singleton.quality.MuzzleFireFlaresEnabled)
						EmitParticles(plasmaMuzzleFlare, 1, position, normal, false);
					break;
				default:
					EmitParticles(firearmMuzzleFlash, 1, position, normal, false);
					if(Singleton.quality.MuzzleFireFlaresEnabled)
						EmitParticles(firearmMuzzleFlare, 1, position, normal, false);
					break;
			}
		}
		else
		{
			switch(cartridgeType)
			{
				case WeaponData.CartridgeType.AssaultRifleCartridge:
					EmitParticles(enemyASRMuzzleFlash, 1, position, normal, false);
					break;
				case WeaponData.CartridgeType.SniperRifleCartridge:
				case WeaponData.CartridgeType.MGCartridge:
					EmitParticles(enemyMGMuzzleFlash, 1, position, normal, false);
					break;
				case WeaponData.CartridgeType.ShotgunShell:
					EmitParticles(enemyShotgunMuzzleFlash, 1, position, normal, false);
					break;
				default:
					EmitParticles(firearmMuzzleFlash, 1, position, normal, false);
					break;
			}
			
			if(Singleton.quality.MuzzleFireFlaresEnabled)
				EmitParticles(firearmMuzzleFlare, 1, position, normal, false);
		}

		switch (ammoType)
		{
			case WeaponData.AmmoType.Electric:
			case WeaponData.AmmoType.Plasma:
				ShowDynamicLightFlash(position, shooter.gameObject, Util.ColorFromBytes(85, 89, 224, 255));
				break;
			default:
				ShowDynamicLightFlash(position, shooter.gameObject, Util.ColorFromBytes(205, 136, 106, 255));
				break;
		}

		// Ejection leans between the shooter's right and up axes (25–50% up) with a small random
		// forward tilt of up to 0.2.
		float lateralCoeff = UnityEngine.Random.Range(0.25f, 0.5f);
		float forwardCoeff = UnityEngine.Random.Range(-0.2f, 0.2f);
		Vector3 shellThrowoutDirection = (shooter.transform.right * (1.0f - lateralCoeff) + shooter.transform.up * lateralCoeff + shooter.transform.forward * forwardCoeff).normalized;
		shellThrowoutDirection *= UnityEngine.Random.Range(3.5f, 4.0f);
		if(Singleton.quality.ShellEffectsOnScene)
		{
			// Only the first entry matching the cartridge type emits.
			foreach (EffectByCartridgeType effect in effectByCartridgeType)
			{
				if (effect.cartridgeType == cartridgeType)
				{
					EmitParticles(effect.emitter, 1, position, shellThrowoutDirection.normalized, false);
					break;
				}
			}
		}
	}

	public void OnRobotDismemberment(Vector3 position, Vector3 normal)
	{
		if(robotDismemberment)
			EmitParticles(robotDismemberment, 1, position, normal, false);
	
		PlayCachedSound("robot_spark", position);
	}

	/// <summary>
	/// Returns every decal under parent, at any depth, to its pool. Indices are collected first
	/// because ReuseDecal reparents each decal, which would change the child list being walked.
	/// Recursion only descends into children that are not decals.
	/// </summary>
	public void HideDecals(GameObject parent)
	{
		int childCount = parent.transform.GetChildCount();
		int bufferStart = _decalIndexBuffer.Count;
		for(int i = 0; i < childCount; i++)
		{
			GameObject gameObject = parent.transform.GetChild(i).gameObject;
			int decalIndex = GetDecalIndex(gameObject);
			if(decalIndex >= 0)
				_decalIndexBuffer.Add(decalIndex);
			else
				HideDecals(gameObject);
		}

		for(int j = bufferStart; j < _decalIndexBuffer.Count; j++)
		{
			int index = _decalIndexBuffer[j];
			ReuseDecal(_decals[index].prefab, _decals[index].gameObject);
			_decals[index].prefab = null;
			_decals[index].gameObject = null;
		}
		_decalIndexBuffer.RemoveRange(bufferStart, _decalIndexBuffer.Count - bufferStart);
	}

	
	/// <summary>
	/// Queues the body for Update, which calls callback each frame while the body is awake and
	/// destroys the body's GameObject once it sleeps.
	/// </summary>
	public void Kill(Rigidbody body, Action<Rigidbody> callback)
	{
		_deathRow.Add(new KeyValuePair<Rigidbody, Action<Rigidbody>>(body, callback));
	}

	/// <summary>
	/// Puts the body to sleep after sleepByTime ±0.1 s. Example: 2 gives 1.9–2.1 s, and the
	/// captured timeLeft counts down per frame. From then on Sleep is called each frame until
	/// Update sees the body sleeping and destroys it.
	/// </summary>
	public void Kill(Rigidbody body, float sleepByTime)
	{
		float timeLeft = sleepByTime + UnityEngine.Random.Range(-0.1f, 0.1f);
		Kill(body, (b) => {
			timeLeft -= Time.deltaTime;
			if(timeLeft <= 0)
			{
				b.Sleep();
			}
		});
	}

	/// <summary>
	/// One slot of the decal ring: the prefab that keys its pool, the placed instance (null when
	/// free), whether it blocks nearby exclusive placements, and the scale IsExclusive compares
	/// against.
	/// </summary>
	struct Decal
	{
		public GameObject prefab;
		public GameObject gameObject;
		public bool exclusive;
		public float scale;
	}

}
