/*
 * Cover-waiting step whose next step is HowToFocusPart3. The counts come from Init.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_HowToFocusPart2 : TutorialScript_Base_WaitForEnemyTakeCover<TutorialScript_HowToPlay_HowToFocusPart3>
{
    public TutorialScript_HowToPlay_HowToFocusPart2()
    {
    }
}
