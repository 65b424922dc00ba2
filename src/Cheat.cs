/*
 * Static debug actions that act on the running scene through Scene and on saved progress through
 * Singleton.playerInfo. Only DamagePlayer checks Scene.Exists before touching the scene. The
 * unlock and upgrade actions mark missions or upgrade nodes complete and adjust statistics. The
 * overheat setting lives in a static field, so ApplyOverheatCheat can apply it again to the
 * current inventory.
 */
using System.Linq;
using UnityEngine;

public static class Cheat
{
    public static void InvulnerablePlayer()
    {
        Util.Invert(ref Singleton.settings.InvulnerablePlayer);
    }

    public static void DamagePlayer()
    {
        if (Scene.Exists())
        {
            // Sets health to a fixed 100 rather than subtracting from it.
            Scene.Player.health = 100;
        }
    }

    public static void KillEnemies()
    {
        foreach (var c in Scene.Enemies)
        {
            // The damage type index is random in 0..3, because integer Random.Range excludes its
            // upper bound, and the damage of 1,000,000 is applied to each enemy in Scene.Enemies.
            c.OnDamage(new HitInfo(1000000, (DamageInfo.Type)Random.Range(0, 4), WeaponData.AmmoType.Jacketed, Scene.Player, Util.Range(20f, 800f) * Util.RandomInCircle(), 0f, 0f, 100f, 1f, c.Center()));
        }
    }

    public static void LaunchWave()
    {
        // Spawns three enemies. Each is picked at random from enemy ids without the hostage mod
        // and placed under the object returned for "/CheatsWave".
        for (int i = 0; i < 3; i++)
        {
            Scene.Hive.Spawn(Util.RandomFrom(Singleton.data.enemies.Values.Where(e => ! e.HasMod("hostage")).Select(e => e.id)), Util.FindOrCreate("/CheatsWave"));
        }
    }

    public static void SpawnEnemy()
    {
        CheatsPopup.Open().OpenEnemies();
    }

    public static void LoadLevel()
    {
        CheatsPopup.Open().OpenMissions();
    }
    
    public static void Resupply()
    {
        ResupplyAmmo.ResupplyAll(Scene.Player.inventory, 1f);
    }

    public static void CompleteMission()
    {
        // During the tutorial, turns every HUD button and touch zone back on and clears the tips
        // before completing, so the HUD does not stay in its tutorial state.
        if (Tutorial.IsRunning())
        {
            Singleton.nui.hud.isDroneButtonVisible = true;
            Singleton.nui.hud.isRepairButtonVisible = true;
            Singleton.nui.hud.isPointShootingButtonVisible = true;
            Singleton.nui.hud.isScanButtonVisible = true;
            Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
            Singleton.nui.hud.isChangeCoverRightButtonVisible = true;
            Singleton.nui.hud.isRightTouchZoneTipVisible = false;
            Singleton.nui.hud.isLeftTouchZoneTipVisible = false;
            Singleton.nui.hud.hudTouch.isLeftZoneEnabled = true;
            Singleton.nui.hud.hudTouch.isRightZoneEnabled = true;
            Singleton.nui.hud.ShowLeftTip(string.Empty);
            Singleton.nui.hud.ShowRightTip(string.Empty);
            Singleton.nui.hud.ShowCenterTip(string.Empty);
        }

        Scene.Mission.SendMessage("MissionCompleted");
    }

    public static void FailMission()
    {
        Scene.Mission.SendMessage("MissionFailed", Mission.ExitReason.FailurePlayerKilled);
    }

    public static void CompleteTask()
    {
        Scene.Mission.BroadcastMessage("OnTaskCompleted");
    }

    /// <summary>
    /// Being static, the setting outlives any single inventory. Weapons in a new inventory get the
    /// modifier only when ApplyOverheatCheat runs again.
    /// </summary>
    public static bool isOverheatDisabled = false;

    public static void ToggleOverheat()
    {
        isOverheatDisabled = !isOverheatDisabled;
        ApplyOverheatCheat();
    }

    public static void ApplyOverheatCheat()
    {
        var inventory = Scene.Player.inventory;

        if (isOverheatDisabled)
        {
            // GetOrAdd avoids a second modifier on a weapon that already has one.
            inventory.weapons.ForEach((w) => w.gameObject.GetOrAddComponent<OverheatDisabledModifier>());
        }
        else
        {
            inventory.weapons.ForEach((w) => w.gameObject.SafeDestroyComponent<OverheatDisabledModifier>());
        }
    }

    public static void ShowLog()
    {
    }

    public static void UnlockStory()
    {
        // Completes every story mission not yet completed, then sets the story count to a fixed 25
        // instead of adding to it. The total missionsCompleted is left unchanged.
        Singleton.data.missions.Values
            .Where((m) => m.IsStory()).Select((m) => m.id)
            .ToList().Except(Singleton.playerInfo.missions.CompletedOf("story"))
            .ToList().ForEach((id) => Data.Mission(id).Complete());

        Singleton.playerInfo.statistics.globalStatistics.missionsCompletedByClass["story"] = 25;
    }

    public static void UnlockStorySingle()
    {
        // Completes only the next story mission, if there is one, and raises both the total count
        // and the story count. The story entry is created at 1 when it is missing.
        MissionData nextMission = Singleton.playerInfo.missions.nextStory;

        if (nextMission != null)
        {
            nextMission.Complete();
            GlobalStatistics stat = Singleton.playerInfo.statistics.globalStatistics;
            stat.missionsCompleted++;

            if (stat.missionsCompletedByClass.ContainsKey("story"))
            {
                stat.missionsCompletedByClass["story"] = stat.missionsCompletedByClass["story"] + 1;
            }
            else
            {
                stat.missionsCompletedByClass.Add("story", 1);
            }            
        }
    }



    public static void GetAndUpgradeAllWeapons()
    {
        foreach (ShopConfigItem item in Singleton.shopData.shopConfig.items)
        {
            var weaponItem = item as WeaponShopItem;

            if (weaponItem != null)
            {
                string treeId = weaponItem.GetUpgradeTreeId();
                string entityId = weaponItem.GetUpgradeTreeEntity();
                weaponItem.Give();

                // Completes each unfinished node of the weapon's tree for its entity and sets
                // completePlayed on the player's record for that node. Nodes that are already
                // complete are skipped, flag included.
                foreach (UpgradeTreeData.NodeData upgrade in Singleton.data.upgradeTrees[treeId].GetAllNodes())
                {
                    if (upgrade.IsCompleted(entityId))
                    {
                        continue;
                    }
                    upgrade.CompleteUpgrade(entityId);
                    Singleton.playerInfo.upgrades.GetUpgrade(weaponItem.id, upgrade).completePlayed = true;
                }
            }
        }
    }

    /// <summary>
    /// Unlike the weapon loop, this completes every node of the stats tree for "player" without
    /// checking whether it is already complete.
    /// </summary>
    public static void UpgradeSuitMax()
    {
        foreach (var upgrade in Singleton.data.upgradeTrees["stats"].GetAllNodes())
        {
            upgrade.CompleteUpgrade("player");
            Singleton.playerInfo.upgrades.GetUpgrade("player", upgrade).completePlayed = true;
        }
    }
}
