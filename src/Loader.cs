/*
 * Drives scene changes. LoadLevel sets the loading state and starts loading after a fade, or at
 * once without a fade. StartLoading pauses time and runs SceneLoading. That coroutine opens the
 * loading window, waits until the window is ready, and runs PreLoad to close screens and popups,
 * clear caches and place the $Scene object for game levels. It then loads the level
 * asynchronously, runs PostLoad and raises onLevelLoaded. The level is started later, when the
 * loading window closes or after a short delayed call if there is no window.
 */
using System.Collections;
using System.Collections.Generic;
using Zenmetor.Localization;
using UnityEngine;

public class Loader : MonoBehaviour
{
    [System.NonSerialized]
    public string levelToLoad = null;
    public enum LoaderState { Loading, Ready }
    private LoaderState _state = LoaderState.Ready;
    private System.Action[] _customLoadSteps;

    private LoadingWindow _loadingWindow;

    private AsyncOperation _sceneLoading;

    /// <summary>
    /// Any scene name outside this set counts as a game scene. For example, "Home" is not a game
    /// scene, while any other name is.
    /// </summary>
    static HashSet<string> notGameScenes = new HashSet<string> { "Intro", "Start", "Hud", "Home" };

    public static string currentLevel
    {
        get { return Application.loadedLevelName; }
    }

    public static bool IsGameScene()
    {
        return IsGameScene(currentLevel);
    }

    public static bool IsGameScene(string level)
    {
        return !notGameScenes.Contains(level);
    }

    public event System.Action<string> onLevelLoaded;
    public event System.Action<string> onLevelStarted;

    private void StartLoading()
    {
        // This loading pause is lifted only in StartLevel.
        TimeControl.Pause(true, TimeControl.PauseTypes.Loading);
        enabled = true;
        StartCoroutine(SceneLoading());
    }

    public void PreLoad()
    {
        if (Scene.Exists())
        {
            Scene.Camera.ToggleCamera(false);
        }

        Singleton.nui.CloseCurrentScreen();

        // currentLevel is still the scene being left at this point, so popups are not closed when
        // leaving the Start scene.
        if (currentLevel != "Start")
        {
            Singleton.nui.windowManager.activeWindows.ForEach(delegate(NUIWindow w)
            {
                if (w is NUIPopup)
                {
                    w.Close();
                }
            });
        }

        CleanUp();

        Singleton.data.TryReload();

        if (IsGameScene(levelToLoad))
        {
            Singleton.nui.OpenHudScreen();

            // placing $Scene with Scene component before loading game level
            GameObject scene = new GameObject("$Scene", typeof(Scene));
            DontDestroyOnLoad(scene);
        }

        Singleton.inst.PreLoad();
    }

    private void CleanUp()
    {
        Handheld.ClearShaderCache();

        Util.ResetFind();
        Util.ResetFindChild();

        Singleton.fpsCounter.debugInfo = null;

        Util.ClearCaches();

        TexturesReplacer.Clear();

        Singleton.cache.PerStringCache.Clear();
        Singleton.cache.PerPrefabCache.Clear();
        Singleton.cache.PerResourceCache.Clear();

        GameObjectCache.Reset();

        // The UI element cache is cleared only when the quality settings ask for it.
        if (Singleton.quality.ClearUICacheOnLoading)
        {
            Singleton.nui.elementManager.ClearCache();
        }
    }

    private void DestroyScene()
    {
        if (Util.Find("/$Scene"))
        {
            Destroy(Util.Find("/$Scene"));
        }
    }

    private IEnumerator SceneLoading()
    {
        _loadingWindow = Singleton.nui.OpenLoadingWindow();
        _loadingWindow.Init(levelToLoad);
        _loadingWindow.onLoadingClosed += OnLoadingWindowClosed;

        _loadingWindow.SetProgress(0.05f);
        while (!_loadingWindow.IsReadyToStartLoading())
        {
            yield return new WaitForEndOfFrame();
        }
        // Progress is held at 0.05 both before and after the window becomes ready to load.
        _loadingWindow.SetProgress(0.05f);

        PreLoad();

        _sceneLoading = Application.LoadLevelAsync(levelToLoad);
        while (!_sceneLoading.isDone)
        {
            // Maps the scene's load progress onto 0.2–0.8. For example, a progress of 0.5 shows as
            // 0.5, and a progress of 1 shows as 0.8.
            _loadingWindow.SetProgress(Mathf.Lerp(0.2f, 0.8f, _sceneLoading.progress));
            yield return new WaitForEndOfFrame();
        }

        _loadingWindow.SetProgress(0.8f);
        
        // After the load, IsGameScene reads the new level. A $Scene carried over into a menu scene
        // is removed here.
        if (!IsGameScene())
        {
            DestroyScene();
        }

        // PostLoad waits one more frame after the scene finishes loading.
        yield return new WaitForEndOfFrame();
        
        PostLoad();

        _sceneLoading = null;

        if (onLevelLoaded != null)
        {
            onLevelLoaded(currentLevel);
        }

        _loadingWindow.SimulateTapOnTheScreen();
    }

    public void PostLoad()
    {
        // The custom steps run once, in array order, and are then dropped, so the next load
        // without steps runs none.
        if (_customLoadSteps != null)
        {
            foreach (System.Action customStep in _customLoadSteps)
            {
                customStep();
            }
            _customLoadSteps = null;
        }

        Singleton.GC();

        // Multi-touch is enabled only in game levels, and autosave only outside them.
        Input.multiTouchEnabled = IsGameScene();
        Singleton.playerInfo.autoSaveEnabled = !IsGameScene();

        // On Home, the shop, upgrade and mission screens are each opened and closed so they are
        // created ahead of use. Then either the story screen (after a successful story mission) or
        // the home screen is opened.
        if (Application.loadedLevelName == "Home")
        {
            // open each of the menus, close, then open story/home

            // --- force creation and optimization of shop
            ShopScreen shopScreen = ShopScreen.Open();
            shopScreen.Populate("consumables");
            shopScreen.Close();

            // --- force creation and optimization of upgrades
            UpgradeScreen upgradeScreen = UpgradeScreen.Open();
            upgradeScreen.OpenStatsTree();
            upgradeScreen.Close();

            // --- force creation and optimization of missions
            MissionsScreen missionsScreen = MissionsScreen.Open();
            missionsScreen.Close();

            MissionData lastMission = Singleton.game.lastMission;
            if (lastMission != null && lastMission.IsStory() && Mission.IsSuccess(Singleton.game.lastMissionResult))
            {
                Singleton.nui.OpenStoryScreen(lastMission, false);
            }
            else
            {
                Singleton.nui.OpenHomeScreen();
            }
        }

        if (IsGameScene())
        {
            // The FPS counter is reset one second after a game level loads.
            Invoke("PostLoadDelayed", 1);
        }

        if (Scene.Exists())
        {
            Scene.Camera.ToggleCamera(true);
        }

        levelToLoad = null;

        // Without a loading window, OnLoadingWindowClosed never fires, so the level is started
        // after 0.1s instead.
        if (_loadingWindow == null)
        {
            Invoke("StartLevel", 0.1f);
        }
    }

    void OnLoadingWindowClosed()
    {
        if (_loadingWindow != null)
        {
            _loadingWindow.onLoadingClosed -= OnLoadingWindowClosed;
        }
        StartLevel();
    }

    void StartLevel()
    {
        TimeControl.Pause(false, TimeControl.PauseTypes.Loading);

        // The loader returns to Ready only here, so IsLoading stays true until the level actually
        // starts.
        _state = LoaderState.Ready;

        if (onLevelStarted != null)
        {
            onLevelStarted(currentLevel);
        }
    }

    void PostLoadDelayed()
    {
        Singleton.fpsCounter.Reset();
    }

    public bool IsLoading()
    {
        return _state == LoaderState.Loading;
    }

    public bool IsFading()
    {
        return Singleton.nui.IsFading();
    }

    public bool IsLoadingOrFading()
    {
        return IsFading() || IsLoading();
    }

    /// <summary>
    /// Sets the loader state directly, with no scene loading.
    /// </summary>
    public void SetStateForSimulation(LoaderState state)
    {
        _state = state;
    }

    public void LoadLevel(string level)
    {
        LoadLevel(level, null, true);
    }

    public void LoadLevel(string level, System.Action[] customLoadSteps, bool withFade)
    {
        // A load requested while the fader is fading is dropped without notice, and levelToLoad
        // keeps its previous value.
        if (Singleton.nui.fader.IsFading()) return;

        levelToLoad = level;
        _customLoadSteps = customLoadSteps;
        _state = LoaderState.Loading;

        // The variable gets an empty delegate first, so it is definitely assigned before the real
        // handler captures it to unsubscribe itself.
        System.Action<FaderWindow.State> onFadeComplete = delegate(FaderWindow.State s) { };
        onFadeComplete = delegate(FaderWindow.State s)
        {
            StartLoading();
            Singleton.nui.fader.onFadeComplete -= onFadeComplete;
        };
        Singleton.nui.fader.onFadeComplete += onFadeComplete;

        if (withFade)
        {
            Singleton.nui.fader.FadeIn(0.5f, Color.black);
        }
        else
        {
            // Without a fade, the handler is called directly. It still removes itself from the
            // fader, even though it was added just above.
            onFadeComplete(FaderWindow.State.FadeIn);
        }
    }
}
