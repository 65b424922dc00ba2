// The settings popup opened from Home (settings, about, credits, help), the promo codes and the cheats popup.
using System.Linq;
using UnityEngine;
using Xunit;

public class SettingsCodesCheatsTests
{
    public SettingsCodesCheatsTests() { World.NewDevice(); }

    static Transform Ui { get { return Singleton.nui.uiCamera.transform; } }

    static PausePopup OpenSettings()
    {
        MenuTouch.StartPastTheTutorial();
        MenuTouch.Tap(MenuTouch.Window<HomeScreen>().transform.Find("Left/Objects/SettingsButton"));
        var popup = MenuTouch.Window<PausePopup>();
        Assert.NotNull(popup);
        return popup;
    }

    static void TapMenuItem(string id)
    {
        MenuTouch.Tap(Ui.GetComponentsInChildren<UIPopupTitle>().Single(t => t.name == id));
    }

    [Fact]
    public void The_sound_music_and_control_settings_are_kept_across_a_restart()
    {
        var popup = OpenSettings();
        Assert.Single(Ui.GetComponentsInChildren<SettingsContainer>());
        var sliders = Ui.GetComponentsInChildren<UISimpleSlider>();
        Assert.Equal(3, sliders.Length);   // sound, music, sensitivity
        foreach (var slider in sliders) MenuTouch.Tap(slider);
        MenuTouch.Tap(Ui.GetComponentsInChildren<UISettingsToggle>().Single());   // notifications
        MenuTouch.Tap(popup.transform.Find("CloseButton(Clone)"));
        Assert.Null(MenuTouch.Window<PausePopup>());

        var settings = Singleton.settings;
        Assert.Equal(0f, settings.SoundVolume);
        Assert.Equal(0f, settings.MusicVolume);
        Assert.Equal(0f, settings.Sensitivity);
        Assert.False(settings.Notifications);
        Application.Quit();

        World.Restart();
        OpenSettings();
        Assert.Equal(0f, Singleton.settings.SoundVolume);
        Assert.Equal(0f, Singleton.settings.MusicVolume);
        Assert.Equal(0f, Singleton.settings.Sensitivity);
        Assert.False(Singleton.settings.Notifications);
        Assert.All(Ui.GetComponentsInChildren<UISimpleSlider>(), s => Assert.Equal(0f, s.progressValue));
        Assert.All(Ui.GetComponentsInChildren<UISimpleSlider>(), s => Assert.True(UI.UIUtil.GetWidth(s.bar.bar) <= 0.001f, "the bar is not empty"));
        Assert.False(Ui.GetComponentsInChildren<UISettingsToggle>().Single().toggle);
        World.NoExceptions();
    }

    [Fact]
    public void The_about_credits_and_help_items_show_their_texts()
    {
        OpenSettings();
        TapMenuItem("AboutContainer");
        Assert.Contains("Version " + Zenmetor.UnityBuildSystem.BuildInfo.bundleVersion, MenuTouch.Text(Ui.GetComponentsInChildren<AboutContainer>().Single()));
        Assert.Empty(Ui.GetComponentsInChildren<SettingsContainer>());

        TapMenuItem("CreditsContainer");
        Assert.Equal(Zenmetor.Localization.Strings.GetString("IDS_CREDITS_DIALOG_TEXT"), MenuTouch.Text(Ui.GetComponentsInChildren<CreditsContainer>().Single()));
        Assert.Empty(Ui.GetComponentsInChildren<AboutContainer>());

        TapMenuItem("HelpContainer");
        Assert.Equal(Zenmetor.Localization.Strings.GetString("IDS_HELP_DIALOG_TEXT"), MenuTouch.Text(Ui.GetComponentsInChildren<HelpContainer>().Single()));
        Assert.StartsWith("HOW TO PLAY", MenuTouch.Text(Ui.GetComponentsInChildren<HelpContainer>().Single()));
        World.NoExceptions();
    }

    static void EnterCode(string code)
    {
        var input = Ui.GetComponentsInChildren<UIInput>().Single();
        input.text = "";
        input.Type(code);
        MenuTouch.Tap(MenuTouch.Button("ENTER"));
    }

    static string AnswerAndClose()
    {
        var info = MenuTouch.Window<InfoPopup>();
        Assert.NotNull(info);
        string text = MenuTouch.Text(info);
        MenuTouch.Tap(MenuTouch.Button("Ok"));
        return text;
    }

    [Fact]
    public void A_good_code_gives_its_reward_once_and_is_kept_in_the_save()
    {
        OpenSettings();
        TapMenuItem("mgmCode");
        Assert.NotNull(MenuTouch.Window<MGMCodePopup>());
        var stats = Singleton.playerInfo.stats;
        int soft = stats.softCurrency;

        EnterCode("detroit");
        Assert.Contains("YOU HAVE RECIEVED:", AnswerAndClose());
        Assert.Equal(soft + 2000, stats.softCurrency);
        Assert.True(Singleton.playerInfo.mgmCodes.HasCode("DETROIT"));
        Application.Quit();

        World.Restart();
        World.Boot();
        Assert.True(Singleton.playerInfo.mgmCodes.HasCode("DETROIT"));
        Assert.Equal(soft + 2000, Singleton.playerInfo.stats.softCurrency);
        World.NoExceptions();
    }

    [Fact]
    public void An_empty_unknown_or_used_code_is_refused()
    {
        OpenSettings();
        TapMenuItem("mgmCode");
        var stats = Singleton.playerInfo.stats;
        Singleton.playerInfo.mgmCodes.AddCode("OCP2028");
        int soft = stats.softCurrency, hard = stats.hardCurrency, rp = stats.rp;

        foreach (var code in new[] { "", "NOSUCHCODE", "ocp2028" })
        {
            EnterCode(code);
            Assert.Contains("THE CODE IS WRONG!", AnswerAndClose());
        }

        Assert.Equal(soft, stats.softCurrency);
        Assert.Equal(hard, stats.hardCurrency);
        Assert.Equal(rp, stats.rp);
        Assert.False(Singleton.playerInfo.mgmCodes.HasCode("NOSUCHCODE"));
        World.NoExceptions();
    }

    [Fact]
    public void The_cheats_popup_lists_the_missions_page_by_page_and_the_enemies()
    {
        MenuTouch.StartPastTheTutorial();
        Singleton.nui.ShowCheatsPopup();
        var cheats = MenuTouch.Window<CheatsPopup>();
        Assert.NotNull(cheats);

        var missions = Singleton.data.missions.Keys.ToList();
        cheats.OpenMissions(0);
        World.Run(0.5f);
        var shown = ButtonTexts(cheats);
        Assert.Equal(missions.Take(shown.Count(t => !t.StartsWith("Next Page"))), shown.Where(t => !t.StartsWith("Next Page")));
        if (missions.Count > shown.Length)
        {
            MenuTouch.Tap(MenuTouch.Button(shown.Last()));
            Assert.Contains(missions[shown.Length - 1], ButtonTexts(cheats));
        }

        cheats.OpenEnemies(0);
        World.Run(0.5f);
        Assert.Equal(Singleton.data.enemies.Keys.Take(24), ButtonTexts(cheats).Take(24).Where(t => t.Length > 0));
        World.NoExceptions();
    }

    static string[] ButtonTexts(CheatsPopup cheats)
    {
        return cheats.transform.Find("Buttons").GetComponentsInChildren<UISimpleButton>().Select(b => b.textLabel.text).ToArray();
    }
}
