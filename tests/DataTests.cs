// The config tables: ConfigsToData turns a Converted/*.yaml.txt table into rows, Data loads them all.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

public class DataTests
{
    public DataTests() { World.NewDevice(); }

    [Fact]
    public void A_table_becomes_rows_keyed_by_their_first_column()
    {
        Dictionary<string, LevelData> levels = null;
        ConfigsToData.Load(ref levels, "levels");

        Assert.Equal(250, levels["2"].nextLevelXP);
        Assert.Equal("2", levels["2"].id);
        Assert.True(levels.Keys.Count >= 10);
    }

    [Fact]
    public void A_stable_id_joins_the_named_columns()
    {
        Dictionary<string, MissionData> missions = null;
        ConfigsToData.Load(ref missions, "missions");

        var story = missions["story-1-1"];
        Assert.Equal("story", story.@class);
        Assert.Equal(1, story.tier);
    }

    [Fact]
    public void Data_loads_every_table_and_the_start_values()
    {
        World.Boot();

        var data = Singleton.data;
        Assert.True(data.common.startSoft > 0);
        Assert.NotNull(Data.Mission("story-1-1"));
        Assert.Null(Data.Mission("no-such-mission"));
        Assert.Contains(data.MissionsOfClassTier("training", 1), m => m.IsTraining());
        World.NoExceptions();
    }

    [Fact]
    public void On_a_device_whose_locale_writes_a_decimal_comma_the_tables_read_their_numbers_alike()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            World.Boot();
            Assert.Equal(1.2f, Singleton.data.weapons["smg1"].accuracyBase);
            Assert.Equal(new[] { 0.5f, 0.75f, 1f }, MissionOption.powerRatios);
            Assert.Equal(0.5f, MissionOption.modCapFrom);
            World.NoExceptions();
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }
}
