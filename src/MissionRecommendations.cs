/*
 * Rates how well the equipped weapon, suit upgrades and weapon type fit a mission at a chosen
 * challenge difficulty. Each rating is shown as a colored icon, a numbered check sprite and a tip
 * that opens on tap. PowerDelta and SuitDelta read per-difficulty offsets from the mission's
 * diffMod; DifficultyPower and DifficultySuit turn the adjusted requirements into ratings. Init
 * computes all three ratings, wires each button to SetTipOnIcon, then opens the tip for the worst
 * rating. SetTipOnIcon stops the previous tip's animations before starting new ones.
 */
using UnityEngine;
using UIUtil = UI.Util;
using Zenmetor.Localization;
using System;
using System.Linq;

public class MissionRecommendations : MonoBehaviour
{
    /// <summary>
    /// Min and Max alias Easy and Restricted; they bound the clamping and the shadow lerp.
    /// </summary>
    public enum Difficulty
    {
        Min = 0,
        Easy = 0,
        Challenging = 1,
        Hard = 2,
        Extreme = 3,
        Restricted = 4,
        Max = 4,
    }

    public UISimpleButton suitButton, powerButton, weaponButton;
    public UISprite suitIcon, powerIcon, weaponIcon;
    public UISprite suitCheck, powerCheck, weaponCheck;
    public UISprite tipBack, tipArrow;
    public UILabel tipLabel, tipTitle;
    public Color[] tipColors;

    public Difficulty difficultyPower { get; private set; }
    public Difficulty difficultySuit { get; private set; }
    public Difficulty difficultyWeapon { get; private set; }

    MissionData _mission;
    /// <summary>
    /// Holds the current tip's animations, so the next tip can stop and clear them.
    /// </summary>
    UIAnimationList _anims = new UIAnimationList(16);

    void Awake()
    {
        
    }

    public static float PowerDelta(MissionData m, Mission.Difficulty d)
    {
	    // int.Parse throws FormatException on a non-numeric entry. Non-training missions get 0.
	    // For training missions, Easy, Normal and Hard read positions 0, 1 and 2 through
	    // Util.Peek, with 0, 2 and 4 as its third argument; other difficulties get 0.
	    var modifiers = Util.HumanListToList(m.diffMod).Select(s => int.Parse(s)).ToList();
	    if (!m.IsTraining())
	        return 0;
	    else if (d == Mission.Difficulty.Easy)
	        return Util.Peek(modifiers, 0, 0);
	    else if (d == Mission.Difficulty.Normal)
	        return Util.Peek(modifiers, 1, 2);
	    else if (d == Mission.Difficulty.Hard)
	        return Util.Peek(modifiers, 2, 4);
	    else
	        return 0;
    }

    public static float SuitDelta(MissionData m, Mission.Difficulty d)
    {
	    // Same scheme as PowerDelta, but reads positions 3, 4 and 5.
	    var modifiers = Util.HumanListToList(m.diffMod).Select(s => int.Parse(s)).ToList();
	    if (!m.IsTraining())
	        return 0;
	    else if (d == Mission.Difficulty.Easy)
	        return Util.Peek(modifiers, 3, 0);
	    else if (d == Mission.Difficulty.Normal)
	        return Util.Peek(modifiers, 4, 2);
	    else if (d == Mission.Difficulty.Hard)
	        return Util.Peek(modifiers, 5, 4);
	    else
	        return 0;
    }

    public static Difficulty DifficultyPower(MissionData m, Mission.Difficulty d)
    {
        var weaponData = Singleton.playerInfo.weapons.GetEquippedWeaponData();
        // float.MinValue is prepended as a catch-all threshold, and Union also drops duplicate
        // ratios.
        var ratios = new[] { float.MinValue }.Union(MissionOption.powerRatios).ToList();
        // Equipped weapon power over required power; for example, 120 against 100 + 0 gives 1.2.
        float ratio = weaponData.power / (m.power + PowerDelta(m, d));
        // Searches the thresholds from last to first and takes the index of the first one the
        // ratio reaches. If powerRatios is {a,b,c} ascending, the search order is
        // {c,b,a,MinValue}: a ratio ≥ c gives Easy and one below a gives Extreme.
        int difficulty = ratios.AsEnumerable().Reverse().ToList().FindIndex(r => ratio >= r);
        return (Difficulty)Mathf.Clamp(difficulty, (int)Difficulty.Min, (int)Difficulty.Max);
    }

    public static Difficulty DifficultySuit(MissionData m, Mission.Difficulty d)
    {
        var mod = m.suit + SuitDelta(m, d);
        // Rates by how many levels the requirement exceeds the suit upgrade level. Example:
        // requirement 5 at level 3 gives 2, which is Hard. The int cast truncates toward zero, so
        // 0.5 gives Easy; negatives clamp to Easy and 4 or more to Restricted.
        float difficulty = mod - Singleton.playerInfo.upgrades.GetSuitUpgradesLevel();
        return (Difficulty)Mathf.Clamp((int)difficulty, (int)Difficulty.Min, (int)Difficulty.Max);
    }

    public void Init(MissionData mission, Mission.Difficulty difficulty)
    {
        _mission = mission;

        var weaponData = Singleton.playerInfo.weapons.GetEquippedWeaponData();

        difficultyPower = DifficultyPower(mission, difficulty);
        SetCheck(powerCheck, difficultyPower);
        powerButton.onClick = () =>
        {
            SetTipOnIcon(powerIcon, Strings.GetStringFormat("Weapon with firepower {0:0} recommended.", UIUtil.FpSymbol + (int)(mission.power + PowerDelta(mission, difficulty))), difficultyPower);
        };
        // The color index wraps around tipColors; the button background uses the same color at
        // 0.33 alpha.
        powerIcon.color = tipColors[(int)difficultyPower % tipColors.Length];
        powerButton.background.color = powerIcon.color.SetA(0.33f);

        difficultySuit = DifficultySuit(mission, difficulty);
        SetCheck(suitCheck, difficultySuit);
        suitButton.onClick = () =>
        {
            SetTipOnIcon(suitIcon, Strings.GetStringFormat("Suit level {0:0} recommended.", UIUtil.SuitSymbol + (mission.suit + SuitDelta(mission, difficulty))), difficultySuit);
        };
        suitIcon.color = tipColors[(int)difficultySuit % tipColors.Length];
        suitButton.background.color = suitIcon.color.SetA(0.33f);

        // A story mission is Restricted when the weapon tier differs from the mission tier, unless
        // the weapon tier is 0. This holds even when the weapon button ends up hidden.
        difficultyWeapon = mission.IsStory() && mission.tier != weaponData.tier && weaponData.tier != 0 ? Difficulty.Restricted : Difficulty.Easy;
        weaponButton.gameObject.SetActive(!string.IsNullOrEmpty(_mission.needWeaponType));
        if (weaponButton.gameObject.activeSelf)
        {
            // Enum.Parse throws if needWeaponType is not a WeaponData.Type name.
            var neededType = (WeaponData.Type)Enum.Parse(typeof(WeaponData.Type), _mission.needWeaponType);
            weaponIcon.spriteName = neededType.ToSpriteName();
            weaponIcon.ResizeToSpriteSize();
            // A wrong weapon type also restricts.
            if (weaponData.type != neededType || (mission.IsStory() && weaponData.tier != mission.tier && weaponData.tier != 0))
                difficultyWeapon = Difficulty.Restricted;
            SetCheck(weaponCheck, difficultyWeapon);               
            weaponButton.onClick = () =>
            {
                SetTipOnIcon(weaponIcon, Strings.GetStringFormat("{0} is needed", neededType.ToLocalizedName()), difficultyWeapon);
            };
            weaponIcon.color = tipColors[(int)difficultyWeapon % tipColors.Length];
            weaponButton.background.color = weaponIcon.color.SetA(0.33f);
        }

        UnityEngine.Debug.Log(string.Format("power: {0}, suit: {1}, req: {2}, diff: {3}", difficultyPower, difficultySuit, difficultyWeapon, difficulty.ToStringShort()));

        // Opens the tip for the highest rating: power wins ties, and suit beats weapon only when
        // strictly higher. If weapon wins but its button is hidden, the tip is hidden.
        if (difficultyPower >= difficultySuit && difficultyPower >= difficultyWeapon)
            powerButton.onClick();
        else if (difficultySuit > difficultyWeapon)
            suitButton.onClick();
        else if (weaponButton.gameObject.activeSelf)
            weaponButton.onClick();
        else
            SetTipOnIcon(null, null, Difficulty.Easy);
    }

    private void SetCheck(UISprite sprite, Difficulty difficulty)
    {
        // The check sprite number is the rating + 1: Easy uses RecommendationIcon1 and Restricted
        // uses RecommendationIcon5.
        sprite.spriteName = "RecommendationIcon" + ((int)difficulty + 1).ToString();
        sprite.ResizeToSpriteSize();
    }

    void SetTipOnIcon(UISprite icon, string text, Difficulty difficulty)
    {
        // A null icon hides the tip's parent and returns, without stopping running animations.
        tipBack.cachedTransform.parent.gameObject.SetActive(icon != null);

        if (icon == null)
            return;

        _anims.StopAndClear();

        // The arrow slides to the icon parent's x and keeps its own y.
        var pointerPos = new Vector2(icon.cachedTransform.parent.localPosition.x, tipArrow.cachedTransform.localPosition.y);
        _anims.Add(tipArrow.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup
            (tipArrow.cachedTransform.localPosition, pointerPos, 0.3f, 0.5f, Interpolators.EasingType.ExponentialOut));

        tipLabel.text = text;
        var color = tipColors[(int)difficulty % tipColors.Length];
        tipTitle.color = color;
        tipLabel.color = color;
        tipTitle.text = difficulty == Difficulty.Easy ? Strings.GetString("EASY") :
                        difficulty == Difficulty.Challenging ? Strings.GetString("CHALLENGING") :
                        difficulty == Difficulty.Hard ? Strings.GetString("HARD") :
                        difficulty == Difficulty.Extreme ? Strings.GetString("EXTREME") :
                        difficulty == Difficulty.Restricted ? Strings.GetString("RESTRICTED") :
                        "?";
        // Brightness runs from 0.70 for Easy down to 0.20 for Restricted; Hard (2) gives 0.45.
        float level = Mathf.Lerp(0.20f, 0.70f, Mathf.InverseLerp((float)Difficulty.Max, (float)Difficulty.Min, (float)difficulty));
        var shadowColor = new Color(level, level, level, 1f);

        // The back grows from nearly zero width to full over 0.4 s.
        _anims.Add(tipBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup
            (new Vector2(0.001f, 1f), Vector2.one, 0f, 0.4f, Interpolators.EasingType.Linear));

        const float textAnimDuration = 0.4f;
        const float textAnimDelay = 0.3f;
        // Label and title both type out after 0.3 s, over 0.4 s.
        _anims.Add(tipLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup
            (textAnimDelay, textAnimDuration, Interpolators.EasingType.Linear));
        _anims.Add(AnimationPresets.SetupPresetForText(tipLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>())
            .Setup(0.4f, 0.4f, Interpolators.EasingType.Linear));

        _anims.Add(tipTitle.gameObject.AddComponent<UIAnimationTypingText>().Setup
            (textAnimDelay, textAnimDuration, Interpolators.EasingType.Linear));
        _anims.Add(AnimationPresets.SetupPresetForText(tipTitle.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>())
            .Setup(0.4f, 0.4f, Interpolators.EasingType.Linear));

        _anims.Play();
    }
}
