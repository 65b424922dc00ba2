// The menu jobs from the Home screen, as the start program joins them: the Home buttons, the missions screen and its
// start button's energy, the story screen before and after a story mission, the level-up popup and screen, the
// challenge popup. Buttons are touched as the program touches them (UICamera.Tap); the save is checked.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using UIUtil = UI.UIUtil;

public class HomeMenuTests
{
    public HomeMenuTests() { World.NewDevice(); }

    static GameObject Ui(string path)
    {
        var go = GameObject.Find("/$Singleton/UIRoot/Camera/" + path);
        Assert.True(go != null, "nothing on the screen at " + path);
        return go;
    }

    static void Tap(GameObject go)
    {
        Assert.True(UICamera.Tap(go), go.name + " takes no touch");
        World.Run(0.5f);
    }

    static void Tap(string path) { Tap(Ui(path)); }

    static string Text(string path) { return Ui(path).GetComponent<UILabel>().text; }

    static T Window<T>() where T : NUIWindow { return Singleton.nui.windowManager.FindActiveWindowOfType<T>(); }

    // a player past the tutorial (a new one is taken to the first mission), the save made ready through the game's
    // own save controllers; the game started again at Home, and the rate-me prompt it shows first put off
    static void StartPastTheTutorial(Action prepare = null)
    {
        World.Boot();
        Singleton.playerInfo.stats.tutorialState = Tutorial.FinalStateName;
        if (prepare != null) prepare();
        Singleton.playerInfo.Save();
        World.Run(0.5f);
        World.Restart();
        World.StartAtHome();
        Tap("TutorialInfoPopup(Clone)/Button2");
        Assert.Equal(0, Singleton.nui.GetActivePopupsCount());
    }

    // the missions screen from the Home button, the popup on the classes of missions seen the first time read, a
    // class chosen on the map; its start button takes touches once it has appeared
    static MissionsScreen OpenMissions(string missionClass)
    {
        Tap("HomeScreen(Clone)/Buttons/MissionsButton");
        var screen = Assert.IsType<MissionsScreen>(Singleton.nui.screen);
        while (Window<TutorialInfoPopup>() != null) Tap("TutorialInfoPopup(Clone)/Button2");
        Tap(GameObject.Find("/Home/MapView/Tier1/" + missionClass + "/MapIcon(Clone)"));
        World.Run(1.5f);
        return screen;
    }

    [Fact]
    public void Home_buttons_open_missions_shop_upgrade_and_settings_and_come_back()
    {
        StartPastTheTutorial(() => Singleton.playerInfo.stats.SpendMoney("soft", 250, "test", "test"));
        var stats = Singleton.playerInfo.stats;
        Assert.Equal(UIUtil.FormatScCurrencyString(Singleton.data.common.startSoft - 250, true), Text("HomeOverlay(Clone)/TopMenu/Stats/SCLabel"));
        Assert.Equal(UIUtil.FormatHcCurrencyString(stats.hardCurrency, true), Text("HomeOverlay(Clone)/TopMenu/Stats/HCLabel"));
        Assert.Equal("lvl " + stats.level, Text("HomeOverlay(Clone)/TopMenu/Stats/LevelLabel"));

        var opened = new Dictionary<string, Type>
        {
            { "Buttons/MissionsButton", typeof(MissionsScreen) },
            { "Buttons/WeaponsButton", typeof(ShopScreen) },
            { "Right/Objects/WeaponShopItemPlate/Button1", typeof(UpgradeScreen) },
        };
        foreach (var button in opened)
        {
            Tap("HomeScreen(Clone)/" + button.Key);
            Assert.IsType(button.Value, Singleton.nui.screen);
            Tap("HomeOverlay(Clone)/TopMenu/BackButton");
            Assert.IsType<HomeScreen>(Singleton.nui.screen);
        }
        Tap("HomeScreen(Clone)/Left/Objects/SettingsButton");
        Assert.NotNull(Window<PausePopup>());
        World.NoExceptions();
    }

    [Fact]
    public void A_chosen_difficulty_goes_with_the_challenge_mission_it_starts()
    {
        // the side tutorials of the challenge missions done, and the first story mission won
        StartPastTheTutorial(() =>
        {
            var stats = Singleton.playerInfo.stats;
            stats.CompleteSideTutorial(Events.GameFeature.DailyMission);
            stats.CompleteSideTutorial(Events.GameFeature.EasyChallengeMission);
            stats.CompleteSideTutorial(Events.GameFeature.MediumChallengeMission);
            Singleton.playerInfo.missions.Complete(Singleton.playerInfo.missions.nextStory);
            Singleton.playerInfo.statistics.globalStatistics.missionsCompleted++;
        });
        var screen = OpenMissions("Training");
        Assert.Equal("training", Text("MissionsScreen(Clone)/Right/InfoPanel/MissionTitleLabel"));
        Assert.True(screen.GetMissionDifficultyButton(Mission.Difficulty.Hard).isDisabled);
        string easyRewards = Text("MissionsScreen(Clone)/Right/InfoPanel/Rewards/Label");

        Tap(screen.GetMissionDifficultyButton(Mission.Difficulty.Normal).gameObject);
        Assert.True(screen.GetMissionDifficultyButton(Mission.Difficulty.Normal).selected);
        Assert.False(screen.GetMissionDifficultyButton(Mission.Difficulty.Easy).selected);
        Assert.NotEqual(easyRewards, Text("MissionsScreen(Clone)/Right/InfoPanel/Rewards/Label"));

        World.Run(1.5f);
        float energy = Singleton.playerInfo.stats.energy;
        Tap("MissionsScreen(Clone)/Right/InfoPanel/StartButton");
        Assert.True(World.RunUntil(() => Singleton.loader.IsLoading()), "the mission did not start loading");
        Assert.True(Singleton.game.lastMission.IsTraining());
        Assert.Equal(Mission.Difficulty.Normal, Singleton.game.lastDifficulty);
        Assert.Equal(energy - Singleton.game.lastMission.energy, Singleton.playerInfo.stats.energy, 2);
        World.NoExceptions();
    }

    [Fact]
    public void Without_energy_the_refill_spends_hard_currency_or_is_refused_without_it()
    {
        StartPastTheTutorial();
        var stats = Singleton.playerInfo.stats;
        stats.energy = 2;
        OpenMissions("Story");
        Tap("MissionsScreen(Clone)/Right/InfoPanel/StartButton");
        Assert.NotNull(Window<NotEnoughEnergyPopup>());
        Assert.IsType<MissionsScreen>(Singleton.nui.screen);
        Assert.Equal(2, stats.energy, 2);

        int hard = stats.hardCurrency;
        int refill = Singleton.data.common.energyRefillHard;
        Tap("NotEnoughEnergyPopup(Clone)/Buttons/FillEnergyButton(Clone)");
        Assert.Equal(stats.maxEnergy, stats.energy);
        Assert.Equal(hard - refill, stats.hardCurrency);
        Assert.Null(Window<NotEnoughEnergyPopup>());

        stats.SpendMoney("hard", stats.hardCurrency - (refill - 1), "test", "test");
        stats.energy = 2;
        World.Run(1.5f);
        Tap("MissionsScreen(Clone)/Right/InfoPanel/StartButton");
        Tap("NotEnoughEnergyPopup(Clone)/Buttons/FillEnergyButton(Clone)");
        Assert.Equal(2, stats.energy, 2);
        Assert.Equal(refill - 1, stats.hardCurrency);
        Assert.NotNull(Window<BankPopup>());
        Assert.IsType<MissionsScreen>(Singleton.nui.screen);
        World.NoExceptions();
    }

    // touches the story screen (the map camera takes every touch) until done, keeping what the speakers said
    static bool TapStoryUntil(Func<bool> done, List<string> said)
    {
        for (float t = 0f; t < 90f; t += 0.5f)
        {
            if (done()) return true;
            var screen = Window<StoryScreen>();
            if (screen != null)
            {
                foreach (var speaker in screen.GetComponentsInChildren<StoryScreenSpeaker>())
                {
                    var text = speaker.transform.Find("Label").GetComponent<UILabel>().text;
                    if (!string.IsNullOrEmpty(text) && !said.Contains(text)) said.Add(text);
                }
                UICamera.Tap(screen.transform.Find("Center/GeneralText").gameObject);
            }
            World.Run(0.5f);
        }
        return done();
    }

    static List<string> Dialogs(MissionData mission, int moment)
    {
        return Singleton.data.bossDialogs.Values.Where(d => d.boss == mission.storyBoss && d.moment == moment).OrderBy(d => d.num).Select(d => d.text).ToList();
    }

    [Fact]
    public void The_missions_start_button_spends_energy_and_the_story_screen_plays_the_bosses_dialogue_before_the_mission()
    {
        StartPastTheTutorial();
        OpenMissions("Story");
        var mission = Singleton.playerInfo.missions.nextStory;
        Assert.Equal("TIER 1", Text("MissionsScreen(Clone)/Center/Tier/Label"));
        Assert.Equal("0/" + Singleton.data.MissionsOfClassTier("story", 1).Count(), GameObject.Find("/Home/MapView/Tier1/Story/MapIcon(Clone)/InfoLabel").GetComponent<UILabel>().text);
        Assert.Equal(string.Format("{0}-{1:0}", UIUtil.EnSymbol, mission.energy), Text("MissionsScreen(Clone)/Right/InfoPanel/EnergyLabel"));
        Tap("MissionsScreen(Clone)/Center/Tier/NextButton");
        Assert.Equal("TIER 2", Text("MissionsScreen(Clone)/Center/Tier/Label"));
        Assert.NotNull(GameObject.Find("/Home/MapView/Tier2/Text/MapLabel(Clone)"));
        Tap("MissionsScreen(Clone)/Center/Tier/PrevButton");
        World.Run(1.5f);

        Tap("MissionsScreen(Clone)/Right/InfoPanel/StartButton");
        Assert.True(World.RunUntil(() => Singleton.nui.screen is StoryScreen), "the story screen did not open");
        Assert.Equal(Singleton.data.common.maxEnergy - mission.energy, Singleton.playerInfo.stats.energy, 2);
        var screen = (StoryScreen)Singleton.nui.screen;
        Assert.True(World.RunUntil(() => screen.GetComponentsInChildren<StoryBossPlate>().Any(p => p.boss.id == mission.storyBoss)), "no plate of the mission's boss");

        var said = new List<string>();
        Assert.True(TapStoryUntil(() => Singleton.loader.IsLoading(), said), "the mission did not start loading");
        Assert.Equal(Dialogs(mission, 0), said.Intersect(Dialogs(mission, 0)).ToList());
        Assert.Equal(mission, Singleton.game.lastMission);
        World.NoExceptions();

        World.Restart();
        World.Boot();
        Assert.Equal(Singleton.data.common.maxEnergy - mission.energy, Singleton.playerInfo.stats.energy, 2);
    }

    [Fact]
    public void After_a_won_story_mission_the_story_screen_neutralizes_the_boss_and_goes_home()
    {
        StartPastTheTutorial();
        var mission = Singleton.playerInfo.missions.nextStory;
        Singleton.playerInfo.missions.Complete(mission);
        // what the loader does when the Home level is back after a won story mission
        MissionsScreen.Open().Close();
        Singleton.nui.OpenStoryScreen(mission, false);
        World.Run(0.5f);
        while (Window<TutorialInfoPopup>() != null) Tap("TutorialInfoPopup(Clone)/Button2");
        var screen = (StoryScreen)Singleton.nui.screen;

        var said = new List<string>();
        StoryBossPlate plate = null;
        Assert.True(TapStoryUntil(() =>
        {
            plate = plate ?? screen.GetComponentsInChildren<StoryBossPlate>().FirstOrDefault(p => p.boss.id == mission.storyBoss && p.transform.Find("Neutralized").gameObject.activeSelf);
            return Singleton.nui.screen is HomeScreen;
        }, said), "the story screen did not go home");
        Assert.NotNull(plate);
        Assert.Equal(Dialogs(mission, 1), said.Intersect(Dialogs(mission, 1)).ToList());
        World.NoExceptions();
    }

    [Fact]
    public void Enough_xp_opens_the_level_up_popup_and_screen_with_the_new_levels_rewards()
    {
        StartPastTheTutorial();
        var stats = Singleton.playerInfo.stats;
        int soft = stats.softCurrency, hard = stats.hardCurrency, rp = stats.rp;
        stats.xp += stats.nextLevelXP - stats.xp;
        Assert.True(World.RunUntil(() => Window<LevelUpPopup>() != null), "the level-up popup did not open");
        var reward = Singleton.data.GetLevelData(2);
        // its claim button shows once the popup's Animation has played
        Assert.True(World.RunUntil(() => Window<LevelUpPopup>().okButton.gameObject.activeSelf), "no claim button");
        Tap("LevelUpPopup(Clone)/OkButton");
        Assert.True(World.RunUntil(() => Window<LevelUpPopup>() == null), "the level-up popup did not close");
        Assert.Equal(new[] { soft + reward.rewardSoft, hard + reward.rewardHard, rp + reward.rewardRp }, new[] { stats.softCurrency, stats.hardCurrency, stats.rp });
        Assert.Equal("lvl 2", Text("HomeOverlay(Clone)/TopMenu/Stats/LevelLabel"));
        Assert.Equal(0, stats.levelUpState);

        stats.xp += stats.nextLevelXP - stats.xp;
        Singleton.nui.OpenLevelUpScreen();
        World.Run(0.5f);
        var reward3 = Singleton.data.GetLevelData(3);
        Assert.Equal("LEVEL UP 3", Text("LevelUpScreen(Clone)/Center/TitleLabel"));
        Assert.Equal(string.Format("Rewards {0} SC  {1} HC  {2} RP  ", reward3.rewardSoft, reward3.rewardHard, reward3.rewardRp), Text("LevelUpScreen(Clone)/Center/InfoLabel"));
        Assert.Equal(soft + reward.rewardSoft + reward3.rewardSoft, stats.softCurrency);
        Tap("LevelUpScreen(Clone)/Center/OkButton");
        Assert.IsType<HomeScreen>(Singleton.nui.screen);
        Assert.Null(Window<LevelUpPopup>());
        World.NoExceptions();
    }

    [Fact]
    public void The_challenge_popup_shows_the_scanned_node_from_the_save_and_its_scan_spends_hard_currency_or_is_refused()
    {
        StartPastTheTutorial();
        ChallengePopup.Open();
        World.Run(0.5f);
        Assert.All(Enumerable.Range(1, 5), i => Assert.Equal("[59bfff]RP?", Text("ChallengePopup(Clone)/Center/Button0" + i + "/Label")));
        Tap("ChallengePopup(Clone)/Center/Button03");
        World.Run(2f);
        var missions = Singleton.playerInfo.missions;
        Assert.Equal(3, missions.boostedPlace);
        Assert.Contains(missions.boostedRp, ChallengePopup.chances.Keys);
        int won = missions.boostedRp;
        Application.Quit();

        World.Restart();
        World.StartAtHome();
        ChallengePopup.Open();
        World.Run(2f);
        Assert.Equal(UIUtil.FormatRpCurrencyString(won), Text("ChallengePopup(Clone)/Center/Button03/Label"));
        Assert.Equal("", Text("ChallengePopup(Clone)/Center/Button01/Label"));

        // a scanned node that is not the best prize (whatever was drawn above): SCAN can still find it
        Tap("ChallengePopup(Clone)/Top/CloseButton");
        Singleton.playerInfo.missions.boostedRp = ChallengePopup.chances.Keys.Min();
        ChallengePopup.Open();
        World.Run(2f);
        var stats = Singleton.playerInfo.stats;
        stats.SpendMoney("hard", stats.hardCurrency - 9, "test", "test");
        Tap("ChallengePopup(Clone)/Bottom/BoostButton");
        Assert.NotNull(Window<BankPopup>());
        Assert.Equal(9, stats.hardCurrency);
        Tap("InfoPopup(Clone)/Buttons/MainButton(Clone)");
        Tap("BankPopup(Clone)/Right/CloseButton");

        stats.EarnMoney("hard", 11, "test", "test", "test");
        Tap("ChallengePopup(Clone)/Bottom/BoostButton");
        World.Run(2f);
        Assert.Equal(10, stats.hardCurrency);
        Assert.Equal(ChallengePopup.bestPrice, Singleton.playerInfo.missions.boostedRp);
        World.NoExceptions();
    }
}
