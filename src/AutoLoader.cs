/*
 * Bootstraps the persistent App and Singleton in any scene that contains it, then removes itself.
 * If LoadOtherScene is set it hands off to that scene; if the scene started without the loader, it
 * fakes a load of the current scene, finishes any tutorial and completes the load on its first
 * Update.
 */
using UnityEngine;
using System;

using Object = UnityEngine.Object;

public class AutoLoader : MonoBehaviour
{
  private bool simulateLoader = false;

  public string LoadOtherScene = string.Empty;

  void Awake()
  {
    App.Instance.Create();
    Singleton.MakeSureItExists();
    if (enabled && gameObject.activeInHierarchy)
    {
      // A scene named Hud removes its own Hud and UI objects immediately.
      if (Application.loadedLevelName == "Hud")
      {
        Object.DestroyImmediate(Util.Find("/Hud"));
        Object.DestroyImmediate(Util.Find("/UI"));
      }

      if (LoadOtherScene != string.Empty)
      {
        Singleton.loader.LoadLevel(LoadOtherScene);
        Object.DestroyImmediate(gameObject);
      }
      else if (Singleton.loader.levelToLoad == null)
      {
        // A null levelToLoad means the scene was opened directly, so the loader is put into a
        // simulated loading state for the current scene.
        Singleton.loader.SetStateForSimulation(Loader.LoaderState.Loading);
        Singleton.loader.levelToLoad = Application.loadedLevelName;
        Singleton.loader.PreLoad();
        simulateLoader = true;

        if(Singleton.tutorial != null)
        {
          Singleton.tutorial.Finish();
        }

        Singleton.playerInfo.stats.CompleteAllSideTutorials();
      }
    }
  }

  #region New code
  void Start()
  {
    if (Loader.IsGameScene())
    {
      Scene.inst.Init();
    }
  }
  #endregion
  
  void Update()
  {
    if (simulateLoader)
    {
      Singleton.loader.PostLoad();
      Singleton.loader.SetStateForSimulation(Loader.LoaderState.Ready);
    }

    // Runs on the first Update, so the component lasts only one frame after Start.
    Object.DestroyImmediate(gameObject);
  }
}
