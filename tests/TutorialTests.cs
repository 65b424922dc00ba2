// The tutorial: a new player's first mission, started from Home, runs the tutorial's first script; Finish ends it. Its parts follow in order and the current one is kept in the save; a failed tutorial mission
// is played again; the menu parts, touched as a player does, lead to the next tutorial mission; a side tutorial explains a feature once and completes it. Levels are built with the mission job's
// level builder (Level, in MissionTests).
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    public TutorialTests() { World.NewDevice(); }

    static T Window<T>() where T : NUIWindow { return Singleton.nui.windowManager.FindActiveWindowOfType<T>(); }

    static string[] Texts(NUIWindow window)
    {
        return window.GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray();
    }

    // a new player starts the first mission from Home, up to its welcome popup
    static TutorialInfoPopup Welcome()
    {
        World.StartAtHome();
        Level.Add(Singleton.data.missions["escalation-1-1"]);
        Singleton.game.TryGoToGameLevel(Singleton.data.missions["escalation-1-1"], Mission.Difficulty.Normal);
        TutorialInfoPopup welcome = null;
        Assert.True(World.RunUntil(() => (welcome = Window<TutorialInfoPopup>()) != null && Scene.Exists()), "no welcome popup " + Level.State());
        World.Run(0.5f);
        return welcome;
    }

    static void Tap(NUIWindow popup, string button)
    {
        Assert.True(UICamera.Tap(popup.transform.Find(button).gameObject));
    }

    // the new player's first mission, its welcome popup passed
    static void PlayTheFirstMission()
    {
        Tap(Welcome(), "Button2");
        Assert.True(World.RunUntil(() => Scene.Mission.spentTime > 0f), "the mission did not start " + Level.State());
    }

    [Fact]
    public void A_new_players_first_mission_runs_the_tutorials_first_script_and_Finish_ends_it()
    {
        var welcome = Welcome();
        Assert.Equal("escalation-1-1", Scene.Mission.mission.id);
        Assert.Equal("HowToPlay", Singleton.playerInfo.stats.tutorialState);
        Assert.Contains("WELCOME", Texts(welcome));
        Assert.True(Tutorial.missionStartingShowIsPaused);

        Tap(welcome, "Button2");
        World.Run(1f);
        Assert.False(Tutorial.missionStartingShowIsPaused);
        Assert.NotNull(Object.FindObjectOfType(typeof(TutorialScript_HowToPlay_HowToLookAround)));

        Singleton.tutorial.Finish();
        World.Run(0.5f);
        Assert.False(Tutorial.IsRunning());
        Assert.Equal(Tutorial.FinalStateName, Singleton.playerInfo.stats.tutorialState);
        Assert.Null(Object.FindObjectOfType(typeof(TutorialScript)));
        World.NoExceptions();

        // a finished tutorial stays finished: the next start stays at Home
        World.Restart();
        World.StartAtHome();
        World.Run(2f);
        Assert.False(Tutorial.IsRunning());
        Assert.Equal("Home", Application.loadedLevelName);
        World.NoExceptions();
    }

    [Fact]
    public void The_first_missions_completion_leads_to_the_menu_part_which_is_kept_in_the_save()
    {
        PlayTheFirstMission();
        Cheat.CompleteMission();
        Level.LeaveFinalPopup(Level.FinalPopup());
        var stats = Singleton.playerInfo.stats;
        Assert.Equal("HowToUseMenu", stats.tutorialState);

        // the menu part at Home: the shop, and the investment popup that gives the tutorial's reward
        TutorialInfoPopup popup = null;
        Assert.True(World.RunUntil(() => (popup = Window<TutorialInfoPopup>()) != null), "no investment popup " + Level.State());
        Assert.IsType<ShopScreen>(Singleton.nui.screen);
        Assert.Contains("IMPRESSIVE!", Texts(popup));
        int soft = stats.softCurrency, reward = stats.tutorialSCReward;
        World.Run(0.5f);
        Tap(popup, "Button2");
        World.Run(0.5f);
        Assert.Equal(soft + reward, stats.softCurrency);
        Assert.True(Singleton.tutorial.tip.gameObject.activeSelf);

        // a restart goes on with the saved part at Home, without the reward again
        World.Run(0.5f);
        World.Restart();
        World.StartAtHome();
        World.Run(3f);
        Assert.Equal("Home", Application.loadedLevelName);
        Assert.Equal("HowToUseMenu", Singleton.playerInfo.stats.tutorialState);
        Assert.IsType<ShopScreen>(Singleton.nui.screen);
        Assert.Null(Window<TutorialInfoPopup>());
        Assert.True(Singleton.tutorial.tip.gameObject.activeSelf);
        World.NoExceptions();
    }

    // a new player's save with the tutorial at the given menu part, the game started at Home
    static void StartAtPart(string part)
    {
        World.NewDevice();
        World.Boot();
        Singleton.playerInfo.stats.tutorialState = part;
        Singleton.playerInfo.Save();
        World.Run(0.5f);
        World.Restart();
        World.StartAtHome();
        World.Run(1f);
    }

    // from the tip on the missions button to the tutorial's next mission, started from the missions screen
    static void GoToTheNextMission(MissionData mission, string part, System.Type firstScript)
    {
        MenuTouch.Tap(Window<HomeScreen>().missionsButton);
        TutorialInfoPopup popup = null;
        Assert.True(World.RunUntil(() => (popup = Window<TutorialInfoPopup>()) != null), "no missions popup " + Level.State());
        Tap(popup, "Button2");
        var missions = Window<MissionsScreen>();
        Assert.True(World.RunUntil(() => !missions.startButton.isDisabled && Singleton.tutorial.tip.gameObject.activeSelf));
        World.Run(1f);
        Level.Add(mission);
        MenuTouch.Tap(missions.startButton, 0.1f);
        Assert.True(World.RunUntil(() => { Level.TapTheMap(); return Level.Started(); }, 90f), "the mission did not start " + Level.State());
        Assert.Equal(mission.id, Scene.Mission.mission.id);
        Assert.Equal(part, Singleton.playerInfo.stats.tutorialState);
        Assert.True(World.RunUntil(() => Object.FindObjectOfType(firstScript) != null), "the next part did not start");
        World.NoExceptions();
    }

    [Fact]
    public void The_menu_parts_play_through_at_Home_to_the_next_tutorial_mission()
    {
        // the shop: the reward buys a second tier 1 SMG, the only weapons left open
        StartAtPart("HowToUseMenu");
        var shop = Assert.IsType<ShopScreen>(Singleton.nui.screen);
        Tap(Window<TutorialInfoPopup>(), "Button2");
        World.Run(1f);
        MenuTouch.Tap(shop.GetComponentsInChildren<WeaponTypePlate>().Single(p => p.GetWeaponType() == WeaponData.Type.Smg));
        MenuTouch.Tap(shop.GetComponentsInChildren<WeaponShopItemPlate>().Single(p => ((WeaponShopItem)p.item).tier == 1 && !p.item.IsBought()));
        MenuTouch.Tap(MenuTouch.Button("BUY"));
        Assert.Equal(2, Singleton.playerInfo.weapons.EnumerateWeapons().Length);
        MenuTouch.Tap(Window<HomeOverlay>().backButtonTransform);
        GoToTheNextMission(Singleton.playerInfo.missions.NextOf("escalation"), "HowToPlayPart2", typeof(TutorialScript_HowToPlayPart2_HowToUseDroneStrikePart0));

        // the upgrades: the equipped weapon's node 1, then the story mission
        StartAtPart("HowToUseMenuPart2");
        MenuTouch.Tap(Window<HomeScreen>().weaponUpgradeButton);
        var upgrades = Assert.IsType<UpgradeScreen>(Singleton.nui.screen);
        MenuTouch.Tap(upgrades.button1);
        var node = Singleton.data.upgradeTrees[Singleton.data.weapons[Singleton.playerInfo.weapons.GetEquippedWeapon()].upgradeTreeId].GetNode("1");
        Assert.NotNull(Singleton.playerInfo.upgrades.GetUpgrade(Singleton.playerInfo.weapons.GetEquippedWeapon(), node));
        MenuTouch.Tap(Window<HomeOverlay>().backButtonTransform);
        GoToTheNextMission(Singleton.playerInfo.missions.nextStory, "HowToPlayPart3", typeof(TutorialScript_HowToPlayPart3_HowToAvoidSnipersPart0));
    }

    [Fact]
    public void A_failed_tutorial_mission_keeps_its_part_and_plays_it_again()
    {
        PlayTheFirstMission();
        Cheat.FailMission();
        Level.LeaveFinalPopup(Level.FinalPopup(), false);
        Assert.True(World.RunUntil(() => Application.loadedLevelName == "Home"), "no way home " + Level.State());
        Assert.Equal("HowToPlay", Singleton.playerInfo.stats.tutorialState);
        Assert.Null(Object.FindObjectOfType(typeof(TutorialScript)));

        Assert.True(World.RunUntil(() => !Singleton.loader.IsLoadingOrFading()));
        Singleton.game.TryGoToGameLevel(Singleton.data.missions["escalation-1-1"], Mission.Difficulty.Normal);
        TutorialInfoPopup welcome = null;
        Assert.True(World.RunUntil(() => (welcome = Window<TutorialInfoPopup>()) != null && Application.loadedLevelName != "Home"), "the mission did not start again " + Level.State());
        Assert.Equal("escalation-1-1", Scene.Mission.mission.id);
        World.Run(0.5f);
        Tap(welcome, "Button2");
        World.Run(0.5f);
        World.NoExceptions();
    }

    [Fact]
    public void A_side_tutorial_explains_its_feature_once_and_completes_it()
    {
        World.StartAtHome();
        Singleton.tutorial.Finish();
        var stats = Singleton.playerInfo.stats;
        Singleton.nui.OpenMissionsScreen();
        TutorialInfoPopup popup = null;
        Assert.True(World.RunUntil(() => (popup = Window<TutorialInfoPopup>()) != null), "no side tutorial " + Level.State());
        Assert.Contains("DAILY MISSIONS", Texts(popup));
        Assert.False(stats.IsSideTutorialCompleted(Events.GameFeature.DailyMission));
        World.Run(0.5f);
        Tap(popup, "Button2");
        World.Run(0.5f);
        Assert.True(stats.IsSideTutorialCompleted(Events.GameFeature.DailyMission));

        Singleton.nui.OpenHomeScreen();
        Singleton.nui.OpenMissionsScreen();
        World.Run(2f);
        Assert.Null(Window<TutorialInfoPopup>());
        World.NoExceptions();
    }
}
