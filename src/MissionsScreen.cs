/*
 * Runs the mission map screen. It groups playable mission data into a pool keyed by tier, then by
 * class, then the list of missions. It shows one tier's map with an icon for each enabled class,
 * and fills the right-hand panel for the chosen class and difficulty. Refresh rebuilds the pool
 * and calls SetTier, which swaps the map container, calls Populate to recreate the icons and
 * restores the class last chosen on that tier. SelectMissionClass passes that class's last mission
 * to SelectMission, which sets the labels and rewires the start button. The current tier and each
 * tier's last class and difficulty are static, so they outlast a single opening of the screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.Localization;

public sealed class MissionsScreen : BaseHomeScreen
{
    private UILabel _missionInfoLabel;
    private UILabel _missionTitleLabel;
	private UILabel _rewardsLabel;
    private UILabel _energyLabel;
    private MissionRecommendations _recommendations;
    private UILabel _missionLockedLabel;
    private MissionStartButton _startButton;
    private UIDotsIndicator _tierDots;
    private UILabel _tierLabel;
    private UIBaseButton _tierNextButton;
    private UIAnimationAlpha _tierNextButtonAnimation;
    private UIBaseButton _tierPrevButton;
    private MapIcon _infoMapIcon;

    private GameObject _currentTierContainer;

    /// <summary>
    /// Every element created by Populate or AddMapLabel is kept here so that ClearAll can remove it
    /// from the map later.
    /// </summary>
    private List<NUIElement> _mapElements = new List<NUIElement>();
    /// <summary>
    /// Maps a mission class to its icon on the current tier; Populate adds one entry per created
    /// icon.
    /// </summary>
    private Dictionary<string, MapIcon> _mapIcons = new Dictionary<string, MapIcon>();

    private MissionDifficultySelector _difficultySelector;

    /// <summary>
    /// Pool layout is tier, then mission class, then the missions of that class; Refresh also adds
    /// an empty class map for every tier from tierMin to tierMax, so indexing by any clamped tier
    /// works.
    /// </summary>
    private Dictionary<int, Dictionary<string, List<MissionData>>> _pool;

    private string _selectedMissionClass;
    private MissionData _selectedMission;
    private Mission.Difficulty _selectedDifficulty;
	private MapIcon _selectedMapIcon;

    /// <summary>
    /// -1 means no tier chosen yet; OnActivate then starts from the player's story tier.
    /// </summary>
    private static int _currentTier = -1;
    private static Dictionary<int, string> _lastSelectedMissionClass = new Dictionary<int, string>();
    private static Dictionary<int, Mission.Difficulty> _lastSelectedDifficulty = new Dictionary<int, Mission.Difficulty>();

    /// <summary>
    /// Baseline total of completed missions: the training class is only enabled once the global
    /// total goes above it.
    /// </summary>
    private int _countMissionsCompleted;
    /// <summary>
    /// Set by Update when the daily timer expires while server time is still unknown, so the first
    /// such check waits and the next one refreshes anyway.
    /// </summary>
    private bool _checkedServerTime;

#region CTORs

    public MissionsScreen()
    {
    }

#endregion

    public static MissionsScreen Open()
    {
        return NUIWindow.Open<MissionsScreen>();
    }

    public override bool IsBlockingInput()
    {
        return false;
    }

    private MapIcon selectedMapIcon
    {
        get
        {
            return _selectedMapIcon;
        }
        // Keeps the selected flag on at most the one icon held here: the old icon is cleared
        // before the new one is set, and assigning the same icon does nothing.
        set
        {
			if (_selectedMapIcon != value)
			{
				if (_selectedMapIcon != null) _selectedMapIcon.selected = false;
				_selectedMapIcon = value;
				if (_selectedMapIcon != null) _selectedMapIcon.selected = true;
			}
        }
    }

#region Unity Features

    void Awake()
    {
		GetComponent(ref _rewardsLabel, "Right/InfoPanel/Rewards/Label");
		GetComponent(ref _missionInfoLabel, "Right/InfoPanel/MissionInfoLabel");
        GetComponent(ref _missionTitleLabel, "Right/InfoPanel/MissionTitleLabel");
        GetComponent(ref _recommendations, "Right/InfoPanel/Recommendations");
        GetComponent(ref _energyLabel, "Right/InfoPanel/EnergyLabel");
        GetComponent(ref _missionLockedLabel, "Right/InfoPanel/MissionLockedLabel");
        GetComponent(ref _startButton, "Right/InfoPanel/StartButton");
        GetComponent(ref _difficultySelector, "Right/InfoPanel/MissionDifficultySelector");
        GetComponent(ref _infoMapIcon, "Right/InfoPanel/MapIcon");

        GetComponent(ref _tierDots, "Center/Tier/Dots");
        GetComponent(ref _tierLabel, "Center/Tier/Label");
        GetComponent(ref _tierNextButton, "Center/Tier/NextButton");
        GetComponent(ref _tierPrevButton, "Center/Tier/PrevButton");
        _tierNextButtonAnimation = _tierNextButton.GetComponentInChildren<UIAnimationAlpha>();

		// Changing difficulty reselects the current mission, so rewards, recommendations and start
		// button are rebuilt for the new difficulty.
		_difficultySelector.onDifficultySelected += d =>
		{
			SelectMission(_selectedMission, d);
		};
        _tierNextButton.onClick += () =>
        {
            OnChangeTier(+1);
        };
        _tierPrevButton.onClick += () =>
        {
            OnChangeTier(-1);
        };

        _energyLabel.color = Singleton.nui.colors.energyColor;

        // Hides the child named "Hidden" at startup; see areTutorialBlindBoxesOpened.
        areTutorialBlindBoxesOpened = true;
        // If the easy challenge tutorial is done the baseline is 0, so training is gated only by
        // the daily tutorial; otherwise it is the current total. For example, with 7 missions
        // done, training stays hidden until the total reaches 8.
        _countMissionsCompleted = Singleton.playerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.EasyChallengeMission) ? 0 : GetTotalMissionsCompleted();
        _checkedServerTime = false;
    }

	void Start()
	{
	}

    /// <summary>
    /// Called by both tier buttons and the map camera's onChangeTier event; it moves by the given
    /// step and ignores the request while either tier button is disabled or a tutorial is running.
    /// </summary>
    private void OnChangeTier(int change)
	{
        if (_tierNextButton.isDisabled) return;
        if (_tierPrevButton.isDisabled) return;
        if (Tutorial.IsRunning()) return;

        SetTier(_currentTier + change, false);

        if (_tierNextButtonAnimation != null)
        {
            int progress, needed;
            // The next-tier button pulses only when the story progress returned for the newly
            // shown tier is at least 1, and stops otherwise.
            var p = Singleton.playerInfo.missions.ProgressOf("story", _currentTier, out progress, out needed);
            if (p >= 1)
            {
                _tierNextButtonAnimation.Play();
            }
            else
            {
                _tierNextButtonAnimation.Stop();
            }
        }
	}

    void Update()
    {
        // Polls on a rate-limited key and acts only when the daily timer reads 0, so daily
        // missions are rebuilt in the pool.
        if (Util.DoRarely(this, "check_daily_timeout", 1.0f) && Singleton.playerInfo.missions.DailyTimer() == 0)
        {
            // With no server time yet, the first pass only sets the flag and returns; the next
            // pass clears it and refreshes, so a missing time delays the refresh by one check.
            if (ServerTime.GetCurrentUTCTime() == System.DateTime.MinValue)
            {
                if (!_checkedServerTime)
                {
                    _checkedServerTime = true;
                    return;
                }
            }
            _checkedServerTime = false;
            Refresh();
        }
    }

    /// <summary>
    /// force makes the tier UI rebuild even when the tier is unchanged, which Refresh needs after
    /// rebuilding the pool.
    /// </summary>
    private void SetTier(int tier, bool force)
    {
        // Out-of-range requests are pinned, e.g. asking for tierMax + 1 shows tierMax, so repeated
        // next clicks stop at the last tier.
        tier = Mathf.Clamp(tier, Singleton.data.tierMin, Singleton.data.tierMax);
        if (_currentTier == tier && !force) return;

        _currentTier = tier;

        _tierDots.dotsCount = Singleton.data.tierMax - Singleton.data.tierMin + 1;
        _tierDots.currentDot = tier - 1;
        _tierLabel.text = Strings.GetStringFormat("TIER {0}", tier);
        _tierPrevButton.gameObject.SetActive(tier > 1 ? true : false);
        _tierNextButton.gameObject.SetActive(tier < Singleton.data.tierMax ? true : false);

        // The map view fills _currentTierContainer by ref; Populate searches it for the nodes
        // where icons go, so this call must come first.
        Home.instance.mapView.SwitchTier(tier, ref _currentTierContainer);

		Populate(tier);

		string lastSelectedClass;
        // If this tier has no stored class, lastSelectedClass is null and the fallback below is
        // used.
        _lastSelectedMissionClass.TryGetValue(tier, out lastSelectedClass);
        if (lastSelectedClass != null && _pool[tier].ContainsKey(lastSelectedClass))
        {
            SelectMissionClass(lastSelectedClass);
        }
        else
        {
            // Fallback order: "story" if present, otherwise the first class in the pool, or null
            // when the tier has no missions, which clears the info panel.
            SelectMissionClass(_pool[tier].Any() ? (_pool[tier].ContainsKey("story") ? "story" : _pool[tier].First().Key) : null);
        }
    }

	private void OnStartButtonClick()
	{
		// Clicks are ignored while the start button's animation is still playing.
		if (_startButton.IsPlaying()) return;

        // A Hard or Extreme rating for power or suit does not start the mission; it opens a popup
        // with the ratings and their icon colours instead.
        if (_recommendations.difficultyPower == MissionRecommendations.Difficulty.Hard ||
            _recommendations.difficultyPower == MissionRecommendations.Difficulty.Extreme ||
            _recommendations.difficultySuit == MissionRecommendations.Difficulty.Hard ||
            _recommendations.difficultySuit == MissionRecommendations.Difficulty.Extreme)
        {
            var p = MissionRestrictionPopup.Open();
            p.Init(_selectedMission, _selectedDifficulty, _recommendations.difficultyPower, _recommendations.difficultySuit, _recommendations.powerIcon.color, _recommendations.suitIcon.color);
        }
        else
        {
            var mission = _selectedMission;
            // Only missions with a non-empty scene are started, at the selected difficulty.
            if (mission.scene != string.Empty)
            {
                Singleton.game.TryGoToGameLevel(mission, _selectedDifficulty);
            }
        }
	}

#endregion

#region NUIWindow Overriden Members

    protected override void OnActivate()
    {
        base.OnActivate();
        SetBackButtonAction(() =>
        {
            Singleton.nui.OpenHomeScreen();
        });

        // Subscribed here and removed in OnDeactivate, so map camera tier changes reach this
        // screen only while it is active.
        Home.instance.mapView.mapCamera.onChangeTier += OnChangeTier;

        Home.instance.SwitchView(Home.Views.Map);

        if (_currentTier == -1)
        {
            _currentTier = Singleton.playerInfo.missions.storyTier;
        }

        // Rebuilds the pool and the current tier each time the screen is activated.
        Refresh();
    }

    protected override void OnDeactivate()
    {
        Home.instance.mapView.mapCamera.onChangeTier -= OnChangeTier;

        // Removes all map icons and labels so they do not stay on the shared map view after the
        // screen closes.
        ClearAll();

        base.OnDeactivate();
    }

#endregion

#region Private Members

	/// <summary>
	/// Stores the class as this tier's last choice before anything else, so SetTier restores it on
	/// the next visit; a null class clears the selection.
	/// </summary>
	public void SelectMissionClass(string missionClass)
	{
		_lastSelectedMissionClass[_currentTier] = missionClass;

		_infoMapIcon.Init(missionClass, _currentTier);
        
        _selectedMissionClass = missionClass;

        var difficulty = Mission.Difficulty.Easy;
        // When the tier has no stored difficulty, TryGetValue sets difficulty to the enum's
        // default value, not to the Easy assigned above.
        _lastSelectedDifficulty.TryGetValue(_currentTier, out difficulty);
        // A remembered difficulty whose selector button is disabled falls back to Easy.
        difficulty = _difficultySelector.GetMissionDifficultyButton(difficulty).isDisabled ? Mission.Difficulty.Easy : difficulty;

        // The last mission in the class list is shown; the list keeps the order of the mission
        // data it was grouped from.
        SelectMission(missionClass != null ? _pool[_currentTier][_selectedMissionClass].Last() : null, difficulty);

        selectedMapIcon = (missionClass != null && _mapIcons.ContainsKey(missionClass)) ? _mapIcons[missionClass] : null;
    }

    /// <summary>
    /// Returns a 400 by 200 box in viewport units centred on the class's map icon, as (left,
    /// bottom, right, top), or all zeros if the class has no icon. For example, on a 1000 by 500
    /// screen with the icon at viewport (0.5, 0.5), the box is (0.3, 0.3, 0.7, 0.7).
    /// </summary>
    public Vector4 GetMapIconWindowForClass(string missionClass)
    {
        var t = (missionClass != null && _mapIcons.ContainsKey(missionClass)) ? _mapIcons[missionClass].selectionTransfrom : null;
        Vector4 p = new Vector4(0, 0, 0, 0);
        if (t != null)
        {
            var cam = Home.instance.mapView.mapCamera.camera;
            float w = 400;
            float h = 200;

            var v = cam.WorldToViewportPoint(t.position);
            p.x = v.x - (w / (2 * UIUtil.ScreenWidth()));
            p.y = v.y - (h / (2 * UIUtil.ScreenHeight()));

            p.z = p.x + (w / UIUtil.ScreenWidth());
            p.w = p.y + (h / UIUtil.ScreenHeight());
        }
        return p;
    }
    
	public void SelectMission(string missionId)
	{
        // Public entry by mission id; it always uses Normal difficulty and does not change the
        // selected class or map icon.
        SelectMission(Data.Mission(missionId), Mission.Difficulty.Normal);
    }

    /// <summary>
    /// Rebuilds the whole info panel and start button for a mission, or hides them when mission is
    /// null. The start button takes one of three states: weapon restricted, suit or power
    /// restricted, or ready to proceed.
    /// </summary>
    private void SelectMission(MissionData mission, Mission.Difficulty difficulty)
    {
        _selectedMission = mission;
		
        _infoMapIcon.gameObject.SetActive(mission != null);
		
		string texInfo = string.Empty;
		string texRewards = string.Empty;
		
		if (mission != null)
		{
			texInfo += Strings.GetString(mission.description);
			
			// Rewards shown are those of a successful run at this difficulty; each currency above
			// zero gets its own line.
			var reward = new MissionReward(Mission.ExitReason.Success, mission, difficulty);
			if (reward.rp > 0)
			{
				texRewards += UIUtil.FormatRpCurrencyString(reward.rp, true);
			}
			if (reward.sc > 0)
			{
				texRewards += (texRewards.Length > 0 ? "\n" : string.Empty) + UIUtil.FormatScCurrencyString(reward.sc, true);
			}
		}
		
		_missionTitleLabel.text = string.IsNullOrEmpty(_selectedMissionClass) ? string.Empty : Strings.GetString(_selectedMissionClass);
		_missionInfoLabel.text = texInfo;
		_rewardsLabel.text = texRewards;
        _rewardsLabel.cachedTransform.parent.gameObject.SetActive(mission != null);
        // Shows the energy symbol, a dash, then the energy cost with no decimals.
        _energyLabel.text = (mission != null ? string.Format("{0}-{1:0}", UIUtil.EnSymbol, mission.energy) : string.Empty);

        _difficultySelector.gameObject.SetActive(mission != null && mission.IsTraining());
        _difficultySelector.SelectDifficulty(difficulty);
        if (mission != null)
        {
            // Difficulty is stored, and remembered for the tier, only when a mission exists.
            _selectedDifficulty = difficulty;
            _lastSelectedDifficulty[_currentTier] = _selectedDifficulty;
        }

        _recommendations.gameObject.SetActive(mission != null && !mission.IsDaily());
        if (mission != null)
        {
            _recommendations.gameObject.SetActive(true);
            // Recommendations are computed for this mission and difficulty here; the restriction
            // checks below read their results.
            _recommendations.Init(mission, difficulty);
        }

        _startButton.gameObject.SetActive(mission != null);
        _missionLockedLabel.text = null;
		// Weapon restriction comes first and wins over suit or power restriction.
		if (_recommendations.difficultyWeapon == MissionRecommendations.Difficulty.Restricted)
		{
            _recommendations.gameObject.SetActive(false);
            WeaponData weaponForSelect = null;
            if (mission != null)
            {
                foreach (var id in Singleton.playerInfo.weapons.EnumerateWeapons())
                {
                    WeaponData data = null;
                    Singleton.data.weapons.TryGetValue(id, out data);
                    // For story missions any owned weapon of tier 0 or the mission's tier
                    // qualifies; for other missions the weapon type must match needWeaponType,
                    // ignoring case. The most powerful qualifying weapon is kept.
                    if ((((data != null) && (data.tier == 0 || data.tier == mission.tier) && mission.IsStory()) ||
                        ((data != null) && (data.type.ToString().ToLower() == mission.needWeaponType.ToLower()) && !mission.IsStory())) &&
                         (weaponForSelect == null || weaponForSelect.power < data.power))
                    {
                        weaponForSelect = data;
                    }
                }

                var needWeaponType = Strings.GetString(mission.needWeaponType);
                if (needWeaponType == "Machinegun")
                {
                    needWeaponType = Strings.GetString("Minigun");
                }

                _missionLockedLabel.text = mission.IsStory() ? Strings.GetStringFormat("TIER {0} WEAPON REQUIRED", mission.tier) : Strings.GetStringFormat("{0} REQUIRED", needWeaponType);

                if (mission.IsStory())
                {
                    _missionLockedLabel.text = Strings.GetStringFormat("TIER {0} WEAPON REQUIRED", mission.tier);
                }
                else if (!string.IsNullOrEmpty(mission.needWeaponType))
                {
                    // needWeaponType must be a WeaponData.Type name, or Enum.Parse throws.
                    var type = (WeaponData.Type)System.Enum.Parse(typeof(WeaponData.Type), mission.needWeaponType);
                    _missionLockedLabel.text = Strings.GetStringFormat("{0} REQUIRED", type.ToLocalizedName());
                }
            }
            
            _startButton.arrowEnabled = false;
            // Restricted states use a button height of 100 and no arrow; the proceed state uses
            // 168 with the arrow.
            _startButton.SetSize(_startButton.width, 100);

            if (weaponForSelect != null)
            {
                _startButton.SetStyle(UIMainButton.Style.Swap);
                _startButton.SetText(Strings.GetString("SWAP"));
            }
            else
            {
                _startButton.SetStyle(UIMainButton.Style.Negative);
                _startButton.SetText(Strings.GetString("GO TO STORE"));
            }

            // The handler uses the weapon and mission found during this call. After equipping, the
            // mission is reselected so the recommendations and button are worked out again with
            // the new weapon.
            _startButton.onClick = () =>
            {
                if (weaponForSelect != null)
                {
                    Singleton.playerInfo.weapons.EquipWeapon(weaponForSelect.id);
                    SelectMission(mission, difficulty);
                }
                else
                {
                    Singleton.nui.OpenShopScreenWeapons(() => Singleton.nui.OpenMissionsScreen());
                }
            };
        }
		else if (_recommendations.difficultySuit == MissionRecommendations.Difficulty.Restricted ||
			     _recommendations.difficultyPower == MissionRecommendations.Difficulty.Restricted)
		{
            if (mission != null)
            {
                _missionLockedLabel.text = Strings.GetString("RESTRICTED");
            }
            _startButton.arrowEnabled = false;
            _startButton.SetStyle(UIMainButton.Style.Negative);
            _startButton.SetSize(_startButton.width, 100);
            _startButton.SetText(Strings.GetString("UPGRADE"));

            // Suit restriction opens the stats upgrade screen and power restriction opens the
            // current weapon's upgrade screen; both return here when closed.
            if (_recommendations.difficultySuit == MissionRecommendations.Difficulty.Restricted)
            {
                _startButton.onClick = () =>
                {
                    Singleton.nui.OpenStatsUpgradeScreen(() => Singleton.nui.OpenMissionsScreen());
                };
            }
            else
            {
                _startButton.onClick = () =>
                {
                    Singleton.nui.OpenUpgradeScreenForCurrentWeapon(() => Singleton.nui.OpenMissionsScreen());
                };
            }
		}
		else
		{
			_startButton.arrowEnabled = true;
			_startButton.SetStyle(UIMainButton.Style.Positive);
			_startButton.SetSize(_startButton.width, 168);
			_startButton.SetText(Strings.GetString("PROCEED"));
            _startButton.onClick = OnStartButtonClick;
		}
		
        // Puts the button's bottom edge 5 units above the bottom of the screen: with a screen
        // height of 720 and a button height of 168, local Y is -360 + 84 + 5 = -271.
        Util.SetLocalY(_startButton.cachedTransform, -(UIUtil.ScreenHeight() / 2f) + _startButton.height / 2f + 5);
		
        // The appear animation plays only when a mission made the button visible.
        if (_startButton.gameObject.activeSelf)
        {
            _startButton.PlayAppearAnimation();
        }
    }
	
    private void Refresh()
    {
        // Player mission state is refreshed before the pool is built from mission data.
        Singleton.playerInfo.missions.Refresh();
        _pool = Singleton.data.missions.Values.Where(m => m.IsPlayable()).GroupBy(m => m.tier).ToDictionary(g => g.Key, g => g.GroupBy(m => m.@class).ToDictionary(gg => gg.Key, gg => gg.ToList()));

        // just add empty tiers
        Enumerable.Range(Singleton.data.tierMin, Singleton.data.tierMax - Singleton.data.tierMin + 1).Where(t => !_pool.ContainsKey(t)).ToList().ForEach(t => _pool[t] = new Dictionary<string, List<MissionData>>());

        // Forced, so the current tier is rebuilt against the new pool even if the tier has not
        // changed.
        SetTier(_currentTier, true);
    }

    private void ClearAll()
    {
        // Removes the newest element first, so each element is removed from the map before being
        // dropped from the list.
        while (_mapElements.Count > 0)
        {
            _mapElements[_mapElements.Count - 1].Remove();
            _mapElements.RemoveAt(_mapElements.Count - 1);
        }
        _mapIcons.Clear();
        // Goes through the setter, so any selected icon is unflagged.
        selectedMapIcon = null;
    }

    private int GetTotalMissionsCompleted()
    {
        return Singleton.statistics.globalStatistics.missionsCompleted;
    }

    private int GetMissionsCompletedByClass(string missionClass)
    {
        int result = 0;
        Singleton.statistics.globalStatistics.missionsCompletedByClass.TryGetValue(missionClass, out result);

        return result;
    }

    /// <summary>
    /// Unknown class names are disabled. Hostage, onslaught and survival unlock at 5, 10 and 15
    /// completed story missions.
    /// </summary>
    private bool IsMissionClassEnabled(string missionClass)
    {
        if (missionClass == "story")
        {
            return true;
        }

        if (missionClass == "escalation")
        {
            return true;
        }
        
        if (missionClass == "daily")
		{
            return !Tutorial.IsRunning();
		}
		
		if (missionClass == "training")
		{
            // Needs the daily mission tutorial done and more missions completed than the baseline
            // in _countMissionsCompleted.
            return Singleton.playerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.DailyMission) && GetTotalMissionsCompleted() > _countMissionsCompleted;
		}
        
        if (missionClass == "hostage")
		{
            return GetMissionsCompletedByClass("story") >= 5;
		}
        
        if (missionClass == "onslaught")
		{
            return GetMissionsCompletedByClass("story") >= 10;
		}
        
        if (missionClass == "survival")
		{
            return GetMissionsCompletedByClass("story") >= 15;
		}
        
		return false;
    }
    
    private void TryRunMissionClassTutorial(string missionClass)
    {
        // No feature events are raised while the loader is busy.
        if (Singleton.loader.IsLoading()) return;

        if (missionClass == "training")
        {
            int escalationPrg = 0;
            int escalationNeed = 0;
            // Escalation progress is read for tier 1 only; 0.3 or 2 story wins unlocks the medium
            // challenge, and 0.6 or 4 story wins unlocks the hard one.
            var escalationProgress = Singleton.playerInfo.missions.ProgressOf("escalation", 1, out escalationPrg, out escalationNeed);
            if (Singleton.playerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.DailyMission) && GetTotalMissionsCompleted() > _countMissionsCompleted)
            {
                Singleton.events.onGameFeatureAppeared(Events.GameFeature.EasyChallengeMission);
            }

            // Each step checks that the step before it is complete, so a single call can raise
            // several events in order.
            if (Singleton.playerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.EasyChallengeMission))
            {
                if (escalationProgress >= 0.3f || GetMissionsCompletedByClass("story") >= 2)
                {
                    Singleton.events.onGameFeatureAppeared(Events.GameFeature.MediumChallengeMission);
                }
            }

            if (Singleton.playerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.MediumChallengeMission))
            {
                if (escalationProgress >= 0.6f || GetMissionsCompletedByClass("story") >= 4)
                {
                    Singleton.events.onGameFeatureAppeared(Events.GameFeature.HardChallengeMission);
                }
            }
        }
        else if (missionClass == "daily")
        {
            if (!Singleton.playerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.DailyMission))
            {
                // Until the daily tutorial is done, the baseline moves to the current total, so
                // training appears only after one more completed mission.
                _countMissionsCompleted = GetTotalMissionsCompleted();
            }
            Singleton.events.onGameFeatureAppeared(Events.GameFeature.DailyMission);
        }
        else if (missionClass == "hostage")
        {
            Singleton.events.onGameFeatureAppeared(Events.GameFeature.HostageMission);
        }
        else if (missionClass == "onslaught")
        {
            Singleton.events.onGameFeatureAppeared(Events.GameFeature.OnslaughtMission);
        }
        else if (missionClass == "survival")
        {
            Singleton.events.onGameFeatureAppeared(Events.GameFeature.SurvivalMission);
        }
    }
    
    /// <summary>
    /// Recreates the tier's icons from the classes with playable missions plus those the player
    /// data reports as grayed; with neither, it shows a single hint label instead.
    /// </summary>
    public void Populate(int tier)
    {
        ClearAll();
        
        var present = _pool[tier].Keys.ToHashSet();
        var grayed = Singleton.playerInfo.missions.Grayed(tier);
        
        if (!present.Concat(grayed).Any())
        {
            AddMapLabel(Strings.GetString("Complete more storyline missions to unlock this tier."));
            return;
        }
        
        var mapView = Home.instance.mapView;
        foreach (string missionClass in present.Concat(grayed))
        {
            // A class is skipped if it is not enabled or has no child node on the tier container
            // whose name matches it, ignoring case.
            if (!IsMissionClassEnabled(missionClass)) continue;

            var containerNode = Util.FindCustomChild(_currentTierContainer, n => string.Compare(n.name, missionClass, true) == 0);
            if (containerNode == null) continue;

			var nuiMapIcon = NUIElement.Create<MapIcon>();
            Util.SetParentAndReset(nuiMapIcon.cachedTransform, containerNode.transform);
            var mapIcon = nuiMapIcon.GetComponent<MapIcon>();
			Util.SetLayer(nuiMapIcon.gameObject, Const.LayerGui3d);
			nuiMapIcon.transform.localScale = new Vector3(0.005f, 0.005f, 0.005f);
			
			mapIcon.Init(missionClass, tier);
            mapIcon.onClick = mi =>
            {
                // Clicks on grayed icons do nothing; only classes present in the pool can be
                // selected.
                if (present.Contains(mi.missionClass)) SelectMissionClass(mi.missionClass);
            };

            _mapElements.Add(nuiMapIcon);
            _mapIcons.Add(missionClass, mapIcon);

            // Feature events for a class are raised only while the screen is active and only for
            // classes that are not grayed.
            if (isActivated && !grayed.Contains(missionClass))
            {
                TryRunMissionClassTutorial(missionClass);
            }
        }
    }

    private void AddMapLabel(string text)
    {
		NUIElement nuiMapLabel = NUIElement.Create<NUIElement>("MapLabel");
        // The label goes under the tier container's child named "Text", matched without regard to
        // case.
        var containerNode = Util.FindCustomChild(_currentTierContainer, n => string.Compare(n.name, "Text", true) == 0);
        Util.SetParentAndReset(nuiMapLabel.cachedTransform, containerNode.transform);
        var mapLabel = nuiMapLabel.GetComponent<MapLabel>();
        Util.SetLayer(mapLabel.gameObject, Const.LayerDefault);
        nuiMapLabel.cachedTransform.localScale = new Vector3(0.005f, 0.005f, 0.005f);
        mapLabel.Init(text);

		_mapElements.Add(nuiMapLabel);
    }

    public MissionStartButton startButton
    {
        get
        {
            return _startButton;
        }
    }

    public UIBaseButton tierNextButton
    {
        get
        {
            return _tierNextButton;
        }
    }

    public UIBaseButton tierPrevButton
    {
        get
        {
            return _tierPrevButton;
        }
    }

    public MissionDifficultyButton GetMissionDifficultyButton(Mission.Difficulty difficulty)
    {
        return _difficultySelector.GetMissionDifficultyButton(difficulty);
    }

#endregion

#region Tutorial Blind Boxes

    private GameObject tutorialBlindBoxes
    {
        get
        {
            // The blind boxes are the child named "Hidden" under this screen; it is looked up on
            // every access.
            Transform root = this.transform.Find("Hidden");
            return root.gameObject;
        }
    }

    /// <summary>
    /// Opened means that child is inactive; setting true hides it and setting false shows it.
    /// </summary>
    public bool areTutorialBlindBoxesOpened
    {
        get
        {
            return !tutorialBlindBoxes.activeSelf;
        }
        set
        {
            tutorialBlindBoxes.SetActive(!value);
        }
    }

#endregion

}
