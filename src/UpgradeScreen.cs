/*
 * Shows an upgrade tree for either a weapon or the player's stats, and a side panel for the
 * selected node. OpenTree builds one plate per node recursively, plus a branch for each
 * parent-child link, lays them out and picks a default plate. SelectPlate rebuilds the panel for
 * that plate: buttons, description, timer, state text, and a stats grid comparing current values
 * with values after the upgrade. Update polls the plates every frame, plays outcome text for the
 * selected plate and refreshes all plates and branches once no text animation runs. It also ticks
 * the timer and scrolls toward the selected plate. Whether _weaponItem is null decides between
 * weapon stats and player stats.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.Localization;

public sealed class UpgradeScreen : BaseHomeScreen
{
    #region Static

    public static UpgradeScreen Open()
    {
        return NUIWindow.Open<UpgradeScreen>();
    }

    #endregion

    /// <summary>
    /// Grid spacing in local units: a node sits at posCol * colSpacing horizontally and (posRow -
    /// 1) * rowSpacing vertically, so row 1 lies at y = 0; with 300 each, column 2 row 3 lands at
    /// (600, 600).
    /// </summary>
    public float colSpacing = 300;
    public float rowSpacing = 300;
    /// <summary>
    /// RepositionButtons applies this width to both buttons.
    /// </summary>
    public float buttonsWidth = 400;

    private UIDraggablePanel _dragPanel;
    private UIPanelOffscreenDisabler _panelOffscreenDisabler;
    private string _entityId;
    private Transform _treeContainer;
    
    /// <summary>
    /// AddNodeTraverse also uses this map to detect nodes that are already built, so a node reached
    /// from several parents gets one plate.
    /// </summary>
    private Dictionary<UpgradeTreeData.NodeData, UpgradeTreeNodePlate> _nodePlates = new Dictionary<UpgradeTreeData.NodeData, UpgradeTreeNodePlate>(32);
    /// <summary>
    /// Holds one branch per parent-child edge, including edges that lead to nodes built earlier.
    /// </summary>
    private List<UpgradeTreeBranch> _branches = new List<UpgradeTreeBranch>(64);
    public UpgradeNodesSettings settings;

    private UILabel _infoLabel;
    private UILabel _stateLabel;
    private UILabel _titleLabel;
    private UILabel _powerLabel;
    private UIAnimationTypingText _infoLabelAnim;
    private StatsGrid _statsGrid;
    private UIMainButton _button1;
    private UIMainButton _button2;
    private UILabel _orLabel;
    private UISprite _tierIcon;

    private UILabel _timerTitle;
    private UILabel _timerTime;

    private string _tapToFireIconSpriteName;
    private string _healthIconSpriteName;
    /// <summary>
    /// Set by FocusOnPlate and consumed in Update; any assignment to selectedPlate resets it to
    /// false.
    /// </summary>
    private bool _scrollToSelectedPlate = false;

    /// <summary>
    /// Holds the animations started by PlayTextAnimation; while any of them plays, SelectPlate
    /// ignores clicks and Update postpones the state refresh.
    /// </summary>
    private UIAnimationList _currentAnimations = new UIAnimationList(16);

    #region Root

    /// <summary>
    /// Caches child components by hierarchy path, so these lookups depend on the object names under
    /// this screen.
    /// </summary>
    private void Awake()
    {
        _dragPanel = transform.Find("Items/List").GetComponent<UIDraggablePanel>();
        _treeContainer = transform.Find("Items/List/Tree");
        GetComponent<StatsGrid>(ref _statsGrid, "Left/StatsGrid");
        _statsGrid.Init(4);

        GetComponent<UIMainButton>(ref _button1, "Right/Buttons/Button1");
        GetComponent<UIMainButton>(ref _button2, "Right/Buttons/Button2");
        GetComponent<UILabel>(ref _orLabel, "Right/Buttons/Or");
        GetComponent<UILabel>(ref _infoLabel, "Right/Description/Label");
        GetComponent<UILabel>(ref _stateLabel, "Right/StateLabel");
        GetComponent<UILabel>(ref _titleLabel, "TitleLabel");
        GetComponent<UILabel>(ref _powerLabel, "PowerLabel");
        GetComponent<UISprite>(ref _tierIcon, "TierIcon");
        GetComponent<UILabel>(ref _timerTitle, "Right/Timer/TitleLabel");
        GetComponent<UILabel>(ref _timerTime, "Right/Timer/TimeLabel");

        UIPanel panel = _dragPanel.GetComponent<UIPanel>();
        // The clip region spans the full screen width and keeps the panel's existing height (w).
        panel.clipRange = new Vector4(0, 0, UIUtil.ScreenWidth(), panel.clipRange.w);

        // Only the title is set here; Update writes the remaining time each frame.
        _timerTitle.text = Strings.GetString("UPGRADE\nPROGRESS:");

        _panelOffscreenDisabler = _dragPanel.gameObject.AddComponent<UIPanelOffscreenDisabler>();
        _infoLabelAnim = _infoLabel.GetComponent<UIAnimationTypingText>();

        // settings is dereferenced here, so it has to be assigned before Awake runs.
        _tapToFireIconSpriteName = settings.GetSetting(UpgradeTreeData.UpgradeType.StatsTapToFire).iconName;
        _healthIconSpriteName = settings.GetSetting(UpgradeTreeData.UpgradeType.StatsHealth).iconName;
    }

    private void Start()
    {
        _button1.SetStyle(UIMainButton.Style.Normal);
        _button2.SetStyle(UIMainButton.Style.Positive);
    }

    protected override void OnActivate()
    {
        Home.instance.SwitchView(Home.Views.OnlyBack);
        Home.instance.robocopView.robocopCamera.Toggle(false);

        base.OnActivate();
    }

    protected override void OnDeactivate()
    {
        // Removes all plates and branches, so the next OpenTree starts from an empty container.
        Clear();
        base.OnDeactivate();
    }

    #endregion

    #region Features

    private WeaponShopItem _weaponItem;

    /// <summary>
    /// Keeps the item so SelectPlate shows the weapon title, tier and weapon stats, then builds
    /// that weapon's tree.
    /// </summary>
    public void OpenTree(WeaponShopItem weaponItem)
    {
        _weaponItem = weaponItem;
        OpenTree(weaponItem.GetUpgradeTreeId(), weaponItem.GetUpgradeTreeEntity());
    }

    public void OpenStatsTree()
    {
        // A null _weaponItem sends SelectPlate down the player-stats path.
        _weaponItem = null;
        OpenTree("stats", "player");
    }

    /// <summary>
    /// The order matters. _entityId must be set before AddNodeTraverse because every plate's Init
    /// receives it. Reposition needs every plate placed, since each branch reads both end
    /// positions. The panel refresh and position reset come before SelectDefaultUpgrade, so
    /// FocusOnPlate measures the plate against the reset scroll.
    /// </summary>
    private void OpenTree(string treeId, string entityId)
    {
        _entityId = entityId;
        Clear();

        UpgradeTreeData tree;
        Singleton.data.upgradeTrees.TryGetValue(treeId, out tree);
        AddNodeTraverse(tree.rootNode, null);

        // Uses soft clipping only when the quality flag is set; otherwise the panel is not
        // clipped.
        _dragPanel.panel.clipping = Singleton.quality.tempFlag1 ? UIDrawCall.Clipping.SoftClip : UIDrawCall.Clipping.None;
        
        _panelOffscreenDisabler.Init();
        Reposition();
        _dragPanel.panel.Refresh();
        _dragPanel.ResetPosition();
        SelectDefaultUpgrade();
        _statsGrid.PlayAppearAnimation();
    }

    /// <summary>
    /// Works depth first. It creates a breakthrough or common plate, puts it under the tree
    /// container, places it on the grid and registers it, then recurses into children that have no
    /// plate yet. Every child edge gets a branch, even when the child plate already exists, so
    /// converging paths show all their links. It returns the plate so the caller can attach its own
    /// branch to it.
    /// </summary>
    private UpgradeTreeNodePlate AddNodeTraverse(UpgradeTreeData.NodeData node, UpgradeTreeNodePlate parent)
    {
        UpgradeTreeNodePlate plate;

        if (node.GetUpgradeType() == UpgradeTreeData.UpgradeType.BreakThrough)
        {
            plate = UpgradeTreeNodePlateBreakthrough.Create();
        }
        else
        {
            plate = UpgradeTreeNodePlateCommon.Create();
        }

        Util.SetParent(plate.cachedTransform, _treeContainer);
        Util.Reset(plate.cachedTransform);

        plate.Init(node, _entityId, settings);
        plate.onClick = SelectPlate;
        Util.SetLocal(plate.cachedTransform, plate.node.posCol * colSpacing, (plate.node.posRow - 1) * rowSpacing, -15);
        // Registering before recursing lets the TryGetValue below find this node on any later
        // path, so Dictionary.Add never receives the same node twice.
        _nodePlates.Add(node, plate);

        foreach (UpgradeTreeData.NodeData child in node.childs)
        {
            UpgradeTreeNodePlate othr;
            _nodePlates.TryGetValue(child, out othr);

            if (othr == null)
            {
                othr = AddNodeTraverse(child, plate);
            }

            // The branch is created only once both end plates exist, because Init reads both
            // transforms and both states.
            UpgradeTreeBranch branch = NUIElement.Create<UpgradeTreeBranch>("UpgradeTreeBranch");

            Util.SetParent(branch.transform, _treeContainer);
            Util.Reset(branch.transform);

            branch.Init(plate, othr);

            _branches.Add(branch);
        }

        return plate;
    }

    /// <summary>
    /// Branch length and angle depend on both plate positions and widths, so this runs after the
    /// whole tree is placed.
    /// </summary>
    private void Reposition()
    {
        foreach (UpgradeTreeBranch branch in _branches)
        {
            branch.Reposition();
        }
    }

    private void Clear()
    {
        foreach (KeyValuePair<UpgradeTreeData.NodeData, UpgradeTreeNodePlate> pair in _nodePlates)
        {
            pair.Value.Remove();
        }

        foreach (UpgradeTreeBranch branch in _branches)
        {
            branch.Remove();
        }

        _nodePlates.Clear();
        _branches.Clear();
        _panelOffscreenDisabler.Clear();
    }

    #endregion

    #region Details

    public UIDraggablePanel dragPanel
    {
        get { return _dragPanel; }
    }

    private UpgradeTreeNodePlate _selectedPlate;
    /// <summary>
    /// Keeps one plate marked as selected. The previous plate is unmarked only if it differs, so
    /// reselecting the same plate keeps its mark; null just clears the selection. Every assignment
    /// cancels any pending auto-scroll, which is why SelectDefaultUpgrade calls FocusOnPlate after
    /// SelectPlate.
    /// </summary>
    public UpgradeTreeNodePlate selectedPlate
    {
        get { return _selectedPlate; }
        set
        {
            if (_selectedPlate != null && _selectedPlate != value)
            {
                _selectedPlate.selected = false;
            }

            _selectedPlate = value;
            
            if (_selectedPlate != null)
            {
                _selectedPlate.selected = true;
            }

            _scrollToSelectedPlate = false;
        }
    }

    private void FocusOnPlate(UpgradeTreeNodePlate plate)
    {
        // Auto-scroll is requested only when the plate lies right of the viewport centre (x >
        // 0.5); plates on the left half don't move the view.
        if (Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(plate.cachedTransform.position).x > 0.5)
        {
            _scrollToSelectedPlate = true;
        }
    }

    private bool IsAnyAnimationPlaying()
    {
        return _currentAnimations.IsPlaying();
    }

    /// <summary>
    /// Redraws the panel for the current plate after plate states change.
    /// </summary>
    private void Refresh()
    {
        SelectPlate(_selectedPlate);
    }

    /// <summary>
    /// The first selectable Available plate in enumeration order is a fallback. Any selectable
    /// plate that is Upgrading, or Upgraded with a pending completion effect, overrides it, and the
    /// last such plate wins. If nothing matches, the first selectable plate is used; First throws
    /// when no plate is selectable.
    /// </summary>
    private void SelectDefaultUpgrade()
    {
        UpgradeTreeNodePlate plate = null;

        foreach (KeyValuePair<UpgradeTreeData.NodeData, UpgradeTreeNodePlate> pair in _nodePlates)
        {
            UpgradeTreeNodePlate node = pair.Value;

            if (!node.CanBeSelected())
            {
                continue;
            }

            if (node.state == UpgradeTreeNodePlate.State.Available && plate == null)
            {
                plate = node;
            }

            if (node.state == UpgradeTreeNodePlate.State.Upgraded && node.ShouldPlayComplete() || node.state == UpgradeTreeNodePlate.State.Upgrading)
            {
                plate = node;
            }
        }

        if (plate == null)
        {
            plate = _nodePlates.First(pair => pair.Value.CanBeSelected()).Value;
        }

        SelectPlate(plate);
        FocusOnPlate(plate);
    }

    #endregion

    #region Select
    
    /// <summary>
    /// Rebuilds the whole side panel for the given plate, and does nothing while a text animation
    /// plays or when the plate can't be selected.
    /// </summary>
    private void SelectPlate(UpgradeTreeNodePlate plate)
    {
        if (IsAnyAnimationPlaying() || !plate.CanBeSelected())
        {
            return;
        }

        // Nothing in the list is still playing at this point, so it is emptied rather than
        // stopped.
        _currentAnimations.Clear();

        selectedPlate = plate;
        // The stats, power and state texts are reset first because every call fills them again
        // from scratch.
        _statsGrid.ClearStats();
        _powerLabel.text = string.Empty;
        _stateLabel.text = string.Empty;

        if (_weaponItem != null)
        {
            _titleLabel.text = Strings.GetString(_weaponItem.name);
            SetTierNearTitle(_weaponItem.tier);
        }
        else
        {
            UpgradeTreeData.StatNodeData summaryStats = Singleton.playerInfo.upgrades.GetSummaryStatsUpgrade();
            // Shows summed and maximum suit nodes, with the suit symbol in front of the summed
            // count.
            _titleLabel.text = Strings.GetStringFormat("SUIT UPGRADES {0}/{1}", UIUtil.SuitSymbol + summaryStats.summedNodes, summaryStats.summedNodesMax);
            // A negative tier hides the tier icon.
            SetTierNearTitle(-1);
        }

        if (plate == null)
        {
            _button1.gameObject.SetActive(false);
            _button2.gameObject.SetActive(false);
            _timerTitle.cachedTransform.parent.gameObject.SetActive(false);
            _infoLabel.text = string.Empty;
        }
        else
        {
            UpgradeTreeNodePlate.State currState = plate.state;
            UpgradeTreeData.NodeData currNode = plate.node;

            bool isUpgrading = currState == UpgradeTreeNodePlate.State.Upgrading;

            // Button 1 appears only for an Available node with a positive price1. Button 2 appears
            // for an Available node with a positive price2 when no tutorial runs, or for any
            // Upgrading node, where it becomes the complete-now button.
            _button1.gameObject.SetActive(currState == UpgradeTreeNodePlate.State.Available && currNode.price1 > 0);
            _button2.gameObject.SetActive(currState == UpgradeTreeNodePlate.State.Available && currNode.price2 > 0 && !Tutorial.IsRunning() || isUpgrading);
            // The handlers are reassigned on every selection so they capture the plate now shown.
            _button1.onClick = () => plate.Buy1();
            _button2.onClick = () => plate.Buy2();
            // Both label sizes are reset to 40 on every call because the Upgrading case below
            // shrinks button 2's label to 29.
            UIUtil.SetFontSize(_button2.label1, 40);
            UIUtil.SetFontSize(_button1.label1, 40);

            // The whole timer block, the parent of the timer title, is shown only while the node
            // is upgrading.
            _timerTitle.cachedTransform.parent.gameObject.SetActive(isUpgrading);

            // Stopping before the text is set restarts the typing effect on the new description.
            _infoLabelAnim.Stop();
            _infoLabel.text = plate.GetDescription();
            _infoLabelAnim.Play();

            if (currState == UpgradeTreeNodePlate.State.Available)
            {
                _button1.SetText(plate.IsBreakthroughNode() ? Strings.GetString("ATTEMPT") : Strings.GetString("BUY"),
                    UIUtil.FormatCurrencyString(currNode.price1, currNode.currency1, true));
                _button2.SetText(Strings.GetString("BUY"),
                    UIUtil.FormatCurrencyString(currNode.price2, currNode.currency2, true));
            }
            else if (currState == UpgradeTreeNodePlate.State.Upgrading)
            {
                // Instant completion is priced in instantHC with the "hard" currency, and the
                // label text is tinted with the HC colour.
                _button2.SetText(UIUtil.ToNGUIString(UIUtil.HcColor) + Strings.GetString("COMPLETE\nNOW!"), UIUtil.FormatCurrencyString(currNode.instantHC, "hard", true));
                UIUtil.SetFontSize(_button2.label1, 29);
            }
            else if (currState == UpgradeTreeNodePlate.State.Locked)
            {
                _stateLabel.text = Strings.GetString("LOCKED");
            }
            else if (currState == UpgradeTreeNodePlate.State.Upgraded)
            {
                _stateLabel.text = Strings.GetString("COMPLETED");
            }

            // Weapon stats appear only for a weapon tree with a weapon node, and player stats only
            // for the stats tree with a stat node; any other pairing leaves the grid empty.
            if (_weaponItem != null && currNode is UpgradeTreeData.WeaponNodeData)
            {
                _statsGrid.height = 328;
                Util.SetLocal(_statsGrid.transform, 40, -330, 0);

                ShopData shopData = Singleton.shopData;
                UpgradeTreeData.WeaponNodeData weaponNodeData = currNode as UpgradeTreeData.WeaponNodeData;
                // For a completed node, "after" equals "current", so the grid shows no change.
                // Otherwise each row compares the weapon's stat with the stat including this node,
                // scaled against the shop maximum for the weapon's type.
                bool isBought = currNode.IsCompleted(_weaponItem.weapon);
                StatsInfoElement.Mode mode = StatsInfoElement.Mode.Override;

                WeaponData.Type type = _weaponItem.GetWeaponData().type;
                ShopData.WeaponShopStats maxWeaponStats =
                    shopData.maxShopWeaponStatsByType[type];

                _statsGrid.AddStat(Strings.GetString("Damage"),
                    _weaponItem.damage,
                    isBought ? _weaponItem.damage : _weaponItem.GetDamageWithUpgrade(weaponNodeData),
                    maxWeaponStats.damage,
                    mode);

                _statsGrid.AddStat(Strings.GetString("Accuracy"),
                    _weaponItem.accuracy,
                    isBought ? _weaponItem.accuracy : _weaponItem.GetAccuracyWithUpgrade(weaponNodeData),
                    maxWeaponStats.accuracy,
                    mode);

                _statsGrid.AddStat(Strings.GetString("Rate Of Fire"),
                        _weaponItem.rateOfFire,
                        isBought ? _weaponItem.rateOfFire : _weaponItem.GetRateOfFireWithUpgrade(weaponNodeData),
                        maxWeaponStats.rateOfFire,
                        mode);

                _statsGrid.AddStat(Strings.GetString("Overheat Time"),
                   _weaponItem.overheatTime,
                   isBought ? _weaponItem.overheatTime : _weaponItem.GetOverheatTimeWithUpgrade(weaponNodeData),
                   maxWeaponStats.overheatTime,
                   mode);

                // The gain is shown in the positive colour only for nodes not yet bought; power
                // 120 that becomes 135 with the upgrade reads "Power: 120 (+15)".
                string description = !isBought
                    ? UIUtil.ToNGUIString(Singleton.nui.colors.statsPositive) + 
                      "(+" + (_weaponItem.GetPowerWithUpgrade(weaponNodeData) - _weaponItem.power) + ")"
                    : string.Empty;
                _powerLabel.text = Strings.GetString("Power:") + " " + _weaponItem.power + " " + description;
            }
            else if (_weaponItem == null && currNode is UpgradeTreeData.StatNodeData)
            {
                _statsGrid.height = 191;
                Util.SetLocal(_statsGrid.transform, 145, -430, 0);

                UpgradeTreeData.StatNodeData statForCurrNode = currNode as UpgradeTreeData.StatNodeData;
                UpgradeTreeData.StatNodeData summaryStats = Singleton.playerInfo.upgrades.GetSummaryStatsUpgrade();
                
                bool isBought = currNode.IsCompleted("player");

                StatsInfoElement.Mode mode = StatsInfoElement.Mode.Override;

                // Current health is the summed upgrade health plus health from breakthrough nodes.
                // The "after" value adds this node's health, rounded, unless the node is already
                // bought.
                float playerUpgradesHealth = summaryStats.playerHealth + Singleton.playerInfo.stats.hpFromBTNodes;
                float playerUpgradesHealthBonus = Singleton.data.healthTotalBonus;
                float playerUpgradesHealthAfter = isBought ? playerUpgradesHealth : Mathf.Round(playerUpgradesHealth + statForCurrNode.playerHealth);

                // These defaults apply when "player0" is missing from the enemy data; otherwise
                // base health comes from that entry. Either way, boosted health equals base plus
                // the total bonus, e.g. 1000 + 200 = 1200.
                float playerBaseHealth = 1000f;
                float playerBaseHealthBoosted = 1000f + playerUpgradesHealthBonus;
                EnemyData playerBase = null;
                if (Singleton.data.enemies.TryGetValue("player0", out playerBase))
                {
                    playerBaseHealth = playerBase.health;
                    playerBaseHealthBoosted = playerUpgradesHealthBonus + playerBase.health;
                }

                _statsGrid.AddStatWithSubstitutions(
                    Strings.GetString("Health"),
                    playerUpgradesHealth,
                    playerUpgradesHealthAfter,
                    playerUpgradesHealthBonus,
                    playerBaseHealth,
                    playerBaseHealthBoosted,
                    mode, 
                    _healthIconSpriteName, 
                    settings.iconHealthColor);

                // Tap to fire is a percentage of completed point-shooting upgrades, capped for
                // display at 100; the node adds one completion only if its type is StatsTapToFire.
                _statsGrid.AddStat(Strings.GetString("Tap to fire"),
                    GetPointShooting(),
                    isBought ? GetPointShooting() : GetPointShootingWithUpgrade(statForCurrNode),
                    100,
                    mode,
                    _tapToFireIconSpriteName,
                    settings.iconTap2FireColor);
            }

            RefreshPanel();
        }

        // Runs on every call so the "or" label matches the buttons that are visible.
        RepositionButtons();

        _button1.PlayAppearAnimation();
        // The second button appears 0.2 s after the first.
        _button2.PlayAppearAnimation(0.2f);
    }

    private void RepositionButtons()
    {
        int buttonCount = 0;
        buttonCount += _button1.gameObject.activeSelf ? 1 : 0;
        buttonCount += _button2.gameObject.activeSelf ? 1 : 0;
        _button1.SetSize(buttonCount == 2 ? buttonsWidth : buttonsWidth, _button1.height);
        _button2.SetSize(buttonsWidth, _button2.height);
        // The "or" label is shown only when both buttons are visible.
        _orLabel.gameObject.SetActive(buttonCount == 2);
    }

    private void SetTierNearTitle(int tier)
    {
        // Any negative tier hides the icon; the icon is still repositioned below while hidden.
        _tierIcon.gameObject.SetActive(tier >= 0);

        if (_tierIcon.gameObject.activeSelf)
        {
            UIUtil.SetupTierIcon(_tierIcon, tier);
        }

        Vector2 textSize = UIUtil.GetTextSize(_titleLabel);
        // Offsets the icon to the left of the title's position by half the measured text width
        // plus 10; a 300-wide title puts it 160 units left.
        _tierIcon.cachedTransform.localPosition = _titleLabel.cachedTransform.localPosition - new Vector3(textSize.x / 2 + 10, 0, 0);   
    }
    #endregion

    #region Update

    /// <summary>
    /// Runs in this order each frame: detect plate state changes, play outcome text for the
    /// selected plate, refresh when allowed, update the timer, then auto-scroll.
    /// </summary>
    private void Update()
    {
        bool update = false;

        foreach (UpgradeTreeNodePlate plate in _nodePlates.Values)
        {
            // Once update is true, the || short-circuits and stops reading flags; none of the
            // flags are reset here.
            update = update || plate.stateChanged;
        }

        if (_selectedPlate != null)
        {    
            // At most one outcome plays per frame, checked as completed, then failed, then
            // success. Each flag is cleared after its animation starts so it plays once, and the
            // others wait for later frames.
            if (_selectedPlate.justCompleted)
            {
                PlayTextAnimation(Strings.GetString("COMPLETED"), "complete");
                _selectedPlate.justCompleted = false;
            }
            else if (_selectedPlate.justFailed)
            {
                PlayTextAnimation(Strings.GetString("FAILURE"), "fail");
                _selectedPlate.justFailed = false;
            }
            else if (_selectedPlate.justSuccess)
            {
                PlayTextAnimation(Strings.GetString("SUCCESS"), "success");
                _selectedPlate.justSuccess = false;
            }
        }

        // An outcome animation started above in this same frame defers the refresh. The
        // stateChanged flags stay set, so the refresh runs on the first frame after the animation
        // ends.
        if (update && !IsAnyAnimationPlaying())
        {
            foreach (UpgradeTreeNodePlate plate in _nodePlates.Values)
            {
                plate.stateChanged = false;
                plate.UpdateState();
            }

            foreach (UpgradeTreeBranch branch in _branches)
            {
                branch.UpdateState();
            }

            Refresh();
        }

        // The timer text is only active while the timer block is shown, i.e. for an Upgrading
        // selection.
        if (selectedPlate != null && _timerTime.gameObject.activeInHierarchy && selectedPlate.GetUpgrade() != null)
        {
            long ticks = selectedPlate.GetUpgrade().GetUpgradeTimeLeft().Ticks;
            // Treats the time left as DateTime ticks to format it as HH:mm:ss; a negative
            // remainder is clamped to zero.
            _timerTime.text = new DateTime(ticks > 0 ? ticks : 0).ToString("HH:mm:ss");
        }

        if (_selectedPlate != null && _scrollToSelectedPlate)
        {
            // A drag with momentum above 0.005 cancels auto-scroll, so the user's scroll wins.
            if (Mathf.Abs(_dragPanel.currentMomentum.x) > 0.005f)
            {
                _scrollToSelectedPlate = false;
            }
            else
            {
                // Distance is measured from the viewport centre in viewport units. Speed is eased
                // by cubicOut over that distance times 1.3, clamped to 0..1. The step uses
                // deltaTime capped at 0.1 s and is limited to the remaining pixel distance, so one
                // frame never overshoots. A plate at 0.8 gives distance 0.3, eased input 0.39, and
                // the panel moves left.
                Vector3 selectedPlayeScreenPos = 
                    Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(_selectedPlate.transform.position);
                float distance = selectedPlayeScreenPos.x - 0.5f;
                float viewDistance = Mathf.Abs(distance * UIUtil.ScreenWidth());
                float mult = Interpolators.cubicOut(Mathf.Clamp01(Mathf.Abs(distance) * 1.3f), 40, 4960, 1);
                _dragPanel.MoveRelative(new Vector3(Mathf.Clamp(-Mathf.Sign(distance) * Mathf.Min(Time.deltaTime, 0.1f) * mult, -viewDistance, viewDistance), 0, 0));

                // Auto-scroll stops once the plate is within 0.01 of the viewport centre.
                if (Mathf.Abs(distance) < 0.01f)
                {
                    _scrollToSelectedPlate = false;
                }
            }
        }
    }

    #endregion

    #region Animations
    
    /// <summary>
    /// Stops any running text animation, shows the text in the state label, hides the timer and
    /// buttons, and plays every animation tagged animId under the state label. When the longest one
    /// finishes, the label clears and the buttons and "or" label get back the visibility they had
    /// when this started.
    /// </summary>
    private void PlayTextAnimation(string text, string animId)
    {
        _currentAnimations.StopAndClear();

        _stateLabel.text = text;
        _timerTitle.cachedTransform.parent.gameObject.SetActive(false);
        
        bool b1Visible = _button1.gameObject.activeSelf;
        bool b2Visible = _button2.gameObject.activeSelf;
        bool orVisible = _orLabel.gameObject.activeSelf;
        _button1.gameObject.SetActive(false);
        _button2.gameObject.SetActive(false);
        _orLabel.gameObject.SetActive(false);

        UIAnimationUtil.GetAllUIAnimationsById(_stateLabel, animId, a => _currentAnimations.Add(a.Play()));
        _currentAnimations.GetLongest().onFinish = () =>
        {
            _stateLabel.text = string.Empty;
            _button1.gameObject.SetActive(b1Visible);
            _button2.gameObject.SetActive(b2Visible);
            _orLabel.gameObject.SetActive(orVisible);
        };
    }
   
    #endregion

    public UIMainButton button1
    {
        get { return _button1; }
    }

    public UIMainButton button2
    {
        get { return _button2; }
    }

    /*
     * 
     * STATS GETTERS
     * 
     */

    private int GetHealth()
    {
        // Percentage of completed upgrades out of the total, rounded: 3 of 8 gives 37.5, which
        // rounds to 38.
        return Mathf.RoundToInt(100f * ((float) Singleton.data.healthUpgradesCompleted / (float) Singleton.data.healthUpgradesTotal));
    }

    private int GetHealthWithoutUpgrade(UpgradeTreeData.StatNodeData node)
    {
        // Counts one fewer completion only when the node is a health node, e.g. 3 of 8 becomes 2
        // of 8, which is 25.
        return Mathf.RoundToInt(100f * ((float)(Singleton.data.healthUpgradesCompleted + (node.GetUpgradeType() == UpgradeTreeData.UpgradeType.StatsHealth ? -1 : 0)) / (float)Singleton.data.healthUpgradesTotal));
    }

    private int GetHealthWithUpgrade(UpgradeTreeData.StatNodeData node)
    {
        // Counts one more completion only when the node is a health node, e.g. 3 of 8 becomes 4 of
        // 8, which is 50.
        return Mathf.RoundToInt(100f * ((float)(Singleton.data.healthUpgradesCompleted + (node.GetUpgradeType() == UpgradeTreeData.UpgradeType.StatsHealth ? 1 : 0)) / (float)Singleton.data.healthUpgradesTotal));
    }
    
    private int GetScan()
    {
        return Mathf.RoundToInt(100f * ((float)Singleton.data.scanUpgradesCompleted / (float)Singleton.data.scanUpgradesTotal));
    }

    private int GetScanWithoutUpgrade(UpgradeTreeData.StatNodeData node)
    {
        return Mathf.RoundToInt(100f * ((float)(Singleton.data.scanUpgradesCompleted + (node.GetUpgradeType() == UpgradeTreeData.UpgradeType.StatsScan ? -1 : 0)) / (float)Singleton.data.scanUpgradesTotal));
    }

    private int GetScanWithUpgrade(UpgradeTreeData.StatNodeData node)
    {
        return Mathf.RoundToInt(100f * ((float)(Singleton.data.scanUpgradesCompleted + (node.GetUpgradeType() == UpgradeTreeData.UpgradeType.StatsScan ? 1 : 0)) / (float)Singleton.data.scanUpgradesTotal));
    }

    private int GetPointShooting()
    {
        return Mathf.RoundToInt(100f * ((float)Singleton.data.pointShootingUpgradesCompleted / (float)Singleton.data.pointShootingUpgradesTotal));
    }

    private int GetPointShootingWithoutUpgrade(UpgradeTreeData.StatNodeData node)
    {
        return Mathf.RoundToInt(100f * ((float)(Singleton.data.pointShootingUpgradesCompleted + (node.GetUpgradeType() == UpgradeTreeData.UpgradeType.StatsTapToFire ? -1 : 0)) / (float)Singleton.data.pointShootingUpgradesTotal));
    }

    private int GetPointShootingWithUpgrade(UpgradeTreeData.StatNodeData node)
    {
        // The tap-to-fire row uses this as its "after" value for nodes not yet bought; other stat
        // types leave the percentage unchanged.
        return Mathf.RoundToInt(100f * ((float)(Singleton.data.pointShootingUpgradesCompleted + (node.GetUpgradeType() == UpgradeTreeData.UpgradeType.StatsTapToFire ? 1 : 0)) / (float)Singleton.data.pointShootingUpgradesTotal));
    }
}
