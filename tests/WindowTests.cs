// The window system: a popup opened through the window manager is active until it is closed, a button's onClick runs
// on a tap, each screen and popup finds the children its code looks up in its prefab; popups stay above the screens,
// the topmost takes the back key, a closed popup comes back from the cache, and a level change goes through the fader
// and the loading window and leaves neither on the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WindowTests
{
    public WindowTests() { World.NewDevice(); }

    static NUIWindowManager Windows { get { return Singleton.nui.windowManager; } }

    // Home after the tutorial (it would take a new player into the first mission), the rate-me prompt put off
    static void StartAtHomeAfterTheTutorial()
    {
        World.StartAtHome();
        Singleton.tutorial.Finish();
        TutorialInfoPopup rateMe = null;
        Assert.True(World.RunUntil(() => (rateMe = Windows.FindActiveWindowOfType<TutorialInfoPopup>()) != null), "no rate-me prompt");
        World.Run(0.5f);
        Assert.True(UICamera.Tap(rateMe.transform.Find("Button2").gameObject));
        World.Run(0.5f);
        Assert.Equal(0, Singleton.nui.GetActivePopupsCount());
    }

    static string[] Texts(Component window)
    {
        return window.GetComponentsInChildren<UILabel>().Where(l => l.gameObject.activeInHierarchy).Select(l => l.text).ToArray();
    }

    [Fact]
    public void A_popup_is_active_from_its_opening_until_its_button_closes_it_on_a_tap()
    {
        StartAtHomeAfterTheTutorial();
        var popup = InfoPopup.Open();
        popup.Init("Title", "Text");
        bool clicked = false;
        var button = popup.AddButton("OK", UIMainButton.Style.Positive, () => clicked = true);
        var wide = popup.AddButton("CANCEL");
        wide.SetWidth(600f);   // sized as it is made, as the shop sizes its buttons
        Assert.Equal(1, Singleton.nui.GetActivePopupsCount());
        Assert.Same(popup, Windows.FindActiveWindowOfType<NUIPopup>());

        World.Run(1f);
        foreach (var b in new[] { button, wide })   // each button's tiles are scaled to its own size
        {
            var tiles = b.transform.Find("Tiles").GetComponent<UITexture>();
            Assert.Equal(UI.UIUtil.GetWidth(tiles) / tiles.mainTexture.width, tiles.material.GetVector("_Scale").x, 3);
        }
        Assert.True(UICamera.Tap(button.gameObject));
        Assert.True(clicked);
        Assert.Equal(0, Singleton.nui.GetActivePopupsCount());
        Assert.Null(Windows.FindActiveWindowOfType<InfoPopup>());
        World.NoExceptions();
    }

    [Fact]
    public void Every_screen_and_popup_finds_its_children_in_its_prefab()
    {
        StartAtHomeAfterTheTutorial();
        var nui = Singleton.nui;
        var shop = Singleton.shopData.shopConfig.items;
        // each as the game opens it (the mission's HUD, final popup and result screen are opened by the mission job)
        var openings = new List<Action>
        {
            nui.OpenMissionsScreen, nui.OpenShopScreenWeapons, nui.OpenShopScreenItems, nui.OpenStatsUpgradeScreen,
            () => nui.OpenUpgradeScreenForCurrentWeapon(nui.OpenHomeScreen), nui.OpenLevelUpScreen,
            () => nui.OpenStoryScreen(Singleton.data.missions["story-1-1"], true), nui.OpenHomeScreen,
            () => BankPopup.Open(0), () => BoxPopup.Open().Init(shop.OfType<BoxShopItem>().First().id),
            () => ChallengePopup.Open(), () => CheatsPopup.Open(), () => IAPBuyPopup.Open().Init(shop.OfType<IAPShopItem>().First()),
            () => nui.ShowInfoPopup("text"), () => LevelUpPopup.Open(), () => MGMCodePopup.Open(),
            () => MissionRestrictionPopup.Open(), () => NotEnoughEnergyPopup.Open(), () => PausePopup.Open(),
            () => TutorialInfoPopup.Open().Init("title", "text", "OK", Tutorial.Speakers.Kim),
            () => { nui.OpenUpgradeScreenForCurrentWeapon(nui.OpenHomeScreen); ChanceUpgradePopup.Open().Init(nui.screen.GetComponentInChildren<UpgradeTreeNodePlate>()); },
        };
        var missing = new List<string>();
        foreach (var open in openings)
        {
            int before = PlayerLoop.Exceptions.Count;
            try { open(); World.Run(0.2f); }
            catch (Exception e) { missing.Add(e.ToString()); }
            missing.AddRange(PlayerLoop.Exceptions.Skip(before).Select(e => e.ToString()));
            foreach (var popup in Windows.activeWindows.OfType<NUIPopup>()) popup.Close();
        }
        Assert.True(missing.Count == 0, string.Join("\n\n", missing));
        World.NoExceptions();
    }

    [Fact]
    public void Popups_stay_above_the_screens_opened_after_them_and_the_topmost_takes_the_back_key()
    {
        StartAtHomeAfterTheTutorial();
        Singleton.nui.ShowInfoPopup("first");
        var first = Windows.FindActiveWindowOfType<InfoPopup>();
        Singleton.nui.OpenShopScreenItems();
        var second = TutorialInfoPopup.Open();
        second.Init("title", "second", "OK", Tutorial.Speakers.Kim);
        World.Run(0.5f);

        var order = Windows.activeWindows;
        Assert.Equal(new[] { "ShopScreen", "HomeOverlay", "InfoPopup", "TutorialInfoPopup", "FaderWindow" }, order.Select(w => w.GetType().Name).ToArray());
        for (int i = 1; i < order.Count; i++)
            Assert.True(order[i].transform.localPosition.z < order[i - 1].transform.localPosition.z, order[i].name + " is not above " + order[i - 1].name);

        Input.PressKey(KeyCode.Escape);
        World.Run(0.2f);
        Assert.Null(Windows.FindActiveWindowOfType<TutorialInfoPopup>());
        Assert.Same(first, Windows.FindActiveWindowOfType<NUIPopup>());
        Input.PressKey(KeyCode.Escape);
        World.Run(0.2f);
        Assert.Equal(0, Singleton.nui.GetActivePopupsCount());
        Assert.IsType<ShopScreen>(Singleton.nui.screen);
        World.NoExceptions();
    }

    [Fact]
    public void A_closed_popup_comes_back_from_the_cache_with_only_its_new_content()
    {
        StartAtHomeAfterTheTutorial();
        Singleton.nui.ShowInfoPopup("first text");
        var popup = Windows.FindActiveWindowOfType<InfoPopup>();
        World.Run(0.5f);
        popup.Close();
        World.Run(0.5f);
        Assert.False(popup.gameObject.activeSelf);

        Singleton.nui.ShowInfoPopup("second text");
        World.Run(0.5f);
        var again = Windows.FindActiveWindowOfType<InfoPopup>();
        Assert.Same(popup, again);
        Assert.True(again.gameObject.activeInHierarchy);
        Assert.Equal(1, Singleton.nui.GetActivePopupsCount());
        var texts = Texts(again);
        Assert.Contains("second text", texts);
        Assert.DoesNotContain("first text", texts);
        Assert.Single(again.GetComponentsInChildren<UIMainButton>());
        World.NoExceptions();
    }

    [Fact]
    public void A_level_change_goes_through_the_fader_and_the_loading_window_and_leaves_neither_on_the_screen()
    {
        StartAtHomeAfterTheTutorial();
        var loaded = new List<string>();
        Singleton.loader.onLevelLoaded += l => loaded.Add("loaded " + l);
        Singleton.loader.onLevelStarted += l => loaded.Add("started " + l);
        Singleton.nui.ShowInfoPopup("text");

        Singleton.game.GoToHome();
        World.Run(0.1f);
        Singleton.game.GoToHome();  // a second change while the fader covers the screen is refused
        Assert.True(World.RunUntil(() => Windows.FindActiveWindowOfType<LoadingWindow>() != null), "no loading window");

        Assert.True(World.RunUntil(() => loaded.Count == 2 && !Singleton.loader.IsLoadingOrFading()), "the level change did not end");
        World.Run(1f);
        Assert.Equal(new[] { "loaded Home", "started Home" }, loaded);
        Assert.Null(Windows.FindActiveWindowOfType<LoadingWindow>());
        Assert.Equal(0, Singleton.nui.GetActivePopupsCount());
        Assert.False(Singleton.nui.fader.transform.Find("Texture").gameObject.activeSelf);
        Assert.False(TimeControl.IsPaused());
        Assert.IsType<HomeScreen>(Singleton.nui.screen);
        World.NoExceptions();
    }
}
