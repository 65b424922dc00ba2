/*
 * Shows a clickable, floating map pin for one mission class: its icon, localized name, progress
 * count or daily countdown, and an animated selection highlight. Awake finds child widgets by
 * name, adds a scaling button that forwards clicks to onClick, and attaches three animations to
 * the Selection sprite. Init must run after Awake. It stores the class and tier, sizes label backs
 * and the selection to the name, and reads mission progress to pick faded alphas. It then
 * deselects and calls RefreshView, which applies colors and sprites from the shared icon settings.
 * Each frame, LateUpdate turns the pin toward the map camera and bobs it with per-axis sine waves.
 */
using UnityEngine;
using System;
using Zenmetor.Localization;

public class MapIcon : NUIElement
{
    /// <summary>
    /// Alpha multiplier for the icon and text of finished missions, and for the icon while the
    /// daily timer runs.
    /// </summary>
    const float fadeFactor = 0.4f;

    // Because who knows better what size should it be?
    public const float WorldScale = 0.005f;

    private UISprite _back;
    private UISprite _arrow;
    private UISprite _icon;
    private UILabel _nameLabel;
    private UILabel _infoLabel;
    private UISprite _labelBack;
    private UISprite _labelBackBig;
    private UISprite _selection;
    private UIProgressBarWithBack _progressBar;

    private UIAnimationScaleAbsolute _selectionScaleAnim;
    private UIAnimationAlpha _selectionAlphaAnim;
    private UIAnimationAlpha _selectionLoopedAlphaAnim;

    /// <summary>
    /// Random phase in the 0–100 second range, so pins created in the same frame do not bob in
    /// step.
    /// </summary>
    private float _timeRandShift;

    private UIBaseButton _button;
    public Action<MapIcon> onClick;

    private Vector2 _selectionScale;

    /// <summary>
    /// Computed in Init and applied in RefreshView, which multiplies back and arrow alpha by it.
    /// </summary>
    private float _iconAlpha = 1f;
    private float _textAlpha = 1f;

    /// <summary>
    /// Angular frequency per axis for the sine bobbing in LateUpdate; oscillationAmplitude scales
    /// each axis of the result.
    /// </summary>
    [Compact]
    public Vector3 oscillationFreq = Vector3.one;
    [Compact]
    public Vector3 oscillationAmplitude = Vector3.one;

    /// <summary>
    /// When false, LateUpdate skips the daily countdown, camera facing and bobbing.
    /// </summary>
    public bool isOnMap = true;

    public string missionClass { get; private set; }
    public int tier { get; private set; }

    public Transform selectionTransfrom
    {
        get { return _selection.transform; }
    }

    void Awake()
    {
        // Back and Icon are required, because RefreshView uses them without null checks; the other
        // children may be missing and stay null, so later code checks them.
        GetComponent(ref _back, "Back");
        this.TryGetComponent(ref _arrow, "Arrow");
        GetComponent(ref _icon, "Icon");
        this.TryGetComponent(ref _nameLabel, "NameLabel");
        this.TryGetComponent(ref _infoLabel, "InfoLabel");
        this.TryGetComponent(ref _labelBack, "LabelBack");
        this.TryGetComponent(ref _labelBackBig, "LabelBackBig");
        this.TryGetComponent(ref _selection, "Selection");
        this.TryGetComponent(ref _progressBar, "ProgressBar");

        _timeRandShift = UnityEngine.Random.Range(0f, 100f);

        _button = gameObject.GetOrAddComponent<UIBaseButtonWithScale>();
        _button.pressSound = "menu_map_click";
        // The lambda reads onClick at click time, so handlers assigned after Awake are still
        // reached.
        _button.onClick += () =>
        {
            if (onClick != null)
                onClick(this);
        };

        if (_selection != null)
        {
            // Stores the authored size as the target of the grow animation; Init may widen its x.
            _selectionScale = new Vector2(_selection.GetWidth(), _selection.GetHeight());
            _selectionScaleAnim = _selection.gameObject.AddComponent<UIAnimationScaleAbsolute>();
            _selectionScaleAnim.destroyOnFinish = false;
            _selectionAlphaAnim = _selection.gameObject.AddComponent<UIAnimationAlpha>();
            _selectionAlphaAnim.destroyOnFinish = false;

            // A second alpha animation that loops ping-pong to pulse the highlight, separate from
            // the one-shot fade.
            _selectionLoopedAlphaAnim = _selection.gameObject.AddComponent<UIAnimationAlpha>();
            _selectionLoopedAlphaAnim.destroyOnFinish = false;
            _selectionLoopedAlphaAnim.pingPong = true;
            _selectionLoopedAlphaAnim.looped = true;
        }
    }

    /// <summary>
    /// Starts true, so the `selected = false` in Init counts as a change and runs the hide
    /// animation.
    /// </summary>
    bool _selected = true;
    public bool selected
    {
        get { return _selected; }
        set
        {
            // Without a Selection child nothing happens, and _selected keeps its old value.
            if (_selected != value && _selection != null)
            {
                _selected = value;

                // The pulse is stopped on every change and restarted only when selecting, so a
                // deselected highlight does not keep pulsing.
                _selectionLoopedAlphaAnim.Stop();

                // Fades 0→1 over 0.13 s when selecting, and 1→0 when deselecting.
                _selectionAlphaAnim.Setup(_selected ? 0 : 1, _selected ? 1 : 0, 0, 0.13f, Interpolators.EasingType.Linear).ForcePlay();

                _selectionScaleAnim.Setup(
                	_selected ? Vector2.zero : _selectionScale,
                	_selected ? _selectionScale : _selectionScale,
                	0, 0.23f, Interpolators.EasingType.ExponentialOut).ForcePlay();

                if (_selected)
                {
                    // Pulses alpha between 1 and 0.5 every 1.2 s, starting 0.3 s in, after the
                    // 0.23 s grow has ended.
                    _selectionLoopedAlphaAnim.Setup(1f, 0.5f, 0, 1.2f, Interpolators.EasingType.Linear);
                	_selectionLoopedAlphaAnim.delayBeforeStart = 0.3f;
                    _selectionLoopedAlphaAnim.Play();
                }
            }
        }
    }

    public void Init(string missionClass, int tier)
    {
        this.missionClass = missionClass;
        this.tier = tier;

        // Stays 0 when there is no class or name label, so the label backs and the progress bar
        // then get zero width.
        float nameWidth = 0;
        if (missionClass != null && _nameLabel != null)
        {
            _nameLabel.text = Strings.GetString(missionClass);
            nameWidth = _nameLabel.GetTextSize().x;

            // Names up to 200 wide fit the default 600-wide selection. Example: a name width of
            // 260 gives an add of 60, width 660 and local x 130; shifting by half the add makes it
            // grow to the right.
            float selectionWidthAdd = Mathf.Max(nameWidth-200, 0f); // 200 - our fixed separator for tiers
            _selectionScale.x = 600 + selectionWidthAdd; 
        	Util.SetLocalX(_selection.cachedTransform, 100 + selectionWidthAdd / 2f);
        }

        int cur, total;
        var progress = Singleton.playerInfo.missions.ProgressOf(missionClass, tier, out cur, out total);

        // A class with total 0 is never treated as done, even though cur equals total.
        bool isDone = cur == total && total != 0;

        bool dailyTimerVisible = missionClass == "daily" && Singleton.playerInfo.missions.DailyTimer() > 0f;

        // Example: done gives icon 0.4 and text 0.4; a running daily timer gives icon 0.4 and text
        // 0.85; otherwise both are 1.
        _iconAlpha = isDone || dailyTimerVisible ? fadeFactor : 1f;

        _textAlpha = isDone ? fadeFactor : dailyTimerVisible ? 0.85f : 1f;

        if (_infoLabel != null)
        {
            // Shows "cur/total" only when progress is not -1. For the daily class it also needs
            // DailyTimer to return -1; otherwise the label is cleared here, and LateUpdate may
            // fill it with the countdown.
            if (progress != -1 && (missionClass != "daily" || Singleton.playerInfo.missions.DailyTimer() == -1f))
                _infoLabel.text = string.Format("{0}/{1}", cur, total);
            else
                _infoLabel.text = string.Empty;
        }

        // LabelBack background -> LabelBigBack background
        // depending on whether _infoLabel has text or not
        if (_labelBack != null && _labelBackBig != null && _infoLabel != null)
        {
            // An info label with text picks the big back, which is 100 wider than the name.
            bool bigVersion = !string.IsNullOrEmpty(_infoLabel.text); 
            _labelBack.gameObject.SetActive(!bigVersion);
            _labelBackBig.gameObject.SetActive(bigVersion);
            if (_labelBackBig.gameObject.activeSelf)
                _labelBackBig.SetWidth(100 + nameWidth);
            else
                _labelBack.SetWidth(nameWidth);
        }

        if (_progressBar != null)
        {
            // Hidden when progress is -1; its width follows the name.
            _progressBar.gameObject.SetActive(progress != -1);
            _progressBar.progressValue = progress;
            _progressBar.SetWidth(nameWidth);
        }

        _button.ResetOriginalScale();

        selected = false;

        RefreshView();
    }

    void RefreshView()
    {
        // Does nothing until Init has set a class, or when the settings have no entry for it.
        if (missionClass == null)
            return;

        var setting = Singleton.nui.iconsSetting.GetSettingForType(missionClass);
        if (setting != null)
        {
            // Assigning the color resets alpha to the setting's, so each refresh applies the fade
            // multiply exactly once.
            _back.color = setting.backColor;
            _back.alpha *= _iconAlpha;
            if (_arrow != null)
            {
                _arrow.color = setting.backColor;
                _arrow.alpha *= _iconAlpha;
            }
            if (_progressBar != null)
                _progressBar.bar.color = setting.backColor;
            // An empty back sprite name falls back to "MapPinBack".
            _back.spriteName = setting.backSpriteName.Length > 0 ? setting.backSpriteName : "MapPinBack";
            _back.ResizeToSpriteSize(setting.backScale * 1.2916666f);

            // An empty icon sprite name hides the icon.
            bool haveIcon = setting.iconSpriteName.Length > 0;
            _icon.gameObject.SetActive(haveIcon);

            if (haveIcon)
            {
                _icon.spriteName = setting.iconSpriteName;
                _icon.ResizeToSpriteSize(setting.iconScale);
                _icon.alpha = _iconAlpha;
            }
            if (_infoLabel != null)
                _infoLabel.alpha = _textAlpha;
            if (_nameLabel != null)
                _nameLabel.alpha = _textAlpha;
        }
    }

    void LateUpdate()
    {
        if (!isOnMap)
            return;

        // While DailyTimer is not -1, the info label is overwritten every frame with
        // hours:minutes:seconds; for example, 3725 s shows 01:02:05. TimeSpan.Hours drops whole
        // days.
        if (missionClass == "daily")
        {
            float remainingTime;
		    if ((remainingTime = Singleton.playerInfo.missions.DailyTimer()) != -1f)
		    {
                TimeSpan timeSpan = TimeSpan.FromSeconds(remainingTime);
		        _infoLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
		    }	
        }
        
        HomeMapCamera camera = Home.instance.mapView.mapCamera;

        transform.forward = camera.transform.forward;

        Vector3 freq = oscillationFreq;

        float t = Time.time + _timeRandShift;

        // Replaces localPosition outright, so the pin's offset from its parent is only amplitude ×
        // sin(t × freq) on each axis.
        transform.localPosition = Vector3.Scale(oscillationAmplitude,
        	new Vector3(
        		Mathf.Sin(t * freq.x),
        		Mathf.Sin(t * freq.y),
        		Mathf.Sin(t * freq.z))
        	);
    }
}
