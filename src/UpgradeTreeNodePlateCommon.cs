/*
 * Plate for a regular (non-breakthrough) node. Init picks the large suit or weapon image, the
 * small icon from the type setting, and the localized label. UpdateVisual sets colors, outline and
 * a progress fill from the research time left. Update redraws every frame during research and
 * calls UpdateState once the record stops, which leads through OnStateChanged to
 * PlayCompleteAnimation. That animation flies in a temporary copy of the plate, then destroys it
 * and redraws.
 */
using System;
using UnityEngine;
using Zenmetor.Localization;

public class UpgradeTreeNodePlateCommon : UpgradeTreeNodePlate 
{
    private UILabel _label;
    private UISprite _backFill;
    private UISprite _icon;
    private UITexture _iconSuit;
    private UISprite _blob;

    public UpgradeTreeNodePlateCommon()
    {
    }

    public static UpgradeTreeNodePlateCommon Create()
    {
        return NUIElement.Create<UpgradeTreeNodePlateCommon>();
    }

    protected override void Awake ()
    {
        // Unlike the breakthrough plate, base.Awake runs before this class fetches its children.
        base.Awake();
        GetComponent(ref _label, "Label");
        GetComponent(ref _backFill, "BackFill");
        GetComponent(ref _icon, "Icon");
        GetComponent(ref _iconSuit, "IconSuit");
        GetComponent(ref _blob, "Blob");
    }

    private bool isSuitUnlock
    {
        get
        {
            return node.GetUpgradeType() == UpgradeTreeData.UpgradeType.StatsSuit;
        }
    }

    private bool isWeaponIcon
    {
        get
        {
            return node.GetUpgradeType() == UpgradeTreeData.UpgradeType.WeaponIcon;
        }
    }

    private bool isBigIcon
    {
        get
        {
            // Suit and weapon-icon nodes show the large _iconSuit texture.
            return isWeaponIcon || isSuitUnlock;
        }
    }

    public override void Init (UpgradeTreeData.NodeData node_, string weapon, UpgradeNodesSettings settings)
    {
        base.Init(node_, weapon, settings);
        if(isSuitUnlock)
        {
            // Needs the node to be a StatNodeData; suitUnlock 1 shows the white suit and any other
            // value the black one.
            UIUtil.SetTexture(_iconSuit, (node as UpgradeTreeData.StatNodeData).suitUnlock == 1 ? "SuitWhite" : "SuitBlack");
            UIUtil.SetSize(_iconSuit, 205, 205);
        }
        if (isWeaponIcon)
        {
            // The entity id passed as weapon is used to look up the shop item whose image is
            // shown.
            UIUtil.SetTexture (_iconSuit, Singleton.shopData.GetWeaponShopItemByWeapon(weapon).image);
            UIUtil.SetSize(_iconSuit, 150, 150);
        }
        _iconSuit.gameObject.SetActive (isBigIcon);
        var hasIcon = !String.IsNullOrEmpty(_setting.iconName);
        _icon.gameObject.SetActive(hasIcon);
        if(hasIcon)
        {
            _icon.spriteName = _setting.iconName;
            UIUtil.ResizeToSpriteSize(_icon, _setting.iconScale);
        }
        // Commas in the node label become the localized separator string.
        _label.text = node.label.Replace(",", Strings.GetStringFormat("NUMBER_SEPERATION_SYMBOL"));
        // With a label the icon is raised 24 units to make room for it; with no label it stays
        // centered.
        _icon.cachedTransform.SetLocalY(String.IsNullOrEmpty(_label.text) ? 0f : 24f);
    }

    public override bool CanBeSelected ()
    {
        UpgradeTreeData.UpgradeType type = node.GetUpgradeType();
        // Weapon-icon nodes and suit nodes with suitUnlock of 1 or less cannot be selected;
        // everything else falls back to the base, which allows selection.
        if (type == UpgradeTreeData.UpgradeType.WeaponIcon || 
            (type == UpgradeTreeData.UpgradeType.StatsSuit && ((node as UpgradeTreeData.StatNodeData).suitUnlock <= 1)))
        {
            return false;
        }
        return base.CanBeSelected();
    }

    protected override void UpdateVisual ()
    {
        // Base first, so its scale and collider reset come before the sprite sizing below.
        base.UpdateVisual ();
        var scale = 1f;
        _back.color = IsUpgraded() ? _setting.backColor : _settings.upgradeLockedBackColor;
        UIUtil.ResizeToSpriteSize(_back, scale);
        _blob.color = _setting.backColor;
        // The blob stays invisible until a completion animation plays it.
        _blob.alpha = 0f;

        if (isBigIcon == false)
        {
            _outline.color = _setting.backColor;
            _outline.alpha = state == State.Available ? 1 : 0;
        }
        else
        {
            // Large-icon nodes keep a white outline and leave its alpha unchanged.
            _outline.color = Color.white;
        }
        UIUtil.ResizeToSpriteSize(_backFill, scale);
        _backFill.color = _setting.backColor;
        _backFill.gameObject.SetActive(state == State.Upgrading);
        _icon.alpha = state == State.Upgraded ? 0.7f : 0.2f;
        if (state == State.Upgrading && _upgrade != null)
        {
            // Fraction of research time left. With upgradeTime 100 and 25 s left it is 0.25, so
            // the fill is 0.75. With upgradeTime 0 the fraction is 0 and the fill is 1.
            var percentUsed = node.upgradeTime > 0 ? ((float)_upgrade.GetUpgradeTimeLeft().TotalSeconds/node.upgradeTime) : 0f;
            _backFill.fillAmount = 1 - Mathf.Clamp01(percentUsed);
        }
        else if(state == State.Upgraded)
        {
            _backFill.fillAmount = 1f;
        }
    }

    public override bool IsBreakthroughNode()
    {
        return false;
    }

    protected override void Update ()
    {
        base.Update();
        if(state == State.Upgrading)
        {
            // While the timer runs, the fill is redrawn each frame. Once it stops, UpdateState
            // moves the plate on, normally to Upgraded.
            if(_upgrade.IsUpgrading())
            {
                UpdateVisual();
            }
            else
            {
                UpdateState();
            }
        }
    }

    protected override void OnStateChanged (bool fromInit)
    {
        if(state == State.Available)
        {
            // stateChanged is raised only for changes at runtime, not for the state found on Init.
            if(!fromInit)
            {
                stateChanged = true;
            }
            PlayBecomeAvailable();
        }
        else if(state == State.Upgraded)
        {
            if(!fromInit || ShouldPlayComplete ())
            {
                // Called by method name through Unity's Invoke, so renaming PlayCompleteAnimation
                // breaks this silently. On Init it waits 1 s; at runtime the delay is 0.
                Invoke("PlayCompleteAnimation", fromInit ? 1f : 0f);
            }
        }
        else
        {
            if(!fromInit)
            {
                stateChanged = true;
            }
            UpdateVisual();
        }
    }

    public override string GetDescription()
    {
        string label = node.label.Replace(",", Strings.GetStringFormat("NUMBER_SEPERATION_SYMBOL"));
        switch (node.GetUpgradeType())
        {
            case UpgradeTreeData.UpgradeType.StatsHealth:
                return Strings.GetStringFormat("Health Upgrade ({0})", label);
            case UpgradeTreeData.UpgradeType.StatsScan:
                return Strings.GetStringFormat("Scan Upgrade ({0})", label);
            case UpgradeTreeData.UpgradeType.StatsTapToFire:
                    // The first non-zero field picks the text. If all four are zero the switch
                    // breaks and an empty string is returned.
                    var node1 = node as UpgradeTreeData.StatNodeData;
                    if (node1.pointShootingCooldown != 0)
                    {
                        return Strings.GetStringFormat("Focus Mode Cooldown ({0})", label);
                    }
                    else if (node1.pointShootingDamageModifier != 0)
                    {
                        return Strings.GetStringFormat("Focus Mode Damage ({0})", label);
                    }
                    else if (node1.pointShootingDuration != 0)
                    {
                        return Strings.GetStringFormat("Focus Mode Duration ({0})", label);
                    }
                    else if (node1.pointShootingTaps != 0)
                    {
                        return Strings.GetStringFormat("Focus Mode Taps ({0})", label);
                    }
                break;
            case UpgradeTreeData.UpgradeType.StatsSuit:
                var node2 = node as UpgradeTreeData.StatNodeData;
                return node2.suitUnlock == 1 ? Strings.GetString("White Suit") : Strings.GetString("Black Suit");
            case UpgradeTreeData.UpgradeType.WeaponAccuracy:
                return Strings.GetStringFormat("Accuracy ({0})", label);
            case UpgradeTreeData.UpgradeType.WeaponAmmoAP:
            case UpgradeTreeData.UpgradeType.WeaponAmmoCryo:
            case UpgradeTreeData.UpgradeType.WeaponAmmoElectro:
            case UpgradeTreeData.UpgradeType.WeaponAmmoExplosive:
            case UpgradeTreeData.UpgradeType.WeaponAmmoIncendiary:
                    var node3 = node as UpgradeTreeData.WeaponNodeData;
                    var ammoType = node3.GetAmmoType();
                    // Uses the localized ammo name, or an empty one when the node has no ammo
                    // type.
                    return Strings.GetStringFormat("Ammuntion ({0})", ammoType.HasValue ? ammoType.Value.ToLocalizedName() : string.Empty);
            case UpgradeTreeData.UpgradeType.WeaponDamage:
                return Strings.GetStringFormat("Damage ({0})", label);
            case UpgradeTreeData.UpgradeType.WeaponDamageVsCovers:
                return Strings.GetStringFormat("Damage Vs Covers ({0})", label);
            case UpgradeTreeData.UpgradeType.WeaponOverheatCooldown:
                return Strings.GetStringFormat("Overheat Cooldown ({0})", label);
            case UpgradeTreeData.UpgradeType.WeaponOverheatReduce:
                return Strings.GetStringFormat("Heat Reduction ({0})", label);
            case UpgradeTreeData.UpgradeType.WeaponRateOfFire:
                return Strings.GetStringFormat("Rate of fire ({0})", label);
        }
        // Any type not listed above gets an empty description.
        return string.Empty;
    }

    public override void PlayCompleteAnimation ()
    {
        // A temporary sibling copy of the plate, with its own UIPanel so the panel-alpha
        // animations fade back, icon and label together.
        Transform newPlate = new GameObject ("UnlockedPlate").transform;
        newPlate.SetParentAndReset(cachedTransform.parent);
        newPlate.gameObject.layer = Const.LayerGui;
        newPlate.gameObject.AddComponent<UIPanel>();

        UISprite back = (UnityEngine.Object.Instantiate (_back.gameObject) as GameObject).GetComponent<UISprite>();
        back.color = _setting.backColor;
        back.cachedTransform.parent = newPlate;
        back.cachedTransform.CopyLocalFrom(_back.cachedTransform);

        Transform icon = (UnityEngine.Object.Instantiate (_icon.gameObject) as GameObject).transform;
        icon.parent = newPlate;
        icon.CopyLocalFrom(_icon.cachedTransform);

        Transform label = (UnityEngine.Object.Instantiate (_label.gameObject) as GameObject).transform;
        label.parent = newPlate;
        label.CopyLocalFrom(_label.cachedTransform);

        newPlate.CopyLocalFrom(cachedTransform);
        // Moves the copy in front of the real plate.
        newPlate.SetLocalZ(-10f);
        // The copy shrinks from 5 times to normal size over 0.93 s and fades in over 0.15 s.
        newPlate.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(5f, 1f, 0f, 0.93f, Interpolators.EasingType.ExponentialOut).Play();
        newPlate.gameObject.AddComponent<UIAnimationAlphaPanel>().Setup(0f, 1f, 0f, 0.15f, Interpolators.EasingType.Linear).Play();
        UIAnimationAlphaPanel animation = newPlate.gameObject.AddComponent<UIAnimationAlphaPanel>().Setup(1f, 0f, 0f, 0.7f, Interpolators.EasingType.Linear);
        // The fade-out starts at 0.73 s and takes 0.7 s, so the copy is destroyed about 1.43 s
        // after the start. Its callback then redraws the plate and raises the flags.
        animation.delayBeforeStart = 0.73f;
        animation.onFinish += () => 
        {
            UnityEngine.Object.Destroy(newPlate.gameObject);
            UpdateVisual();
            stateChanged = true;
            justCompleted = true;
        };
        animation.Play();

        UIAnimationUtil.PlayAllUIAnimations(_blob);

        _back.gameObject.AddComponent<UIAnimationColor>().Setup(_back.color, _setting.backColor, 0.73f, 0.2f, Interpolators.EasingType.Linear).Play();

        // With pingPong the selection ring grows to 1.3 times its scale and comes back.
        var scaleAnim = _selection.gameObject.AddComponent<UIAnimationScaleAbsolute>()
            .Setup(_selectionOriginalScale, _selectionOriginalScale * 1.3f, 0.15f, 0.63f, Interpolators.EasingType.ExponentialIn);
        scaleAnim.pingPong = true;
        scaleAnim.Play();

        if (_upgrade != null)
        {
            // Marked as played as soon as the animation starts, so ShouldPlayComplete turns false
            // for later Inits.
            _upgrade.completePlayed = true;
        }
    }

    public void PlayBecomeAvailable ()
    {
        var anim = UIAnimationUtil.GetUIAnimationsById(_outline, "available");
        // The outline animation redraws the plate when it ends.
        anim.onFinish = () => UpdateVisual();
        anim.Play();
    }
}
