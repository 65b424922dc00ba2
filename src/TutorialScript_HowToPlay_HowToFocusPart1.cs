using UnityEngine;

/// <summary>
/// Does nothing until the next stage starts. Then it hands over to the cover wait with three
/// enemies and the player in cover.
/// </summary>
public class TutorialScript_HowToPlay_HowToFocusPart1 : TutorialScript_HowToPlay_EnemyAppearanceController
{
    public TutorialScript_HowToPlay_HowToFocusPart1()
    {
    }

    #region Unity Methods

    private void Awake()
    {
    }

    protected override void Start()
    {
        Singleton.events.onStageStarted += OnStageStarted;

        onDestroyDelegate += () =>
                {
                    // sometimes this event onStageStarted is called when the game is leaving tutorial, and tutorial scripts were destroyed.
                    // probably onDestroy is called after singletons are destroyed.
                    if (Singleton.Exists())
                        Singleton.events.onStageStarted -= OnStageStarted;
                };

        base.Start();
    }

    #endregion

    #region UI Callbacks

    private void OnStageStarted(int stageId)
    {
        Next<TutorialScript_HowToPlay_HowToFocusPart2>().Init(3, true);
    }

    #endregion
}
