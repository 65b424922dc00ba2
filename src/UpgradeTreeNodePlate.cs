/*
 * Runs one clickable plate for a node of an upgrade tree, bound to one entity id. Init stores the
 * node, entity and settings, then UpdateState works out a State from the player's saved upgrade
 * record and node data, and calls the subclass hook OnStateChanged. Buy turns a click into an
 * action: start research, open a chance popup for breakthrough nodes, or finish a running research
 * for hard currency. Each of these ends in UpdateState. The selected property fades and scales the
 * selection sprite and toggles the outline's "selecteed" animation. Subclasses supply the visuals,
 * the reaction to state changes and the description.
 */
using System;
using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.SoundManager;

public abstract class UpgradeTreeNodePlate : NUIElement 
{
    /// <summary>
    /// Computed only by UpdateState. Upgrading lasts while a saved record exists but is not
    /// completed, even after its timer has run out, until UpdateState runs again.
    /// </summary>
    public enum State
    {
        Locked,
        Available,
        Upgrading,
        Upgraded,
    }

    protected UpgradeTreeNodePlate()
    {
    }

    public UpgradeTreeData.NodeData node
    {
        get;
        private set;
    }

    public string entityId
    {
        get;
        private set;
    }

    /// <summary>
    /// The just* flags are raised by subclass animation callbacks and are all reset when the plate
    /// becomes selected; no shown code raises justSuccess.
    /// </summary>
    public bool justCompleted;

    public bool justFailed;

    public bool justSuccess;

    /// <summary>
    /// Subclasses set this after a runtime state change or a finished animation; this class only
    /// clears it in Awake.
    /// </summary>
    public bool stateChanged { get; set; }
    /// <summary>
    /// Starts true so that selected = false in Init counts as a change and runs the deselect path,
    /// which also calls UpdateVisual.
    /// </summary>
    private bool _selected = true;
    protected UISprite _back;
    protected UISprite _selection;
    protected UISprite _outline;
    private UIBaseButton _button;
    protected Vector3 _selectionOriginalScale;

    private UIAnimationScaleAbsolute _selectionScaleAnim;

    private UIAnimationAlpha _selectionAlphaAnim;

    private UIAnimation _selectionBreathAnim;

    protected UpgradesSave.Upgrade _upgrade;

    public Action<UpgradeTreeNodePlate> onClick;

    public float scale
    {
        get { return _setting.scale; }
    }

    public float width
    {
        // Plate width after UpdateVisual has applied the setting scale; _setting is only set once
        // Init has run.
        get { return UIUtil.GetWidth(_back) * scale;}
    }

    public State state
    {
        get; 
        private set;
    }

    public UpgradesSave.Upgrade GetUpgrade ()
    {
        return _upgrade;
    }

    public bool ShouldPlayComplete ()
    {
        // True only while a saved record exists and its completion animation has not yet been
        // marked as played.
        return _upgrade != null && !_upgrade.completePlayed;
    }

    protected virtual void Awake ()
    {
        GetComponent(ref _back, "Back");
        GetComponent(ref _selection, "Selection");
        GetComponent(ref _outline, "Outline");
        stateChanged = false;
        _selectionOriginalScale = _selection.cachedTransform.localScale;
        // Reads the alpha animation already on the selection object (or null) before the next line
        // adds a second one, so the breath animation and the fade animation stay separate
        // components.
        _selectionBreathAnim = _selection.gameObject.GetComponent<UIAnimationAlpha>();
        _selectionScaleAnim = _selection.gameObject.AddComponent<UIAnimationScaleAbsolute>();
        _selectionAlphaAnim = _selection.gameObject.AddComponent<UIAnimationAlpha>();
        // Both added animations are kept after finishing because every selection toggle reuses
        // them.
        _selectionScaleAnim.destroyOnFinish = false;
        _selectionAlphaAnim.destroyOnFinish = false;
        _button = GetComponent<UIBaseButton>();
        _button.onClick += () =>
        {
            if (onClick != null)
            {
                onClick(this);
            }
        };
    }
    protected UpgradeNodesSettings _settings;
    protected UpgradeNodesSettings.UpgradeTypeSetting _setting;
    /// <summary>
    /// Needs Awake to have run first.
    /// </summary>
    public virtual void Init (UpgradeTreeData.NodeData node_, string entity, UpgradeNodesSettings settings)
    {
        node = node_;
        entityId = entity;
        _settings = settings;
        // Must be set before selected = false below, because the deselect path calls UpdateVisual,
        // which reads _setting.
        _setting = _settings.GetSetting(node.GetUpgradeType());
        selected = false;
        // Cancels the fade-out that the deselect just started.
        _selectionAlphaAnim.Stop();
        // fromInit = true makes OnStateChanged fire even if the state did not change.
        UpdateState(true);
        UpdateVisual();
    }

    public virtual bool CanBeSelected ()
    {
        return true;
    }

    public bool selected
    {
        get
        {
            return _selected;
        }
        set
        {
            // Only real changes animate. Selecting fades alpha 0 to 1 and shrinks the sprite from
            // 2.1 times its original scale to 1 over 0.4 s, then restarts the breath animation
            // after 0.5 s. Deselecting only fades alpha 1 to 0.
            if (value != _selected)
            {
                if (_selectionBreathAnim != null)
                {
                    _selectionBreathAnim.Stop();
                }
                _selected = value;
                _selectionAlphaAnim.Setup(_selected ? 0 : 1, _selected ? 1 : 0, 0f, 0.4f, Interpolators.EasingType.Linear).Play();
                if (_selected == true)
                {
                    justCompleted = false;
                    justFailed = false;
                    justSuccess = false;
                    _selectionScaleAnim.Setup(_selectionOriginalScale * (_selected ? 2.1f : 1f), _selectionOriginalScale * (_selected ? 1f : 2.1f), 0f, 0.4f, Interpolators.EasingType.ExponentialOut).Play();
                    if (_selectionBreathAnim != null)
                    {
                        _selectionBreathAnim.delayBeforeStart = 0.5f;
                        _selectionBreathAnim.Play();
                    }
                }
                // Passes stop = true when deselected.
                PlaySelecteed(!_selected);
            }
        }
    }

    private UIAnimation _selecteedAnim;
    public void PlaySelecteed (bool stop)
    {
        if(_selecteedAnim == null)
            _selecteedAnim = _outline.GetUIAnimationsById ("selecteed");

        if(!stop)
            _selecteedAnim.Play();
        else
        {
            _selecteedAnim.Stop();
            UpdateVisual();
        }
    }

    public void Buy1 ()
    {
        Buy (true);
    }

    public void Buy2 ()
    {
        Buy (false);
    }

    private void HandleClick ()
    {
        if(onClick != null)
        {
            onClick(this);
        }
    }

    public virtual void Buy (bool firstPrice)
    {
        if(state == State.Available)
        {
            // Only one research may run per entity at a time.
            if(Singleton.playerInfo.upgrades.GetUpgradesInProcessCount(entityId) > 0)
            {
                Singleton.nui.ShowInfoPopup(Strings.GetString("You must finish researching other node."));
            }
            else if(IsBreakthroughNode() && firstPrice)
            {
                // Only checks funds here; the popup receives this plate and nothing is spent in
                // this method.
                if(CheckEnoughRunUpgradeMoney (firstPrice))
                    ChanceUpgradePopup.Open().Init(this);
            }
            else
            {
                TryRunUpgrade(firstPrice);
            }
        }
        else if(state == State.Upgrading)
        {
            // For an Upgrading node, the buy action finishes it for node.instantHC hard currency.
            InstantUpgrade();
        }
        UpdateState();
    }

    private bool CheckEnoughRunUpgradeMoney (bool firstPrice)
    {
        StatsSave.Controller _stats = Singleton.playerInfo.stats;
        // firstPrice picks the currency1/price1 pair, otherwise currency2/price2.
        var type = firstPrice ? node.currency1 : node.currency2;
        var price = firstPrice ? node.price1 : node.price2;
        var enoughMoney = _stats.IsEnoughMoney(type, price);
        if (!enoughMoney)
        {
            Singleton.nui.ShowNotEnoughMoney(type, price);
        }
        return enoughMoney;
    }

    private bool CheckEnoughInstantUpgradeMoney ()
    {
        StatsSave.Controller _stats = Singleton.playerInfo.stats;
        var enoughMoney = _stats.IsEnoughMoney("hard", this.node.instantHC);
        if (!enoughMoney)
        {
            Singleton.nui.ShowNotEnoughMoney("hard", this.node.instantHC);
        }
        return enoughMoney;
    }

    private void ShowInstantUpgradePopup ()
    {
        InfoPopup popup = InfoPopup.Open();
        popup.Init(Strings.GetString("Info"), Strings.GetString("Would like to instant upgrade?"));
        popup.AddButton (String.Format ("{0} ({1} {2})", Strings.GetString("Yes"), node.instantHC, Strings.GetString("HC")), UIMainButton.Style.Positive, InstantUpgrade);
        popup.AddButton("No");
    }

    private void TryRunUpgrade (bool firstPrice)
    {
        StatsSave.Controller _stats = Singleton.playerInfo.stats;
        if(CheckEnoughRunUpgradeMoney (firstPrice))
        {
            // The money is spent before the upgrade is recorded.
            _stats.SpendMoney(firstPrice ? node.currency1 : node.currency2, firstPrice ? node.price1 : node.price2, "TryRunUpgrade", "Upgrade", "DEBIT_IN_APP_PURCHASE");
            RunUpgrade (firstPrice);
        }
    }

    private void RunUpgrade (bool firstPrice)
    {
        string currencyName = firstPrice ? node.currency1 : node.currency2;
        // Paying in "hard" currency completes the node at once; any other currency starts a timed
        // research.
        if(currencyName == "hard")
        {
            node.CompleteUpgrade(this.entityId);
        }
        else
        {
            node.RunUpgrade(this.entityId);
        }
        UpdateState();
    }

    public virtual void PlayUpgradeFail(){}

    private void InstantUpgrade ()
    {
        if (CheckEnoughInstantUpgradeMoney())
        {
            Singleton.playerInfo.stats.SpendMoney("hard", this.node.instantHC, "InstantUpgrade", "Upgrade", "DEBIT_IN_APP_PURCHASE");
            this.node.CompleteUpgrade(this.entityId);
            UpdateState();
        }
    }

    public void FreeInstantUpgrade ()
    {
        // Completes the node without any money check or spending.
        this.node.CompleteUpgrade(this.entityId);
        UpdateState();
    }

    public void UpdateState ()
    {
        UpdateState(false);
    }

    private void UpdateState (bool fromInit)
    {
        State oldState = this.state;
        // Priority: an existing saved record decides first (completed gives Upgraded, otherwise
        // Upgrading), then the lock check, then node completion.
        UpgradesSave.Upgrade nodeUpgrading = Singleton.playerInfo.upgrades.GetUpgrade(this.entityId, this.node);
        if(nodeUpgrading != null)
        {
            _upgrade = nodeUpgrading;
            if(_upgrade.completed)
            {
                state = State.Upgraded;
            }
            else
            {
                state = State.Upgrading;
            }
        }
        else if(node.IsLocked(this.entityId))
        {
            state = State.Locked;
        }
        else
        {
            state = node.IsCompleted(this.entityId) ? State.Upgraded : State.Available;
        }

        if(oldState != state || fromInit)
        {
            OnStateChanged(fromInit);
        }
    }

    protected abstract void OnStateChanged (bool fromInit);

    public abstract bool IsBreakthroughNode();
    public abstract string GetDescription();

    protected virtual void UpdateVisual ()
    {
        cachedTransform.localScale = new Vector3(_setting.scale, _setting.scale, _setting.scale);
        _selection.cachedTransform.localScale = _selectionOriginalScale * 1f;
        // The hit area is fixed at 210 by 210, whatever the setting scale is.
        _button.boxCollider.size = new Vector3(210f, 210f, 0) * 1f;
    }

    public bool IsUpgraded ()
    {
        return state == State.Upgraded;
    }

    public bool IsUpgrading ()
    {
        if(state == State.Upgrading)
        {
            // Also false once the record's research has stopped, even while the state is still
            // Upgrading.
            return _upgrade.IsUpgrading();
        }
        return false;
    }

    protected virtual void Update ()
    {
    }

    public virtual void PlayCompleteAnimation ()
    {

    }
}
