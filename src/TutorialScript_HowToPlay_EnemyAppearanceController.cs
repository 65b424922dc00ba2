/*
 * Step base whose Start and OnCharacterAdded hooks do nothing here.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_EnemyAppearanceController : TutorialScript
{
    protected virtual void Start()
    {
    }

    protected void OnCharacterAdded(Character character)
    {
    }
}
