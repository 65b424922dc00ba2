/*
 * Persistent app-wide hub created in two phases. CreatePart1 builds the "$Singleton" object,
 * initialises sound, server time and daily bonus, and adds core components ending with Data.Init.
 * CreatePart2 uses that instance to add player, shop and tutorial components, call Data.PostInit,
 * attach the object cache and UI root, set up the FPS counter and log analytics. Static accessors
 * go through inst, which creates everything on first use if no instance exists. OnDestroy clears
 * both phase flags so creation can run again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zenmetor.SoundManager;
using Zenmetor.Diagnostics;
using Zenmetor.Localization;
using UnityEngine;

// game singleton
public class Singleton : MonoBehaviour
{
    /// <summary>
    /// Reset and reported by the debug line that PreLoad registers.
    /// </summary>
    private int exceptions = 0;
    private int errors = 0;
    private int warnings = 0;

    /// <summary>
    /// Static, so it is shared by any instance.
    /// </summary>
    private static OnScreenLog log;

    // components

    private TimeControl _time = null;
    private GameObjectsCache _gameObjectsCache = null;
	private NUI _nui = null;
    private Loader _loader = null;
    private AppGame _game = null;
    private Settings _settings = null;
    private CloudStorageManager _cloudStorage = null;
    private QualitySetter _quality = null;
    private Const _const = null;
    private Visual _visual = null;
    private PlayerInfo _playerInfo = null;
    private ShopData _shopData = null;
    private Data _data = null;
    private Statistics _statistics = null;
	private Events _events = null;
    private Tutorial _tutorial = null;
    private SideTutorial _sideTutorial = null;
    private FpsCounter _fpsCounter = null;
    private PerformanceMeter _perfMeter = null;
    private LoadingTipsManager _loadingTips = null;
    private GameCenterManager _gameCenter = null;

    /// <summary>
    /// Set in OnDestroy and never reset in this class.
    /// </summary>
    public static bool WasDestroyed = false;

    private static Singleton instance = null;

    public static bool Exists()
    {
        return instance != null;
    }

    void Awake()
	{
		// When CreatePart1 adds this component, Awake runs before instance is assigned, so the
		// first Singleton survives; DontDestroyOnLoad is called either way and keeps the object
		// across scene loads.
		if (instance != null) Destroy(this); DontDestroyOnLoad(this);
	}

    private static void Create()
    {
        // Create warns and returns only when both an instance and phase two exist; otherwise each
        // phase runs, and the flags make a finished phase return at once.
        if (instance && _part2Created)
        {
            Debug.LogWarning("singleton already created");
            return;
        }
        CreatePart1();
        CreatePart2();
    }

    static bool _part1Created = false;
    static bool _part2Created = false;

    /// <summary>
    /// Must run before CreatePart2, which reads instance.gameObject and calls PostInit on the Data
    /// component created here.
    /// </summary>
    public static void CreatePart1()
    {
        if (_part1Created) {
            return;
        }
        // Set before any work, so a failure part way through is not retried by a later call.
        _part1Created = true;

        GameObject _instance = new GameObject(typeof(Singleton).Name);
        _instance.name = ("$" + typeof(Singleton).Name);

        instance = _instance.AddComponent<Singleton>();

        if(SoundManager.Instance == null)
        {
            SoundManager.Init();
        }
        
        // initialize ServerTime
        ServerTime.Init(true);

        DailyBonus.Init();

        // add initial object components
        instance._time  = _instance.AddComponent<TimeControl>();
        instance._loader = _instance.AddComponent<Loader>();
        instance._events = _instance.AddComponent<Events>();
        instance._game = _instance.AddComponent<AppGame>();
        instance._settings = _instance.AddComponent<Settings>();
        instance._cloudStorage = _instance.AddComponent<CloudStorageManager>();
        instance._quality = _instance.AddComponent<QualitySetter>();
        instance._const = _instance.AddComponent<Const>();
        instance._visual = _instance.AddComponent<Visual>();

        instance._perfMeter = _instance.AddComponent<PerformanceMeter>();

        instance._statistics = _instance.AddComponent<Statistics>();

        instance._data = _instance.AddComponent<Data>();
        instance._data.Init();
    }

    public static void CreatePart2()
    {
        if (_part2Created) {
            return;
        }
        _part2Created = true;

        // Throws NullReferenceException if CreatePart1 has not run.
        var _instance = instance.gameObject;

        instance._gameCenter = _instance.AddComponent<GameCenterManager>();

        instance._loadingTips = _instance.AddComponent<LoadingTipsManager>();

        instance._playerInfo = _instance.AddComponent<PlayerInfo>();
        instance._playerInfo.statistics.SaveStartGameTime();

        instance._shopData = _instance.AddComponent<ShopData>();

        // Runs after PlayerInfo and ShopData are added and before the tutorials are initialised.
        instance._data.PostInit();

        instance._tutorial = _instance.AddComponent<Tutorial>();
        instance._tutorial.Init();

        instance._sideTutorial = _instance.AddComponent<SideTutorial>();
        instance._sideTutorial.Init();

        // add world root last

        var cacheGo = new GameObject("GameObjectsCache");
        cacheGo.transform.parent = _instance.transform;
        // The cache lives on a child object, so it is destroyed together with the singleton.
        instance._gameObjectsCache = cacheGo.AddComponent<GameObjectsCache>();

        var uiGo = GameObject.Instantiate(Resources.Load("UIRoot")) as GameObject;
        uiGo.transform.parent = _instance.transform;

        uiGo.transform.localPosition = new Vector3(0.0f, 1000.0f, 0.0F);

        // remove clone postfix so the lookup does not fail
        uiGo.RemoveClonePostfix();
        instance._nui = uiGo.GetComponent<NUI>();

        instance._fpsCounter = uiGo.AddComponent<FpsCounter>();
        instance._fpsCounter.updateInterval = 0.5f;
        instance._fpsCounter.debugInfoOffsetX = 50.0f;
        instance._fpsCounter.debugInfoOffsetY = 60.0f;
        FontSetter.ResetCurrentFont();

        // Check for device rooting
        bool isDeviceRooted = Integrity.IsJailbroken();
        isDeviceRooted = AJavaTools.DeviceInfo.IsDeviceRooted();

        // Only the value from DeviceInfo.IsDeviceRooted reaches analytics.
        GameAnalytics.LogAppStart(isDeviceRooted);
        GameAnalytics.LogSessionStart();
    }

    /// <summary>
    /// Resetting the flags lets Create rebuild everything after destruction; because the destroyed
    /// instance then compares equal to null, Exists returns false and inst triggers creation again.
    /// </summary>
    void OnDestroy()
    {
        _part1Created = false;
        _part2Created = false;
        WasDestroyed = true;
    }

    public static void MakeSureItExists()
    {
        if(!Exists())
        {
            Singleton.Create();
        }
    }

    /// <summary>
    /// Creates the singleton on first access, so every accessor below can be read before explicit
    /// setup; fields added in phase two stay null if only phase one has run.
    /// </summary>
    public static Singleton inst { get { MakeSureItExists();  return instance; } }

    public static TimeControl timeControl { get { return inst._time; } }
    public static Loader loader { get { return inst._loader; } }
    public static AppGame game { get { return inst._game; } }
    public static Settings settings { get { return inst._settings; } }
    public static CloudStorageManager cloudStorage { get { return inst._cloudStorage; } }
    public static QualitySetter quality { get { return inst._quality; } }
    public static NUI nui { get { return inst._nui; } }
    public static GameObjectsCache cache { get { return inst._gameObjectsCache; } }
    public static Visual visual { get { return inst._visual; } }
    public static PlayerInfo playerInfo { get { return inst._playerInfo; } }
    public static ShopData shopData { get { return inst._shopData; } }
    public static Data data { get { return inst._data; } }
    public static Statistics statistics { get { return inst._statistics; } }
    public static Tutorial tutorial { get { return inst._tutorial; } }
    public static Events events { get{ return inst._events; } }
    public static FpsCounter fpsCounter { get { return inst._fpsCounter; } }
    public static LoadingTipsManager loadingTips { get { return inst._loadingTips; } }
    public static GameCenterManager gameCenter { get { return inst._gameCenter; } }

    public static void GC()
    {
        inst.StartGC(null);
    }

    public static void GC(GCCompletedDelegate onGCCompleted)
    {
       inst.StartGC(onGCCompleted);
    }

    private void StartGC(GCCompletedDelegate onGCCompleted)
    {
        StartCoroutine(ProcessGarbageCollection(onGCCompleted));
    }

    /// <summary>
    /// Waits for Resources.UnloadUnusedAssets to finish, then forces a managed collection and waits
    /// for finalizers before invoking the optional callback.
    /// </summary>
    private IEnumerator ProcessGarbageCollection(GCCompletedDelegate onGCCompleted)
    {
        AsyncOperation async = Resources.UnloadUnusedAssets();

        yield return async;

        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();

        if (onGCCompleted != null)
        {
            onGCCompleted();
        }
    }

    public delegate void GCCompletedDelegate();

    public static void InitAssetMapping()
    {
        Strings.Locale = Strings.Locale;

        FontSetter.ResetCurrentFont();
    }

    /// <summary>
    /// Uses _fpsCounter, so it needs CreatePart2 to have run; each call resets the counters and
    /// appends another debug line to the counter.
    /// </summary>
    public void PreLoad()
    {
        exceptions = 0;
        errors = 0;
        warnings = 0;
        _fpsCounter.debugInfo += () => {
            if(exceptions+errors+warnings == 0)
                return "all ok";
            else
                return String.Format("exceptions: {0}, errors: {1}, warnings: {2}", exceptions, errors, warnings);
        };
    }
}
