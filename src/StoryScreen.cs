/*
 * Shows the story bosses as a row of plates that scrolls along an animation curve, then plays a
 * boss dialog before or after a mission. Init picks the dialog lines and sets _runShow, and Update
 * waits until the loader is idle before starting either the first-time tour through every tier or
 * the usual show. Both coroutines call PopulateWithBosses, wait on _populated, and call ScrollTo,
 * then poll _scrollProgress, which Update advances each frame. Presses on the map camera set
 * _wasPressed through the handler added in OnActivate. CheckPress consumes that flag, so each
 * speed-up or dialog step needs a new press.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class StoryScreen : BaseHomeScreen {
    public AnimationCurve scrollCurve;

    UILabel _generalText;

    Transform _items;
    /// <summary>
    /// Local X in _items where the next plate's left edge goes; ClearAll resets it to 0.
    /// </summary>
    float _nextItemX = 0;
    float _platesSpacing = 20;

    float _maxSpeed = 1000;
    float _minSpeed = 50;

    List<StoryBossPlate> _plates = new List<StoryBossPlate>();
    List<BossDialogData> _dialogs;

    MissionData _mission;
    bool _beforeMission;

    StoryBossPlate _selectedPlate;
    BossData _currentBoss;

    bool _populated = false;

    bool _isScrolling = false;
    float _scrollProgress = 0;
    float _scrollFrom = 0;
    float _scrollTo = 0;
    float _scrollTime;
    float _scrollSpeed = 1;
    bool _wasPressed = false;

    StoryScreenSpeaker _speaker1;
    StoryScreenSpeaker _speaker2;

    bool _runShow = false;

    public static StoryScreen Open()
    {
        return NUIWindow.Open<StoryScreen>();
    }

    protected override bool IsWithHomeOverlay()
    {
        return false;
    }

    void Awake()
    {
        GetComponent(ref _items, "Left/Items");
        GetComponent(ref _speaker1, "Right/Speaker1");
        GetComponent(ref _speaker2, "Right/Speaker2");

        GetComponent(ref _generalText, "Center/GeneralText");
    }

    public void Init(MissionData mission, bool beforeMission)
    {
        _mission = mission;
        _beforeMission = beforeMission;

        // The moment value 0 selects dialogs for before the mission and 1 for after, and sorting
        // by num fixes the order in which the lines play.
        int moment = beforeMission ? 0 : 1;
        _dialogs = Singleton.data.bossDialogs.Values.Where(d => d.boss == mission.storyBoss && d.moment == moment).OrderBy(d => d.num).ToList();

        _currentBoss = Singleton.data.bosses[_mission.storyBoss];

        _speaker1.Hide(true);
        _speaker2.Hide(true);

        if (_beforeMission) {
            _homeOverlay = HomeOverlay.Open();
            _homeOverlay.PlayCloseAnimation();
        }

        // The show starts in Update, not here, so it begins only once the loader reports it is
        // idle.
        _runShow = true;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        Home.instance.mapView.mapCamera.dragEnabled = false;
        Home.instance.mapView.mapCamera.onPress += OnMapPress;
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        _plates.Clear();
        _dialogs.Clear();
        // Guards the camera cleanup for the case where the home instance is already gone when the
        // screen deactivates.
        if (Home.instance != null) {
            Home.instance.mapView.mapCamera.dragEnabled = true;
            Home.instance.mapView.mapCamera.onPress -= OnMapPress;
        }
    }

    void OnMapPress(bool isPressed)
    {
        if (isPressed) {
            _wasPressed = true;
        }
    }

    /// <summary>
    /// Reads and clears the flag in one call, so a single press is reported only once.
    /// </summary>
    bool CheckPress()
    {
        if (_wasPressed) {
            _wasPressed = false;
            return true;
        } else {
            return false;
        }
    }

    void SetGeneralText(string text)
    {
        var anim = Util.GetOrAddComponent<UIAnimationTypingText>(_generalText.gameObject);
        anim.Stop();

        _generalText.text = text;
        if (!string.IsNullOrEmpty(text)) {
            anim.Setup(0, 0.3f, Interpolators.EasingType.Linear).Play();
        }
    }

    void PopulateWithBosses(int tier)
    {
        Home.instance.mapView.SwitchTier(tier);
        // Coroutines spin on _populated, so it stays false until the rebuild action has run.
        _populated = false;

        System.Action action = () => {
            ClearAll();
            var sortedBosses = Singleton.data.bosses.Values
                    .Where(p => p.tier == tier)
                    .OrderBy(p => 1000 * p.tier + p.order);
            foreach (var b in sortedBosses) {
                AddPlate(b);
            }

            _populated = true;
        };

        // Old plates hide with delays 0.1 s apart, and only the last one receives the rebuild
        // action. For example, three plates hide at 0, 0.1 and 0.2 s, and the rebuild is passed to
        // the third.
        if (_plates.Count > 0) {
            for (int i = 0; i < _plates.Count; i++) {
                _plates[i].Hide(i * 0.1f, i == _plates.Count - 1 ? action : null);
            }
        } else {
            action();
        }
    }

    void AddPlate(BossData boss)    
    {
        // A boss counts as neutralized if its tier is lower, or its tier is equal and its order is
        // lower, or it is the current boss after the mission.
        var neutralized = boss.tier < _currentBoss.tier || (boss.tier == _currentBoss.tier && boss.order < _currentBoss.order) ||
            (boss == _currentBoss && !_beforeMission);
        var plate = AttachElement<StoryBossPlate>();
        Util.SetParentAndReset(plate.cachedTransform, _items);
        plate.SetScale(1.2f);
        plate.Init(boss, neutralized, boss == _currentBoss && !_beforeMission);
        // Plates are laid out by their centres. With widths 200 and 300 and spacing 20, the first
        // centre is at 100, the next left edge is at 220, and the second centre is at 370.
        _nextItemX += plate.width / 2;
        Util.SetLocalX(plate.cachedTransform, _nextItemX);
        _nextItemX += plate.width / 2 + _platesSpacing;
        _plates.Add(plate);
    }

    void ClearAll()
    {
        _plates.ForEach(e => e.Remove());
        _plates.Clear();
        _nextItemX = 0;
    }

    void ScrollTo(StoryBossPlate plate, bool left, bool momentally)
    {
        if (plate != null) {
            _scrollFrom = _items.localPosition.x;
            // The target puts the plate's centre 60 plus half its width in from the left or right
            // screen edge. For a 200-wide plate at local x 1000 placed on the left, the offset is
            // 160 and _scrollTo is -840.
            float offset = 60 + plate.width / 2;
            float toLocalX = left ? offset : UIUtil.ScreenWidth() - offset;
            _scrollTo = toLocalX - plate.cachedTransform.localPosition.x;

            // An instant jump sets progress to 1, so loops waiting on _scrollProgress exit at
            // once.
            if (momentally) {
                Util.SetLocalX(_items, _scrollTo);
                _isScrolling = false;
                _scrollProgress = 1;
            } else {
                _isScrolling = true;
                _scrollProgress = 0;
                _scrollTime = 0;
                _scrollSpeed = 1;
            }
        }
    }

    float distanceToScrollPos
    {
        get { return Mathf.Abs(_items.localPosition.x - _scrollTo); }
    }

    void Update()
    {
        if (_isScrolling) {
            // The curve is sampled at _scrollTime, and _scrollSpeed scales how fast that time
            // advances, so a speed of 5 runs the curve five times faster.
            _scrollProgress = scrollCurve.Evaluate(_scrollTime);
            Util.SetLocalX(_items, Mathf.Lerp(_scrollFrom, _scrollTo, _scrollProgress));
            _scrollTime += Time.deltaTime * _scrollSpeed;

            // Scrolling ends only once the curve's value passes 0.98, so the curve has to rise
            // above that.
            _isScrolling = _scrollProgress <= 0.98f;
        }

        if (_runShow && !Singleton.loader.IsLoading()) {
            // The tour of every tier runs only before the mission with id "story-1-1".
            if (_mission.id == "story-1-1" && _beforeMission) {
                StartCoroutine(FirstTimeShow());
            } else {
                StartCoroutine(UsualShow());
            }
            _runShow = false;
        }
    }

    IEnumerator FirstTimeShow()
    {
        var nextFrame = new WaitForEndOfFrame();

        string[] texts = new string[] {
            Zenmetor.Localization.Strings.GetString("Tier 1 Story Description"), 
            Zenmetor.Localization.Strings.GetString("Tier 2 Story Description"), 
            Zenmetor.Localization.Strings.GetString("Tier 3 Story Description" ), 
            Zenmetor.Localization.Strings.GetString("Tier 4 Story Description"), 
            Zenmetor.Localization.Strings.GetString("Tier 5 Story Description")
        };

        int maxTier = Singleton.data.tierMax;
        int i = 1;
        while (i <= maxTier) {
            SetGeneralText(null);
            PopulateWithBosses(i);
            while (!_populated) yield return nextFrame;
            // The modulo wraps the index, so tiers beyond the fifth reuse the descriptions from
            // the start.
            SetGeneralText(texts[(i - 1) % texts.Length]);
            ScrollTo(_plates.First(), true, true);
            yield return new WaitForSeconds(0.5f);
            ScrollTo(_plates.Last(), false, false);

            while (_scrollProgress < 0.9f) {
                if (CheckPress()) {
                    _scrollSpeed = 5;
                }
                yield return nextFrame;
            }

            // Sets a deadline 2 × timeScale seconds ahead on Time.time; at a timeScale of 1 the
            // pause is 2 s unless a press ends it first.
            float timeStart = Time.time + 2 * Time.timeScale;
            // Drops any press left over from the scroll, so it cannot skip this pause.
            CheckPress();
            while (!CheckPress() && Time.time < timeStart) {
                yield return nextFrame;
            }
            i++;
        }

        SetGeneralText(null);
        StartCoroutine(UsualShow());
    }

    IEnumerator UsualShow()
    {
        var nextFrame = new WaitForEndOfFrame();

        PopulateWithBosses(_mission.tier);
        while (!_populated) yield return nextFrame;
        // The selected plate is the one for the mission's story boss.
        _selectedPlate = _plates.Find(p => p.boss.id == _mission.storyBoss);
        // Jumps to the last plate on the right first, so the animated scroll then moves left to
        // the selected boss.
        ScrollTo(_plates.Last(), false, true);
        yield return new WaitForSeconds(0.5f);
        ScrollTo(_selectedPlate, true, false);

        while (_scrollProgress < 0.9f) yield return nextFrame;
        // Once the scroll is nearly done, all plates except the selected one are hidden.
        foreach (var plate in _plates) {
            if (plate != _selectedPlate) {
                plate.Hide();
            }
        }

        yield return new WaitForSeconds(1);
        if (!_beforeMission) {
            _selectedPlate.PlayNeutralizedAnimation();
        }

        _speaker1.Show();
        _speaker2.Show();
        for (int i = 0; i < _dialogs.Count; i++) {
            var dialog = _dialogs[i];
            var speaker = dialog.speaker == 1 ? _speaker1 : _speaker2;
            speaker.SetText(Zenmetor.Localization.Strings.GetString(dialog.text));
            // Discards any earlier press, so each line stays on screen until a new press.
            CheckPress();
            while (!CheckPress()) yield return nextFrame;
        }

        // A show before the mission leads into the game level, and one after it returns to the
        // home screen.
        if (_beforeMission) {
            Singleton.game.GoToGameLevel(_mission);
        } else {
            Singleton.nui.OpenHomeScreen();
        }
    }

}
