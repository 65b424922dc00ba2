/*
 * Per-scene hub that other code reaches through static properties. Awake registers the instance,
 * creates the effects and projectile managers as children and builds the group parents. Start
 * plays music and the ambient loop. Init must run after Awake: it wires the camera, debug overlay,
 * mission, hive and player, then calls Preload. Preload warms the object cache and stacks weapon
 * and color choices per enemy type, which TryGetPrecachedWeapon and TryGetPrecachedColor later
 * pop. Static collections track registered characters and destructibles and raise add and remove
 * events; the Nearby helpers answer physics overlap-sphere queries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;

public class Scene : MonoBehaviourExt
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy. The static accessors below dereference it without a
	/// check, so they throw NullReferenceException while no Scene exists; test Exists() first.
	/// </summary>
	private static Scene instance = null;

	/// <summary>
	/// Start as no-op lambdas so AddRemoveChar can invoke them without a null check; assigning null
	/// instead of removing a handler would make that invocation throw.
	/// </summary>
	public static System.Action<Character> OnCharacterAdded = a => {};
	public static System.Action<Character> OnCharacterRemoved = a => {};

	/// <summary>
	/// Static, so these outlive a single Scene; OnDestroy does not clear them. Only AddRemoveChar
	/// keeps them in step, and List.Add does not reject a character that is added twice.
	/// </summary>
	protected static List<Character> characters = new List<Character>();
	protected static List<Character> enemies = new List<Character>();
	protected static List<Character> friends = new List<Character>();
	protected static List<Hostage> hostages = new List<Hostage>();
	protected static List<Drone> friendDrones = new List<Drone>();

	public static System.Action<Destructible> OnDestructibleAdded = a => {};
	public static System.Action<Destructible> OnDestructibleRemoved = a => {};

	/// <summary>
	/// HashSets, so adding the same destructible twice keeps a single entry, unlike the character
	/// lists.
	/// </summary>
	protected static HashSet<Destructible> destructibles = new HashSet<Destructible>();
	protected static HashSet<Destructible> explosives = new HashSet<Destructible>();

	// game systems
	private Hive _hive = null;
	private EffectsManagerRBC _effectsManager = null;
	private ProjectileManager _projectileManager = null;

	// scene entities
	private Mission _mission = null;
	private MissionScore _score = null;
    private GameCamera _camera = null;
    private Camera _mainCamera = null;
	private GamePostEffects _postEffects = null;

	/// <summary>
	/// Per enemy type, a stack of the choices made in Preload; the TryGetPrecached methods pop
	/// them, last pushed first.
	/// </summary>
	private Dictionary<EnemyData, Stack<WeaponData>> _precachedWeapons = new Dictionary<EnemyData, Stack<WeaponData>>();
	private Dictionary<EnemyData, Stack<ColorData>> _precachedColors = new Dictionary<EnemyData, Stack<ColorData>>();

	private SceneGroups _groups = null;

	/// <summary>
	/// Spawned in Start and kept after the using block disposes the effect handle; stopped and
	/// disposed in OnDestroy.
	/// </summary>
	private Zenmetor.SoundManager.ISoundEffectInstance _iAmbient;

	/// <summary>
	/// Must run before Init, because Init calls _projectileManager.Init on the manager created
	/// here.
	/// </summary>
	void Awake()
	{
        LogTo("Game.Scene");
		instance = this;

		// create core
		_effectsManager = Util.CreateGameObject(Singleton.quality.HitEffectsOnScene ? "EffectsManagerRBC" : "EffectsManagerRBC").GetComponent<EffectsManagerRBC>();
		_effectsManager.transform.parent = transform;
		_projectileManager = Util.CreateGameObject("ProjectileManager").GetComponent<ProjectileManager>();
		_projectileManager.transform.parent = transform;

		// Its constructor creates four new root game objects; they are not parented to this scene.
		_groups = new SceneGroups();

		// disable nui audio listener during gameplay
		Singleton.nui.uiCamera.GetComponent<AudioListener>().enabled = false;
	}

	void Start()
	{
		App.Instance.PlayMusic("BGM_Gameplay2");

		using (var ambient = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("ambient_streets"))
		{
			if (ambient != null)
			{
				_iAmbient = ambient.SpawnInstance();
				_iAmbient.Play();
			}
		}

		// transition is already running
		if (!Tutorial.IsRunning())
		{
			// ShowSceneCC yields break at once, so this coroutine ends on its first step.
			StartCoroutine(ShowSceneCC());
		}
	}



	private void OptimizeSceneForQuality()
	{
	}

	/// <summary>
	/// Sums the spawn counts of each enemy id across all waves, then creates and releases cache
	/// instances for each of its models, picking and storing a weapon and a color per instance so
	/// later spawns can reuse the same picks.
	/// </summary>
	private void Preload()
	{
        var models = new Dictionary<string, int>();
        foreach (var wave in _mission.waves)
        {
            var chars = wave.SpawnWhom();
            foreach (var pair in chars)
            {
                int currentValue = 0;
                // Accumulates across waves: 3 of an id in one wave and 2 in another give a total
                // of 5.
                if (models.TryGetValue(pair.Key, out currentValue))
                {
                    models[pair.Key] = pair.Value + currentValue;
                }
                else
                {
                    models[pair.Key] = pair.Value;
                }
            }
        }

        foreach (var pair in models)
        {
            EnemyData enemyData = null;
            // Ids without an entry in the enemy data are skipped, as are models below that fail to
            // load.
            if (!Singleton.data.enemies.TryGetValue(pair.Key, out enemyData))
            {
                continue;
            }
            var modelIds = Util.HumanListToList(enemyData.models);
            var weaponTypes = Util.HumanListToDict(enemyData.weapons);

            foreach (var modelId in modelIds)
            {
                var model = Resources.Load(modelId) as GameObject;
                if (model == null)
                {
                    continue;
                }
                // Splits the total over the models with integer division plus one: 5 spawns over 2
                // models gives 5/2 = 2, so 3 instances per model. A single model gets the full
                // total of 5.
                var chnceint = pair.Value/modelIds.Count;
                var number =  modelIds.Count > 1 ?  chnceint + 1: pair.Value; 
                Debug.Log("Precaching " +number + " of " + pair.Key+" and modelID "+ modelId);
                for (int x = 0; x < number; x++)
                {
                    var go = GameObjectCache.ForceCreate(model);
                    var character = go.GetComponent<Character>();
                    // Weapons are picked only for Human characters whose enemy data lists weapon
                    // types.
                    if (character is Human && weaponTypes.Count > 0)
                    {
                        WeaponData weaponData = null;
                        // The weighted pick is lowercased and matched first against weapon ids,
                        // then against the type names of tier-0 weapons, and if both fail a random
                        // weapon from all weapon data is used.
                        string weapon = Util.RandomByWeights(weaponTypes).ToLower();
                        var weaponsByType = Singleton.data.weapons.Values.Where(w => w.id.ToLower() == weapon).ToList();
						if (!weaponsByType.Any()) 
							weaponsByType = Singleton.data.weapons.Values.Where(w => w.type.ToString().ToLower() == weapon && w.tier == 0).ToList();
						if (weaponsByType.Any())
						{
	                        weaponData = Util.RandomFrom(weaponsByType);
						}
						if (weaponData == null)
						{
							weaponData = Util.RandomFrom(Singleton.data.weapons.Values.ToList());
						}
	                    // One weapon is pushed per precached instance, so the stack holds as many
	                    // picks as instances created here.
	                    PrecacheWeapon(enemyData, weaponData);
	                    var weaponModel = Resources.Load(weaponData.modelPath) as GameObject;
                        GameObjectCache.PrecacheGameObject(weaponModel, 1);
                    }
                    if (enemyData.colors != string.Empty)
                    {
                        var colorId = Util.RandomByWeights(Util.HumanListToDict(enemyData.colors));
                        var color = Singleton.data.colors[colorId];
                        PrecacheColor(enemyData, color);
                        Resources.Load(color.material);
                    }
                    // Each instance is created and handed back to GameObjectCache.Destroy in the
                    // same iteration; only the cache side effects and the pushed picks remain.
                    GameObjectCache.Destroy(model, go);
                }
            }
        }
	}

	/// <summary>
	/// Creates the stack for an enemy type on first use, then pushes onto it.
	/// </summary>
	private void PrecacheWeapon(EnemyData data, WeaponData weapon)
	{
		Stack<WeaponData> stack = null;
		if (!_precachedWeapons.TryGetValue(data, out stack))
		{
			stack = new Stack<WeaponData>();
			_precachedWeapons[data] = stack;
		}
		stack.Push(weapon);
	}

	private void PrecacheColor(EnemyData data, ColorData color)
	{
		Stack<ColorData> stack = null;
		if (!_precachedColors.TryGetValue(data, out stack))
		{
			stack = new Stack<ColorData>();
			_precachedColors[data] = stack;
		}
		stack.Push(color);
	}

	/// <summary>
	/// Returns null once the stack is empty or was never filled: after 3 pushes, the 4th call
	/// returns null, so callers need their own fallback.
	/// </summary>
	public WeaponData TryGetPrecachedWeapon(EnemyData data)
	{
		Stack<WeaponData> stack = null;
		if (_precachedWeapons.TryGetValue(data, out stack) && stack.Count > 0) return stack.Pop();
		return null;
	}

	public ColorData TryGetPrecachedColor(EnemyData data)
	{
		Stack<ColorData> stack = null;
		if (_precachedColors.TryGetValue(data, out stack) && stack.Count > 0) return stack.Pop();
		return null;
	}

	/// <summary>
	/// Preload runs last, after the mission has been found and initialised, because it reads the
	/// mission's waves.
	/// </summary>
	public void Init()
	{
        _camera = GameCamera.instance;
        _mainCamera = _camera.camera;
        _postEffects = _camera.GetComponent<GamePostEffects>();

		// create scene destroyer
		var sceneScput = new GameObject("Scene Destroyer").AddComponent<MiniScript>();
		// Destroys this scene's game object when the Scene Destroyer raises onDestroy, but only if
		// a Scene is still registered.
		sceneScput.onDestroy += s => {
			if (Exists()) Destroy(gameObject);
		};

		// debug info
		if (Util.BuildTag() != "NOT_TAGGED") {
			Singleton.fpsCounter.debugInfo += () => { return string.Format("build: {0}", Util.BuildTag()); };
		}
		// The lambda is evaluated each time the counter asks for text, so the values are current;
		// the player position shows "-" while no Player is set.
		Singleton.fpsCounter.debugInfo += () => { return
			string.Format ("map: {0}, pos: {1}, tier: {2}, level: {3}\ntime: {4}, spent: {5:0}",
			Application.loadedLevelName,
			Player? Player.transform.position.ToString("0") : "-",
			Singleton.playerInfo.missions.storyTier,
			Singleton.playerInfo.stats.level,
			Util.IsoTime(), Mission.spentTime);
		};

		// find scene entities
		_mission = Util.FindObjectOfType<Mission>();

		// The Hive is always added, but Init is called on it, on the mission and on the score
		// lookup only when a Mission was found.
		_hive = gameObject.AddComponent<Hive>();
		if (_mission)
		{
			_mission.Init();
			_score = Util.FindObjectOfType<MissionScore>();
			_hive.Init();
		}


		// in game systems
		_projectileManager.Init();

		// find player
		Player = Util.FindObjectOfType<Player>();

		OptimizeSceneForQuality();

		Preload();
	}

	/// <summary>
	/// Undoes Awake and Start: stops the ambient loop only while the sound manager still exists,
	/// re-enables the UI audio listener and clears the instance. Static lists and Player are left
	/// as they are.
	/// </summary>
	void OnDestroy()
	{
		if (Zenmetor.SoundManager.SoundManager.Instance != null)
		{
			if (_iAmbient != null)
			{
				_iAmbient.Stop();
				_iAmbient.Dispose();
			}
		}

		if (Singleton.Exists())
		{
			Singleton.visual.DisableColorCorrection(false);
			Singleton.timeControl.StopBulletTime();

			// enable nui audio listener after gameplay
            Singleton.nui.uiCamera.GetComponent<AudioListener>().enabled = true;
		}

		instance = null;
	}

	private IEnumerator ShowSceneCC()
	{
        yield break;
	}

	public static bool Exists() { return instance != null; }

	public static Scene inst { get { return instance; } }

	// subsystems

	public static Hive Hive { get {return instance._hive; } }

	public static EffectsManagerRBC EffectsManager { get {return instance._effectsManager; } }
	public static ProjectileManager ProjectileManager { get {return instance._projectileManager; } }

	// game entities

	public static Mission Mission { get {return instance._mission; } }
	public static MissionScore Score { get {return instance._score; } }
    /// <summary>
    /// Unlike the other accessors, this has its own storage and does not need an instance.
    /// </summary>
    public static Player Player { get; set; }
    public static GameCamera Camera { get {return instance._camera; } }
    public static Camera MainCamera { get {return instance._mainCamera; } }
	public static GamePostEffects PostEffects { get { return instance._postEffects; } }

	// groups

	public static SceneGroups Groups { get { return instance._groups; } }

	/// <summary>
	/// Parent transforms that group runtime objects by kind.
	/// </summary>
	public class SceneGroups
	{
		public Transform Ragdolls;
		public Transform Spawned;
		public Transform Statics;
		public Transform Projectiles;

		public SceneGroups()
		{
			Ragdolls = new GameObject("Ragdolls").transform;
			Spawned = new GameObject("Spawned").transform;
			Statics = new GameObject("Statics").transform;
			Projectiles = new GameObject("Projectiles").transform;
		}
	}

	// characters & cash of some entities

	public static void AddChar(Character character)
	{
		AddRemoveChar (character, true);
	}

	public static void RemoveChar(Character character)
	{
		AddRemoveChar (character, false);
	}

	/// <summary>
	/// On add, the character enters the list before the event fires; on remove, the event fires
	/// before removal, so handlers see it still listed. A character is also placed in enemies or
	/// friends by IsEnemy and IsFriend, and hostages and drones are tracked only when they are
	/// friends.
	/// </summary>
	static void AddRemoveChar(Character character, bool add)
	{
		if (add)
		{
			characters.Add(character);
			OnCharacterAdded(character);
		}
		else
		{
			OnCharacterRemoved(character);
			characters.Remove(character);
		}

		if (character.IsEnemy())
		{
			if (add)
			{
				enemies.Add(character);
			}
			else
			{
				enemies.Remove(character);
			}
		}
		if (character.IsFriend())
		{
			if (add)
			{
				friends.Add(character);
				if (character is Hostage) hostages.Add(character as Hostage);
				if (character is Drone) friendDrones.Add(character as Drone);
			}
			else
			{
				friends.Remove(character);
				if (character is Hostage) hostages.Remove(character as Hostage);
				if (character is Drone) friendDrones.Remove(character as Drone);
			}
		}
	}

    /// <summary>
    /// A character passes when its component is enabled, its object is active in the hierarchy and,
    /// unless excludeDead is false, it is alive.
    /// </summary>
    public static bool FilterChar(Character c, bool excludeDead = true)
    {
        return c.enabled && c.gameObject.activeInHierarchy && (excludeDead ? c.IsAlive() : true);
    }

    /// <summary>
    /// Builds a new filtered list on every call, so Chars, Enemies and Friends allocate each time
    /// they are read; CharsAll, FriendDrones and Hostages return the live, unfiltered collections.
    /// </summary>
    static List<T> FilterChars<T>(List<T> from) where T : Character
    {
        return from.Where(c => FilterChar(c, true)).ToList();
    }

	public static List<Character> Chars { get { return FilterChars(characters); } }
	public static List<Character> CharsAll { get { return characters; } }
    public static List<Character> Enemies { get { return FilterChars(enemies); } }
	/// <summary>
	/// Checks enemies in place and returns at the first live one, without building a list.
	/// </summary>
	public static bool HasAnyAliveEnemy
	{
		get { 
			for (int i = 0; i < enemies.Count; i++) {
				if (FilterChar(enemies[i], true)) return true;
			}
			return false;
		}
	}
	public static List<Character> Friends { get { return FilterChars(friends); } }
	public static List<Drone> FriendDrones { get { return friendDrones; } }
	public static List<Hostage> Hostages { get { return hostages; } }

	public static void AddDestructible(Destructible destructible)
	{
		AddRemoveDestructible (destructible, true);
	}

	public static void RemoveDestructible(Destructible destructible)
	{
		AddRemoveDestructible (destructible, false);
	}

	static void AddRemoveDestructible(Destructible destructible, bool add)
	{
		if (add)
		{
			destructibles.Add(destructible);
			OnDestructibleAdded(destructible);
		}
		else
		{
			OnDestructibleRemoved(destructible);
			destructibles.Remove(destructible);
		}
		
		if (destructible.IsExplosive())
		{
			if (add)
			{
				explosives.Add(destructible);
			}
			else
			{
				explosives.Remove(destructible);
			}
		}
	}

	public static HashSet<Destructible> Destructibles { get { return destructibles; } }
	public static HashSet<Destructible> Explosives { get { return explosives; } }

	// nearby

	public static void FindNearby(Vector3 center, float distance, int layerMask, System.Func<GameObject, bool> action)
	{
		foreach (var collider in Physics.OverlapSphere(center, distance, layerMask))
		{
			if (!action(collider.gameObject)) return;
		}
	}

	public static HashSet<T> Nearby<T>(Vector3 center, float distance, int layerMask) where T : Component
	{
		return Nearby<T>(center, distance, layerMask, false);
	}

	/// <summary>
	/// With upwards set, components are looked up from each hit object up its hierarchy, so several
	/// colliders of one character yield a single entry.
	/// </summary>
	public static HashSet<T> Nearby<T>(Vector3 center, float distance, int layerMask, bool upwards) where T : Component
	{
		var nearby = new HashSet<T>();
		if (!upwards)
		{
			FindNearby(center, distance, layerMask, g => {
				var component = g.GetComponent<T>();
				if (component) nearby.Add(component);
				return true;
			});
		}
		else
		{
			FindNearby(center, distance, layerMask, g => {
				var component = g.FindComponentUpwards<T>();
				if (component && !nearby.Contains(component))
				{
					nearby.Add(component);
				}
				return true;
			});
		}
		return nearby;
	}

	/// <summary>
	/// Returns the component from the first collider that has one, in the order OverlapSphere
	/// reports them, or null if none does.
	/// </summary>
	public static T NearbyAny<T>(Vector3 center, float distance, int layerMask) where T : Component
	{
		T result = null;
		FindNearby(center, distance, layerMask, g => {
			var component = g.GetComponent<T>();
			if (component != null)
			{
				result = component;
				return false;
			}
			return true;
		});
		return result;
	}

	/// <summary>
	/// Searches only the Const.LayerHitable layer and keeps only characters that pass FilterChar.
	/// </summary>
	public static HashSet<C> Nearby<C>(Vector3 center, float distance) where C : Character
	{
		var nearby = new HashSet<C>();
		FindNearby(center, distance, 1 << Const.LayerHitable, g => {
			var component = g.GetComponent<C>();
			if (component && FilterChar(component, true)) nearby.Add(component);
			return true;
		});
		return nearby;
	}

	public static C NearbyAny<C>(Vector3 center, float distance) where C : Character
	{
		C result = null;
		FindNearby(center, distance, 1 << Const.LayerHitable, g => {
			var component = g.GetComponent<C>();
			if (component && FilterChar(component, true))
			{
				result = component;
				return false;
			}
			return true;
		});
		return result;
	}
}
