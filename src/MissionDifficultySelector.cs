/*
 * Builds a grid row of Easy, Normal and Hard buttons and keeps at most one highlighted. Clicking a
 * button highlights it and then raises onDifficultySelected; calling SelectDifficulty directly
 * only moves the highlight. Normal and Hard start disabled until their side tutorials are
 * completed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UIUtil = UI.Util;
using Zenmetor.Localization;

public class MissionDifficultySelector : MonoBehaviour
{
    private Dictionary<Mission.Difficulty, MissionDifficultyButton> _buttons = new Dictionary<Mission.Difficulty, MissionDifficultyButton>();
    private MissionDifficultyButton _selectedButton;

    private UIGridLayout _layout;

    /// <summary>
    /// Starts as a no-op delegate, so the click handler can invoke it without a null check.
    /// </summary>
    public Action<Mission.Difficulty> onDifficultySelected = (a) => { };

    void Awake()
    {
        _layout = gameObject.AddComponent<UIGridLayout>();
        _layout.Width = 560;

        AddButton(Mission.Difficulty.Easy);
        var mediumButton = AddButton(Mission.Difficulty.Normal);

        var stats = Singleton.playerInfo.stats;
        mediumButton.isDisabled = !stats.IsSideTutorialCompleted(Events.GameFeature.MediumChallengeMission);
        var hardButton = AddButton(Mission.Difficulty.Hard);
        hardButton.isDisabled = !stats.IsSideTutorialCompleted(Events.GameFeature.HardChallengeMission);
    }

    public MissionDifficultyButton GetMissionDifficultyButton(Mission.Difficulty difficulty)
    {
        // Throws KeyNotFoundException for a difficulty that Awake did not add.
        return _buttons[difficulty];
    }

    public void SelectDifficulty(Mission.Difficulty difficulty)
    {
        // Clears the previous highlight first, so selecting the same difficulty again leaves it
        // highlighted.
        if (_selectedButton != null)
            _selectedButton.selected = false;

        _selectedButton = _buttons[difficulty];
        _selectedButton.selected = true;
    }

    MissionDifficultyButton AddButton(Mission.Difficulty difficulty)
    {
        var btn = Util.CreateGameObject<MissionDifficultyButton>();
        Util.SetParentAndReset(btn.cachedTransform, transform);
        btn.SetText(Mission.DifficultyToString(difficulty));
        // Each lambda captures its own difficulty parameter, so every button reports its own
        // level.
        btn.onClick = () =>
            {
                SelectDifficulty(difficulty);
                onDifficultySelected(difficulty);
            };
        btn.selected = false;
        _buttons.Add(difficulty, btn);

        _layout.AddItemInRow(btn.gameObject);
        return btn;
    }
}
