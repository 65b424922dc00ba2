// The start: the first scene's AutoLoader on an empty player loop reaches the Home screen with the new player's values.
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    public StartTests() { World.NewDevice(); }

    [Fact]
    public void The_start_reaches_the_Home_screen_with_a_new_players_values()
    {
        World.StartAtHome();

        Assert.Equal("Home", Application.loadedLevelName);
        var overlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
        Assert.NotNull(overlay);
        var texts = overlay.GetComponentsInChildren<UILabel>().Select(l => l.text).ToList();
        Assert.Contains(texts, t => t.Contains("2,000"));
        Assert.Contains(texts, t => t.Contains("lvl 1"));
        Assert.Equal(0, Singleton.nui.GetActivePopupsCount());
        World.NoExceptions();
    }

    [Fact]
    public void A_second_start_reads_the_save_back()
    {
        World.StartAtHome();
        Singleton.playerInfo.stats.SpendMoney("soft", 700, "test", "test");
        World.Run(0.5f);
        Application.Quit();

        World.Restart();
        World.StartAtHome();
        Assert.Equal(Singleton.data.common.startSoft - 700, Singleton.playerInfo.stats.softCurrency);
        World.NoExceptions();
    }
}
