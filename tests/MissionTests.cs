// The mission job: from Home a mission's level loads with the HUD; the pause popup stops and restarts game time; the
// cheats end the mission in success or failure with its reward and results, back to Home; a story mission goes
// through the story screen first. Levels are engine scenes and not part of the project: each test names a builder for
// the mission's level that puts in what a level holds (Level.Build).
using System.Linq;
using UnityEngine;
using Xunit;

public class MissionTests
{
    public MissionTests() { World.NewDevice(); }

    [Fact]
    public void Completing_a_mission_shows_its_results_gives_its_reward_once_marks_it_complete_and_leads_home()
    {
        var mission = Level.StartFromHome("escalation-1-1");
        var stats = Singleton.playerInfo.stats;
        int soft = stats.softCurrency, xp = stats.xp;

        var log = new System.IO.StringWriter();
        var console = System.Console.Error;
        System.Console.SetError(log);   // the analytics stand-in writes the events to the log
        Cheat.CompleteMission();
        System.Console.SetError(console);
        Assert.Contains("\"mt\":\"escalation\"", log.ToString());   // the mission's type is reported
        var popup = Level.FinalPopup();
        World.Run(5f);
        var texts = Level.Texts(popup.gameObject);
        Assert.Contains("TOTAL SCORE", texts);
        Assert.Contains("XP GAINED", texts);
        Assert.Contains(mission.rewardXp_[0].ToString(), texts);
        Assert.Contains("1/3", texts);  // the map icon's stars: one of the three missions of the tier done

        Level.LeaveFinalPopup(popup);
        Assert.IsType<HomeScreen>(Singleton.nui.screen);
        Assert.Equal(soft + mission.rewardSc_[0], stats.softCurrency);
        Assert.Equal(xp + mission.rewardXp_[0], stats.xp);
        Assert.True(Singleton.playerInfo.missions.IsMissionCompleted(mission.id));
        World.NoExceptions();
    }

    [Fact]
    public void Failing_a_mission_gives_the_failure_reward_and_no_completion()
    {
        var mission = Level.StartFromHome("escalation-1-1");
        var stats = Singleton.playerInfo.stats;
        int soft = stats.softCurrency, xp = stats.xp;
        int pennies = Mathf.CeilToInt(Singleton.data.MissionsOfClassTier("training", mission.tier).Min(m => m.rewardSc_[0]) / 3f);

        Cheat.FailMission();
        Level.LeaveFinalPopup(Level.FinalPopup());
        Assert.Equal(Mission.ExitReason.FailurePlayerKilled, Singleton.game.lastMissionResult);
        Assert.Equal(soft + pennies, stats.softCurrency);
        Assert.Equal(xp, stats.xp);
        Assert.False(Singleton.playerInfo.missions.IsMissionCompleted(mission.id));
        World.NoExceptions();
    }

    [Fact]
    public void A_story_mission_goes_through_the_story_screen_before_and_after()
    {
        World.StartAtHome();
        Singleton.tutorial.Finish();
        var mission = Singleton.data.missions["story-1-1"];
        Level.Add(mission);

        Singleton.game.TryGoToGameLevel(mission, Mission.Difficulty.Normal);
        Assert.True(World.RunUntil(() => Singleton.nui.screen is StoryScreen), "no story screen");
        Assert.Equal("Home", Application.loadedLevelName);
        Assert.True(World.RunUntil(() => { Level.TapTheMap(); return Level.Started(); }, 90f), "the story did not lead to the mission " + Level.State());

        Cheat.CompleteMission();
        Level.LeaveFinalPopup(Level.FinalPopup(), false);
        Assert.True(World.RunUntil(() => Singleton.nui.screen is StoryScreen && !Singleton.loader.IsLoadingOrFading()), "no story screen after the mission");
        Assert.True(World.RunUntil(() => { Level.TapTheMap(); return Singleton.nui.screen is HomeScreen; }, 90f), "the story did not lead home");
        Assert.True(Singleton.playerInfo.missions.IsMissionCompleted(mission.id));
        World.NoExceptions();
    }

    [Fact]
    public void After_a_later_story_mission_the_boss_beaten_before_stays_shown_neutralized()
    {
        Level.StartFromHome("story-1-4");  // Crane's; Vallon, the tier's first boss, is beaten before
        Cheat.CompleteMission();
        Level.LeaveFinalPopup(Level.FinalPopup(), false);
        StoryBossPlate vallon = null;
        Assert.True(World.RunUntil(() => Singleton.nui.screen is StoryScreen &&
            (vallon = Singleton.nui.screen.GetComponentsInChildren<StoryBossPlate>().FirstOrDefault(p => p.boss.id == "vallon")) != null), "no story screen after the mission");
        Assert.True(vallon.transform.Find("Neutralized").gameObject.activeSelf);
        World.NoExceptions();
    }

    [Fact]
    public void The_pause_popup_stops_game_time_resume_restarts_it_and_quit_leads_home_with_the_save_kept()
    {
        var mission = Level.StartFromHome("escalation-1-1");
        float energy = Singleton.playerInfo.stats.energy;
        int soft = Singleton.playerInfo.stats.softCurrency;
        var hud = Singleton.nui.hud;

        Assert.True(UICamera.Tap(hud.transform.Find("Left/PauseButton").gameObject));
        World.Run(0.5f);
        var pause = Singleton.nui.windowManager.FindActiveWindowOfType<PausePopup>();
        Assert.NotNull(pause);
        Assert.True(TimeControl.IsPaused());
        float spent = Scene.Mission.spentTime;
        World.Run(3f);
        Assert.True(Scene.Mission.spentTime - spent < 0.05f);

        Level.Tap("RESUME");
        World.Run(3f);
        Assert.False(TimeControl.IsPaused());
        Assert.True(Scene.Mission.spentTime - spent > 2.5f);

        Input.PressKey(KeyCode.Escape);  // the back key pauses too
        World.Run(0.5f);
        Assert.NotNull(Singleton.nui.windowManager.FindActiveWindowOfType<PausePopup>());
        Level.Tap("QUIT");
        World.Run(0.5f);
        Level.Tap("YES");
        Assert.True(World.RunUntil(() => Singleton.nui.screen is HomeScreen && !Singleton.loader.IsLoadingOrFading()), "quit did not lead home");
        Assert.Equal(Mission.ExitReason.Quit, Singleton.game.lastMissionResult);
        Assert.InRange(Singleton.playerInfo.stats.energy, energy, energy + 0.2f);
        Assert.Equal(soft, Singleton.playerInfo.stats.softCurrency);
        Assert.False(Singleton.playerInfo.missions.IsMissionCompleted(mission.id));
        World.NoExceptions();
    }
}

// What a mission's level holds, built from the project's classes as the scene holds them: the AutoLoader (its Start
// calls Scene.Init), the GameCamera with the post effects, the Mission with its MissionScore and a task (its player
// cover, and for a fight its stage and an enemy cover), a spawn point, and the Player with the dummies its code looks up.
static class Level
{
    // the level's task: a stage of the mission's waves (its enemies come from the Hive to an enemy cover), or else a
    // task that waits for the player's action
    static bool fight;

    // the Home screen, the tutorial done, then the mission started as the missions screen starts it
    public static MissionData StartFromHome(string missionId, bool withFight = false)
    {
        World.StartAtHome();
        Singleton.tutorial.Finish();
        var mission = Singleton.data.missions[missionId];
        Add(mission, withFight);
        Singleton.game.TryGoToGameLevel(mission, Mission.Difficulty.Normal);
        Assert.True(World.RunUntil(() => { TapTheMap(); return Started(); }, 90f), "the mission did not start " + State());
        return mission;
    }

    public static void Add(MissionData mission, bool withFight = false)
    {
        fight = withFight;
        foreach (var scene in Util.HumanListToList(mission.scene)) Application.AddLevel(scene, Build);
    }

    public static bool Started()
    {
        return Scene.Exists() && Scene.Player != null && Scene.Mission.currentTask != null && !Singleton.loader.IsLoadingOrFading();
    }

    public static void Build()
    {
        var loader = new GameObject("AutoLoader");
        loader.AddComponent<AutoLoader>();

        var camera = new GameObject("GameCamera");
        camera.AddComponent<Camera>();
        camera.AddComponent<GameCamera>();
        camera.AddComponent<PostProcessManager>();
        camera.AddComponent<GamePostEffects>();

        var mission = new GameObject("Mission");
        mission.AddComponent<Mission>();
        mission.AddComponent<MissionScore>();
        var task = Child(mission, "Task");
        task.AddComponent<Task>();
        if (fight)
        {
            Child(task, "KillEnemies").AddComponent<KillEnemies>();
            var enemyCover = Child(task, "EnemyCover");
            enemyCover.transform.position = new Vector3(0f, 0f, 6f);
            enemyCover.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            enemyCover.AddComponent<EnemyCover>();
        }
        else
        {
            Child(task, "WaitForAction").AddComponent<WaitForAction>();
        }
        Child(task, "Cover").AddComponent<PlayerCover>().missionStartsHere = true;
        Child(mission, "Spawn").AddComponent<Spawn>().transform.position = new Vector3(0f, 0f, 12f);

        var player = new GameObject("Player");
        player.SetActive(false);
        player.AddComponent<CapsuleCollider>();
        player.AddComponent<Animator>();
        foreach (var part in new[] { "aim1", "aim2", "spine_Bone", "chest_Bone", "weapon1" }) Child(player, part);
        player.AddComponent<Player>();
        player.SetActive(true);
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    public static MissionFinalPopup FinalPopup()
    {
        MissionFinalPopup popup = null;
        Assert.True(World.RunUntil(() => (popup = Singleton.nui.windowManager.FindActiveWindowOfType<MissionFinalPopup>()) != null), "no final popup " + State());
        return popup;
    }

    // the popup's button twice (the first skips to the rewards), then the way home
    public static void LeaveFinalPopup(MissionFinalPopup popup, bool waitForHome = true)
    {
        var ok = popup.transform.Find("All/OkButton").gameObject;
        World.Run(2f);
        Assert.True(UICamera.Tap(ok));
        World.Run(2f);
        Assert.True(UICamera.Tap(ok));
        if (waitForHome)
            Assert.True(World.RunUntil(() => Singleton.nui.screen is HomeScreen && !Singleton.loader.IsLoadingOrFading()), "the final popup did not lead home " + State());
    }

    // a touch on the map (the story screen goes on at each)
    public static void TapTheMap()
    {
        if (Singleton.nui.screen is StoryScreen && Home.instance.mapView.mapCamera.onPress != null)
        {
            Home.instance.mapView.mapCamera.onPress(true);
            Home.instance.mapView.mapCamera.onPress(false);
        }
    }

    // a button of the open popups by its text (a popup's buttons are its elements, placed under the UI camera)
    public static void Tap(string text)
    {
        var button = Singleton.nui.uiCamera.GetComponentsInChildren<UIMainButton>().First(b => b.GetComponentsInChildren<UILabel>().Any(l => l.text != null && l.text.StartsWith(text)));
        Assert.True(UICamera.Tap(button.gameObject));
        PlayerLoop.Frame();
    }

    public static string[] Texts(GameObject root)
    {
        return root.GetComponentsInChildren<UILabel>().Where(l => l.gameObject.activeInHierarchy).Select(l => l.text).ToArray();
    }

    public static string State()
    {
        return string.Format("level={0} player={1} task={2} loading={3} screen={4} paused={5} windows={6}\n{7}", Application.loadedLevelName,
            Scene.Exists() && Scene.Player != null, Scene.Exists() && Scene.Mission != null && Scene.Mission.currentTask != null,
            Singleton.loader.IsLoadingOrFading(), Singleton.nui.screen, TimeControl.IsPaused(),
            string.Join(",", Singleton.nui.windowManager.activeWindows.Select(w => w.name)),
            string.Join("\n", PlayerLoop.Exceptions.Select(e => e.GetType().Name + ": " + e.Message + " @ " + string.Join(" < ", (e.StackTrace ?? "").Split('\n').Take(4).Select(l => l.Trim()))).Distinct()));
    }
}
