/*
 * Holds the fight until enough enemies have taken cover, then starts T. Init sets how many enemies
 * must be in cover and whether the player must be in cover too. Four times a second, Update makes
 * every enemy invulnerable and counts the Bot enemies in any cover. When the count reaches the
 * target, the player condition holds and the HUD is active, it makes the enemies vulnerable again
 * and hands over.
 */
using UnityEngine;

public class TutorialScript_Base_WaitForEnemyTakeCover<T> : TutorialScript
    where T : TutorialScript
{
    private int _waitForNumberOfEnemies;
    private bool _waitForPlayerInCover;

    public void Init(int waitForNumberOfEnemies, bool waitForPlayerInCover)
    {
        _waitForNumberOfEnemies = waitForNumberOfEnemies;
        _waitForPlayerInCover = waitForPlayerInCover;
    }

    private void Update()
    {
        if (Util.DoRarely(this, "UPD", 0.25f))
        {
            //Make enemies invulnerable while they are taking cover
            foreach (var enemy in Scene.Enemies)
            {
                if (!enemy.isInvulnerable)
                {
                    enemy.isInvulnerable = true;
                }
            }

            if (Scene.Enemies.Count >= _waitForNumberOfEnemies)
            {
                int inCoverCounter = 0;
                foreach (var enemy in Scene.Enemies)
                {
                    // Only Bot enemies count, so other Character types add nothing to the total.
                    if (enemy is Bot && (enemy as Bot).IsInCoverAny())
                    {
                        inCoverCounter++;
                    }
                }
                if (inCoverCounter >= _waitForNumberOfEnemies)
                {
                    if ((!_waitForPlayerInCover || (_waitForPlayerInCover && Scene.Player.IsInCoverAny())) &&
                         Singleton.nui.hud.gameObject.activeSelf)
                    {
                        foreach (var enemy in Scene.Enemies)
                        {
                            enemy.isInvulnerable = false;
                        }

                        Next<T>();
                    }
                }
            }
        }
    }
}
