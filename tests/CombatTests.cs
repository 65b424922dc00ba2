// The fight: a shot of the player's weapon hurts an enemy by what HitInfo/DamageInfo make of the weapon's damage and
// its modifiers, a kill is reported and scored; the mission's mastery conditions are kept as met or missed. The level
// is built as in MissionTests.
using System.Linq;
using UnityEngine;
using Xunit;

public class CombatTests
{
    public CombatTests() { World.NewDevice(); }

    [Fact]
    public void A_shot_hurts_by_the_weapons_damage_a_head_shot_by_its_critical_multiplier_and_a_kill_is_reported()
    {
        Level.StartFromHome("escalation-1-1", true);
        Assert.True(World.RunUntil(() => Scene.Enemies.Count == 1), "no enemy came " + Level.State());
        var thug = Scene.Enemies[0];
        var gun = (Firearm)Scene.Player.inventory.weapon;
        Character killed = null, killer = null;
        Singleton.events.onKill += (k, v, info) => { killer = k; killed = v; };

        float health = thug.health;
        Hit(gun, thug.gameObject);
        Assert.Equal(health - gun.damageToHumans, thug.health, 3);
        health = thug.health;
        Hit(gun, thug.transform.Find("chest_Bone/Head").gameObject);
        Assert.Equal(health - gun.damageToHumans * gun.criticalMultiplier, thug.health, 3);
        Assert.True(thug.IsAlive());

        // a damage boost raises the critical multiplier too
        var boost = gun.gameObject.AddComponent<DamageBoostModifier>();
        World.Run(0.1f);
        health = thug.health;
        Hit(gun, thug.transform.Find("chest_Bone/Head").gameObject);
        Assert.Equal(health - gun.damageToHumans * gun.data.criticalMultiplier * boost.criticalMultiplierModifier, thug.health, 3);
        boost.Release();

        for (int shots = 0; thug.IsAlive() && shots < 100; shots++) Hit(gun, thug.gameObject);
        Assert.False(thug.IsAlive());
        Assert.Same(thug, killed);
        Assert.Same(Scene.Player, killer);
        Assert.Empty(Scene.Enemies);
        Assert.Equal(1, Singleton.statistics.missionStatistics.totalEnemyKills);
        World.Run(5f);

        // the results count the kill, a target at 50, and that is the score kept for the player
        Cheat.CompleteMission();
        Level.LeaveFinalPopup(Level.FinalPopup());
        Assert.Equal(50, Singleton.playerInfo.statistics.globalStatistics.accumulatedTotalScore);
        World.NoExceptions();
    }

    [Fact]
    public void Completing_a_story_mission_keeps_the_mastery_conditions_it_met_and_not_the_one_it_missed()
    {
        var mission = Level.StartFromHome("story-1-1");
        var missions = Singleton.playerInfo.missions;
        Assert.Contains("kill_with_tap_to_fire", mission.masteryConditions);

        Cheat.CompleteMission();
        Level.LeaveFinalPopup(Level.FinalPopup(), false);
        Assert.True(missions.IsMasteryConditionFulfilled(mission, "complete"));
        Assert.True(missions.IsMasteryConditionFulfilled(mission, "complete_in_time"));
        Assert.False(missions.IsMasteryConditionFulfilled(mission, "kill_with_tap_to_fire"));
        Assert.Equal(2, missions.GetTotalMasteryPoints());
        World.NoExceptions();
    }

    // what the projectile manager does when the weapon's bullet meets a collider (the physics stand-in finds none)
    static void Hit(Firearm gun, GameObject target)
    {
        var at = target.transform.position;
        var hit = new RaycastHit { collider = target.collider, point = at };
        var velocity = (at - Scene.Player.transform.position).normalized * gun.muzzleVelocity;
        gun.OnCollideProjectile(target, ref hit, ref at, ref velocity);
    }
}
