/*
 * One stat row: a name, a value label, an optional second value label, an optional icon and a
 * StatsProgressBar. SetInfo stores both values normalized by maxVal. It starts count-up animations
 * on the labels through SetVals, and Update eases the two bar values toward those targets.
 * PlayAppearAnimation resets that easing so the bars refill while the row fades and scales in.
 * SetSubstituteValues remaps the displayed numbers, but not the bars.
 */
using UnityEngine;

public class StatsInfoElement : NUIElement
{
    public enum Mode { Compare, Override }

    private StatsProgressBar _progressBar;
    private UISprite _statBack;
    private UISprite _line;
    private UILabel _statLabel;
    private UILabel _valLabel;
    private UILabel _alternativeValLabel;
    private UISprite _icon;
    /// <summary>
    /// Holds the appear animations so they can be stopped together and checked for playback.
    /// </summary>
    private UIAnimationList _anims = new UIAnimationList(16);

    private float _maxValue;
    private float _val;
    private float _valSmoothed;
    private float _alternativeVal;
    private float _alternativeValSmoothed;
    private float _prevVal;
    private float _prevAlternativeVal;
    /// <summary>
    /// Both substitutes must be nonzero for the remapping in SetVals to apply; a zero in either
    /// disables it.
    /// </summary>
    private float _minValSubstitute;
    private float _maxValSubstitute;

    void Awake()
    {
        this.GetComponent(out _progressBar, "StatsProgressBar");
        this.GetComponent(out _statBack, "StatBack");
        this.GetComponent(out _statLabel, "StatLabel");
        this.GetComponent(out _valLabel, "ValLabel");
        this.GetComponent(out _alternativeValLabel, "AlternativeValLabel");
        this.GetComponent(out _line, "Line");
        this.GetComponent(out _icon, "Icon");

        _icon.gameObject.SetActive(false);
    }

    public void SetInfo(string name, float val, float alternativeVal, float maxVal, Mode mode)
    {
        SetInfo(name, val, alternativeVal, maxVal, mode, null, Color.white);
    }

    public void SetInfo(string name, float val, float alternativeVal, float maxVal, Mode mode, string iconSprite, Color iconColor)
    {
        _anims.StopAndClear();
        _statLabel.text = name;

        // round by 1 decimal to avoid showing positive or negative color when 0.0 == 0.0 (because of differences in the last digit)
        bool same = Mathf.RoundToInt(10f * val) == Mathf.RoundToInt(10f * alternativeVal);
        if (same)
            val = alternativeVal;

        // Must be stored before SetVals below, which divides by it when substitutes are set.
        _maxValue = maxVal;

        if (mode == Mode.Compare)
        {
            _valLabel.color = Color.white;
            // In Compare mode the first label keeps the base value in white, and the second shows
            // the alternative, colored by whether it is higher.
            _alternativeValLabel.color = alternativeVal > val ? Singleton.nui.colors.statsPositive : Singleton.nui.colors.statsNegative;
            SetVals(val, alternativeVal);
            _alternativeValLabel.gameObject.SetActive(!same);
        }
        else if (mode == Mode.Override)
        {
            // In Override mode only one label is shown. It holds the alternative value, colored by
            // its direction of change.
            _valLabel.color = same ? Color.white : (alternativeVal > val ? Singleton.nui.colors.statsPositive : Singleton.nui.colors.statsNegative);
            _alternativeValLabel.gameObject.SetActive(false);
            SetVals(same ? val : alternativeVal);
        }

        bool doIcon = iconSprite != null;
        _icon.gameObject.SetActive(doIcon);
        if (doIcon)
        {
            _icon.spriteName = iconSprite;
            _icon.ResizeToSpriteSize(0.7f);
            _icon.color = iconColor;
        }

        _val = val / maxVal;
        _alternativeVal = alternativeVal / maxVal;

        // Keeps a visible gap on the bar. Example: 0.50 and 0.51 move the alternative to 0.52, and
        // 0.50 and 0.49 move it to 0.48.
        if (!same && Mathf.Abs(_val - _alternativeVal) < 0.02f)
            _alternativeVal = _val + Mathf.Sign(_alternativeVal - _val) * 0.02f;
    }

    public void SetSubstituteValues(float min, float max)
    {
        _minValSubstitute = min;
        _maxValSubstitute = max;
    }

    void SetVals(float val, float? alternativeVal = null)
    {
        if (_minValSubstitute != 0 && _maxValSubstitute != 0)
        {
            // Linear remap from 0..maxValue onto min..max. Example: val 5, maxValue 10, min 100,
            // max 200 gives 5*100/10+100 = 150.
            val = val * (_maxValSubstitute - _minValSubstitute) / _maxValue + _minValSubstitute;
        }

        var v = _valLabel.gameObject.GetOrAddComponent<UIAnimationCountText>();
        v.destroyOnFinish = false;
        // Whole numbers count up without decimals; others are formatted with at most one decimal.
        v.round = Mathf.Ceil(val) == val;
        // Counts from the last shown value, so a repeated SetInfo animates from the old number
        // instead of from zero.
        v.Setup(_prevVal, val, 0, 0.33f, Interpolators.EasingType.SinusoidalOut, (f) => f.ToString("0.#")).Play();
        _prevVal = val;

        if (alternativeVal != null)
        {
            float alt = alternativeVal.Value;

            if (_minValSubstitute != 0 && _maxValSubstitute != 0)
            {
                alt = alt * (_maxValSubstitute - _minValSubstitute) / _maxValue + _minValSubstitute;
            }

            var v2 = _alternativeValLabel.gameObject.GetOrAddComponent<UIAnimationCountText>();
            v2.destroyOnFinish = false;
            v2.round = Mathf.Ceil(alt) == alt;
            v2.Setup(_prevAlternativeVal, alt, 0, 0.33f, Interpolators.EasingType.SinusoidalOut, (f) => f.ToString("0.#")).Play();
            _prevAlternativeVal = alt;
        }
    }

    public void ResetSmooth()
    {
        // handled in Update
        _valSmoothed = -1f;
        // -1 sits below any normalized target, so Update sees a gap and eases the bars up from
        // there.
        _alternativeValSmoothed = -1f;
    }

    private float smoothDamping
    {
        get
        {
            // 1000000 makes the Lerp factor exceed 1, so the bars snap to their targets on the
            // next frame.
            return Singleton.quality.AdvancedUIAnimations ? 10 : 1000000;
        }
    }

    void Update()
    {
        // smooth progress bars
        if (Mathf.Abs(_valSmoothed - _val) > 0.001f)
        {
            // Easing stops once within 0.001 of the target, so the bar is no longer written every
            // frame.
            _valSmoothed = Mathf.Lerp(_valSmoothed, _val, Time.deltaTime * smoothDamping);
            _progressBar.progressValue = _valSmoothed;
        }

        if (Mathf.Abs(_alternativeValSmoothed - _alternativeVal) > 0.001f)
        {
            _alternativeValSmoothed = Mathf.Lerp(_alternativeValSmoothed, _alternativeVal, Time.deltaTime * smoothDamping);
            _progressBar.alternativeProgressValue = _alternativeValSmoothed;
        }
    }

    public void PlayAppearAnimation(float delay)
    {
        // avoid animations restarting while already visible
        if (_anims.IsPlaying())
            return;

        _anims.StopAndClear();
        ResetSmooth();

        var alpha = gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, delay, 0.3f, Interpolators.EasingType.BackIn);
        alpha.animateChildren = true;
        alpha.includeInactive = true;
        _anims.Add(alpha);

        // The back sprite grows horizontally from almost zero width, and the line below grows
        // vertically, both over 0.4 s.
        _anims.Add(_statBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1f), Vector2.one, delay, 0.4f));
        _anims.Add(_statLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f));
        _anims.Add(_statLabel.gameObject.AddComponent<UIAnimationShaderDistortionTextureLabel>().SetupPresetForText().Setup(delay + 0.4f, 0.3f));

        _anims.Add(_line.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(1f, 0.001f), Vector2.one, delay, 0.4f));
        _anims.ForEach(a => a.Play());
    }
}
