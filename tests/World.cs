// Test helper: each test gets a fresh device (an empty scene, the clock at zero, its own save folder), and starts
// the game the way the start program does.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class World
{
    public static string SaveFolder { get; private set; }

    public static void NewDevice()
    {
        SaveFolder = Path.Combine(Path.GetTempPath(), "robocop-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SaveFolder);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", SaveFolder);
        Restart();
    }

    // the same device started again: the game's objects are gone, what it saved stays (and the game's clock and pause
    // state start over, as in a new process)
    public static void Restart()
    {
        PlayerLoop.Reset();
        TimeControl.Restart();
        Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.AnswerPaidForTests = false;
    }

    // the game's own objects, as AutoLoader makes them (App, then Singleton with the data, the save, the shop, the UI)
    public static void Boot()
    {
        App.Instance.Create();
        Singleton.MakeSureItExists();
        PlayerLoop.Frame();
    }

    // the first scene, as the start program builds it: the AutoLoader loads "Home"
    public static void Start()
    {
        Application.AddLevel("Start", BuildStartScene);
        BuildStartScene();
    }

    static void BuildStartScene()
    {
        var go = new GameObject("AutoLoader");
        go.SetActive(false);
        go.AddComponent<AutoLoader>().LoadOtherScene = "Home";
        go.SetActive(true);
    }

    public static void Run(float seconds)
    {
        PlayerLoop.Run(seconds);
    }

    // runs frames until the condition holds; false if it never did within the time
    public static bool RunUntil(Func<bool> done, float maxSeconds = 30f)
    {
        for (float t = 0f; t < maxSeconds; t += PlayerLoop.FrameTime)
        {
            if (done()) return true;
            PlayerLoop.Frame();
        }
        return done();
    }

    public static void StartAtHome()
    {
        Start();
        Assert.True(RunUntil(() => Singleton.Exists() && Singleton.nui != null && Singleton.nui.screen is HomeScreen && !Singleton.loader.IsLoadingOrFading()), "the Home screen did not open");
    }

    public static void NoExceptions()
    {
        Assert.True(PlayerLoop.Exceptions.Count == 0, string.Join("\n", PlayerLoop.Exceptions));
    }
}
