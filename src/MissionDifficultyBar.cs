/*
 * Shows a mission difficulty as a row of bar sprites plus a localized label. Awake collects the
 * child sprites left to right, and setting difficulty fills bars up to its index in that level's
 * color.
 */
using System;
using UnityEngine;
using Zenmetor.Localization;

public class MissionDifficultyBar : MonoBehaviour
{
    public Color colorEmpty;
    public Color colorEasy;
    public Color colorNormal;
    public Color colorHard;

    private UISprite[] _bars;
    private UILabel _label;

    Mission.Difficulty _difficulty;

    void Awake()
    {
        _bars = gameObject.GetComponentsInChildren<UISprite>();
        // Sorted by local x, so index 0 is the leftmost bar.
        Array.Sort(_bars, (b1, b2) => b1.transform.localPosition.x.CompareTo(b2.transform.localPosition.x));
        this.GetComponent(ref _label, "Label");
    }

    public Mission.Difficulty difficulty
    {
        get
        {
            return _difficulty;
        }
        set
        {
            _difficulty = value;
            SetDifficulty(difficulty);
        }
    }

    private void SetDifficulty(Mission.Difficulty difficulty)
    {
        for (int i=0; i<_bars.Length; i++)
        {
            // Bar i lights when i ≤ the enum's integer value, so a value of 1 lights the two
            // leftmost bars.
            ToggleBar(_bars[i], i <= (int)difficulty, difficulty);
        }
        _label.text = Mission.DifficultyToString(difficulty);
    }

    void ToggleBar(UISprite bar, bool on, Mission.Difficulty difficulty)
    {
        bar.spriteName = on ? "DifficultyFull" : "DifficultyEmpty";
        // Lit bars use the Easy or Normal color; any other difficulty uses colorHard.
        bar.color = on ? difficulty == Mission.Difficulty.Easy ? colorEasy : (difficulty == Mission.Difficulty.Normal ? colorNormal : colorHard) : colorEmpty;
    }
}
