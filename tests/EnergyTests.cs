// Energy comes back with the time the device was away, at the rate of the common data, up to its maximum.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class EnergyTests
{
    public EnergyTests() { World.NewDevice(); }

    // the device is put away with no energy and started again after some minutes
    static float EnergyAfter(double minutesAway)
    {
        World.Boot();
        Singleton.playerInfo.stats.energy = 0f;
        Singleton.playerInfo.Save();
        World.Run(0.5f);
        World.Restart();

        var path = Path.Combine(World.SaveFolder, Const.SaveFileName);
        var ticks = DateTime.UtcNow.AddMinutes(-minutesAway).Ticks;
        File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), "lastEnergyUpdateTime=\"\\d+\"", "lastEnergyUpdateTime=\"" + ticks + "\""));

        World.Boot();
        World.Run(3f);
        return Singleton.playerInfo.stats.energy;
    }

    [Fact]
    public void Energy_regenerates_with_the_minutes_away()
    {
        float energy = EnergyAfter(10);

        var common = Singleton.data.common;
        Assert.InRange(energy, 10 * common.energyIncreasePerMin - 0.05f, 10 * common.energyIncreasePerMin + 0.05f);
        World.NoExceptions();
    }

    [Fact]
    public void Energy_stops_at_its_maximum()
    {
        float energy = EnergyAfter(100000);

        Assert.Equal(Singleton.data.common.maxEnergy, energy);
    }
}
