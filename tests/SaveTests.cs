// The save: a new player's start values, kept across a restart; a corrupted save starts over.
using System.IO;
using Xunit;

public class SaveTests
{
    public SaveTests() { World.NewDevice(); }

    [Fact]
    public void A_new_player_starts_from_the_common_start_values_and_keeps_them_across_a_restart()
    {
        World.Boot();
        var common = Singleton.data.common;
        var stats = Singleton.playerInfo.stats;
        Assert.Equal(common.startSoft, stats.softCurrency);
        Assert.Equal(common.startHard, stats.hardCurrency);
        Assert.Equal(common.startWeapon, Singleton.playerInfo.weapons.GetEquippedWeapon());
        Assert.Equal(common.maxEnergy, stats.energy);

        Assert.True(stats.SpendMoney("soft", 150, "test", "test"));
        Singleton.playerInfo.consumables.AddConsumable("medkit", 2);
        World.Run(0.5f);
        Assert.True(File.Exists(Path.Combine(World.SaveFolder, Const.SaveFileName)));

        World.Restart();
        World.Boot();
        Assert.Equal(common.startSoft - 150, Singleton.playerInfo.stats.softCurrency);
        Assert.Equal(common.startMedkits + 2, Singleton.playerInfo.consumables.GetConsumableCount("medkit"));
        Assert.Equal(common.startHard, Singleton.playerInfo.stats.hardCurrency);
        World.NoExceptions();
    }

    [Fact]
    public void A_corrupted_save_starts_a_new_player()
    {
        World.Boot();
        Singleton.playerInfo.stats.SpendMoney("soft", 500, "test", "test");
        World.Run(0.5f);
        World.Restart();
        File.WriteAllText(Path.Combine(World.SaveFolder, Const.SaveFileName), "<SaveData><stats>broken");

        World.Boot();
        Assert.Equal(Singleton.data.common.startSoft, Singleton.playerInfo.stats.softCurrency);
    }

    [Fact]
    public void Spending_more_than_the_player_has_is_refused()
    {
        World.Boot();
        var stats = Singleton.playerInfo.stats;
        int soft = stats.softCurrency;

        Assert.False(stats.IsEnoughMoney("soft", soft + 1));
        Assert.False(stats.SpendMoney("soft", soft + 1, "test", "test"));
        Assert.Equal(soft, stats.softCurrency);
    }
}
