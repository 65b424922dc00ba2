/*
 * Drives one shop tile in the UI by binding a CommonShopItem to labels, textures and sprites, then
 * letting the item lay the tile out through SetupShopPlate whenever the item signals a state
 * change. Awake caches child widgets and the default sizes and positions that later resize calls
 * measure from. Init subscribes to the new item and drops the old subscription, and OnDeactivate
 * drops it again. Update polls the item's sale flag and refreshes on each change. The selected
 * property and PlayAppearAnimation run alpha, scale and text animations, and the appear animations
 * are gathered in one shared list.
 */
using System;
using System.Linq;
using UnityEngine;
using Zenmetor.Plugins.AChartEngine;
using Zenmetor.Localization;

public class CommonShopItemPlate : BaseShopItemPlate
{
    protected UILabel _nameLabel;
    protected UITexture _weaponTexture;
    /// <summary>
    /// Shown only for box items, where it holds the image of a valuable box entry the player does
    /// not own yet.
    /// </summary>
    protected UITexture _mysteryWeaponTexture;

    public UISprite selection;

    public UISprite sideLineLeft;
    public UISprite sideLineRight;
    public UILabel numberLabel;

    public GameObject timerBlock;
    public ShopTimer timerShop;

    public GameObject pricesBlock;
    public UISprite statusBack;
    public UILabel priceSoftLabel;
    public UILabel statusLabel;
    public UILabel alternativeLabel;

    public UISprite priceHardBack;
    public UILabel priceHardLabel;

    public GameObject saleBlock;
    public UILabel priceHardPrevLabel;
    public UISprite saleBack;
    public UISprite saleLine;
    public UILabel saleLabel;

    public GameObject bottomBlock;
    public UISprite lineCenter;
    public UISprite lineLeft;
    public UISprite nameBack;
    public UISprite tierIcon;
    public UILabel nameLabel;
    public UISprite powerBack;
    public UILabel powerLabel;

    public GameObject mysteryBottomBlock;
    public UILabel currencytext1;
    public UILabel currencytext2;

    /// <summary>
    /// Invoked after every RefreshState. It starts as an empty delegate so it can be called without
    /// a null check.
    /// </summary>
    public System.Action onStateChange = () => {};

    public Color defaultColor;
    public Color emphasizedColor;
    public Color defaultBackColor;
    public Color emphasizedBackColor;

    public GameObject tempBlock;
    public UILabel tempLabel;
    public UISpriteCustom tempBackground;

    public GameObject descriptionsBlock;
    public UILabel mainDescription;
    public UILabel defaultDescription;

    public CommonShopItem item { get; private set; }

    private Vector2 _selectionScale;
    /// <summary>
    /// _selectionBlink is the alpha animation already on the selection sprite. _selectionAppear is
    /// added in Awake to fade between 0 and the blink's target alpha before the blink takes over.
    /// </summary>
    private UIAnimationAlpha _selectionBlink;
    private UIAnimationAlpha _selectionAppear;

    /// <summary>
    /// Size and x position of statusBack as laid out, captured in Awake so SetStatusBackBlue and
    /// SetStatusBackRed offset from fixed values instead of compounding.
    /// </summary>
    private Vector2 _statusBackSize;
    private Vector3 _statusBackPos;

    /// <summary>
    /// Last sale flag seen by Update. A mismatch with item.IsOnSale() triggers exactly one refresh.
    /// </summary>
    private bool _saleIsActive;

    /// <summary>
    /// Weapon texture size and position captured in Awake. ChangeTextureSize always scales from
    /// these values.
    /// </summary>
    private float _defaultTextureWidth;
    private float _defaultTextureHeight;
    private Vector3 _defaultTexturePosition;

    /// <summary>
    /// Starts true so that the selected = false in the first Init counts as a change and runs the
    /// fade-out.
    /// </summary>
    private bool _selected = true;
    /// <summary>
    /// Collects every animation started by PlayAppearAnimation, including those the timer adds, so
    /// StopAllAnimations can cancel them together and the selected setter can ask whether they are
    /// still playing.
    /// </summary>
    private UIAnimationList _anims = new UIAnimationList(16);

    protected override void Awake()
    {
        base.Awake();

        _nameLabel = Util.FindChildInHierarchy(gameObject, "NameLabel").GetComponent<UILabel>();

        GetComponent<UITexture>(out _weaponTexture, "WeaponTexture");

        GetComponent<UITexture>(out _mysteryWeaponTexture, "WeaponTextureMystery");

        // Forwards the bound item to onClick, and drops the click while no handler is set. After
        // OnDeactivate both the item and the handler are null.
        this.GetComponent<UIBaseButton>().onClick += () => 
        {
            if (onClick != null)
            {
                onClick(item);
            }
        };

        _selectionScale = new Vector2(UIUtil.GetWidth(selection), UIUtil.GetHeight(selection));
        _selectionBlink = selection.gameObject.GetComponent<UIAnimationAlpha>();
        // The selected setter reuses this component on every change, which is why it is kept after
        // it finishes (destroyOnFinish false).
        _selectionAppear = selection.gameObject.AddComponent<UIAnimationAlpha>();
        _selectionAppear.multiplyOriginal = false;
        _selectionAppear.destroyOnFinish = false;

        _statusBackSize = new Vector2(UIUtil.GetWidth(statusBack), UIUtil.GetHeight(statusBack));
        _statusBackPos = statusBack.cachedTransform.localPosition;
        _saleIsActive = false;

        _defaultTextureWidth = UIUtil.GetWidth(_weaponTexture);
        _defaultTextureHeight = UIUtil.GetHeight(_weaponTexture);
        _defaultTexturePosition = _weaponTexture.transform.localPosition;
    }

    public override void Init(BaseShopItem item_)
    {
        // Cancels appear animations from the previous binding before the plate shows a new item.
        StopAllAnimations();
        
        // Unhooks the previous item so its state changes no longer refresh this plate.
        if (item != null)
        {
            item.onStateChange -= RefreshState;
        }

        // The argument must be a CommonShopItem. Otherwise item becomes null and the next line
        // throws.
        item = item_ as CommonShopItem;

        _nameLabel.text = item.name;
        _weaponTexture.mainTexture = Resources.Load(item.image) as Texture2D;
        item.onStateChange += RefreshState;

        // Box items show the mystery block instead of prices. Descriptions stay hidden until
        // SetDescriptions gets non-empty text.
        pricesBlock.gameObject.SetActive(!(item_ is BoxShopItem));
        descriptionsBlock.SetActive(false);

        mysteryBottomBlock.gameObject.SetActive(item_ is BoxShopItem);
        _mysteryWeaponTexture.gameObject.SetActive(item_ is BoxShopItem);
        if (mysteryBottomBlock.gameObject.activeSelf)
        {
            currencytext1.text = UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white);
            // A box priced in "hard" currency pairs the Sc symbol with the Rp symbol. Any other
            // currency value pairs it with the Hc symbol.
            if ((item_ as BoxShopItem).currency == "hard")
            {
                currencytext2.text = UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white);
            }
            else
            {
                currencytext2.text = UIUtil.ToNGUIString(UIUtil.HcColor) + UIUtil.HcSymbol + UIUtil.ToNGUIString(Color.white);
            }

            // Picks the first box entry that IsValuable accepts and whose item the player does not
            // own as a weapon, then shows that shop item's image. If every valuable entry is
            // already owned, the mystery picture is hidden.
            BoxData bd = BoxData.AllInBox((item_ as BoxShopItem).id).Where(b => b.IsValuable()).Where(b => !Singleton.playerInfo.weapons.HasWeapon(b.GetItemName())).FirstOrDefault();
            if (bd != null)
            {
                BaseShopItem shopItem = Singleton.shopData.GetShopItem(bd.GetItem()) as BaseShopItem;
                Texture tex = Resources.Load(shopItem.image) as Texture;
                _mysteryWeaponTexture.mainTexture = tex;
            }
            else
            {
                _mysteryWeaponTexture.gameObject.SetActive(false);
            }
        }

        // Resets the selection and texture layout so nothing from the plate's previous item
        // carries over, then lets the item fill in the rest.
        selected = false;
        ChangeTextureSize(1F, 1F, _defaultTexturePosition.x, _defaultTexturePosition.y);
        RefreshState();
    }

    public override void SetNumber(int number)
    {
        // numberLabel is optional, and plates without it ignore the number.
        if (numberLabel != null)
        {
            numberLabel.text = number.ToString();
        }
    }

    /// <summary>
    /// With isScalePos true, the values are width and height factors and the texture keeps its
    /// default position. With false, they are a local x and y, and the size returns to default.
    /// Example: a default of 200x100 with (1.5, 2, true) gives 300x200 at the default position.
    /// </summary>
    public void ChangeTextureSize(float value1, float value2, bool isScalePos)
    {
        if (isScalePos)
        {
            ChangeTextureSize(value1, value2, _defaultTexturePosition.x, _defaultTexturePosition.y);
        }
        else
        {
            ChangeTextureSize(1F, 1F, value1, value2);
        }
    }

    /// <summary>
    /// The size is always computed from the Awake defaults, so calling with (2, 2, …) twice still
    /// gives double size, not quadruple.
    /// </summary>
    public void ChangeTextureSize(float widthCoef, float heightCoef, float xPos, float yPos)
    {
        if (_weaponTexture != null)
        {
            UIUtil.SetSize(_weaponTexture, _defaultTextureWidth * widthCoef, _defaultTextureHeight * heightCoef);
            Util.SetLocalX(_weaponTexture.transform, xPos);
            Util.SetLocalY(_weaponTexture.transform, yPos);
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();
    }

    protected override void OnDeactivate()
    {
        // Clears the item, its subscription and the click handler, so a deactivated plate neither
        // refreshes for that item nor reports clicks for it.
        if (item != null)
        {
            item.onStateChange -= RefreshState;
            item = null;
            onClick = null;
        }

        base.OnDeactivate();
    }

    /// <summary>
    /// Lets the item write its state into this plate's widgets, then notifies onStateChange.
    /// WeaponShopItemPlate overrides it to set its label first.
    /// </summary>
    protected virtual void RefreshState()
    {
        item.SetupShopPlate(this);
        onStateChange();
    }

    public void SetPower(bool active, int power, bool better)
    {
        // Skipped entirely on plates without a power back. The text and the green or red sprite
        // are updated even when active is false.
        if (powerBack != null)
        {
            lineLeft.gameObject.SetActive(active);
            lineCenter.gameObject.SetActive(active);
            powerBack.gameObject.SetActive(active);
            powerLabel.gameObject.SetActive(active);

            powerLabel.text = Strings.GetStringFormat("Power: {0}", UIUtil.FpSymbol + power);
            powerBack.spriteName = better ? "PowerBack_Green" : "PowerBack_Red";
        }
    }

    public void SetTier(int tier)
    {
        // A negative tier hides the icon, but the icon is still passed to SetupTierIcon either
        // way.
        tierIcon.gameObject.SetActive(tier >= 0);
        UIUtil.SetupTierIcon(tierIcon, tier);
    }

    public void SetStatusBackBlue(bool blue)
    {
        statusBack.spriteName = blue ? "Back_Blue" : "Back_White";

        // Blue grows the back by 30 in each dimension and shifts it 15 left of the cached x. For
        // example, a cached 100x40 at x 50 becomes 130x70 at x 35, and white restores 100x40 at x
        // 50.
        UIUtil.SetSize(statusBack, _statusBackSize.x + (blue ? 30 : 0), _statusBackSize.y + (blue ? 30 : 0));
        Util.SetLocalX(statusBack.cachedTransform, _statusBackPos.x + (blue ? -15 : 0));
    }

    public void SetDescriptions(string mainDescr, string defDescr)
    {
        // When both strings are empty, the block is left as it was, which is hidden since Init.
        // When only one is empty, the other label moves to local y 0.
        if (mainDescr != string.Empty || defDescr != string.Empty)
        {
            descriptionsBlock.SetActive(true);
            mainDescription.text = mainDescr;
            defaultDescription.text = defDescr;

            if (mainDescr == string.Empty)
            {
                Util.SetLocalY(defaultDescription.transform, 0);
            }

            if (defDescr == string.Empty)
            {
                Util.SetLocalY(mainDescription.transform, 0);
            }
        }
    }

    public void SetStatusBackRed(bool red)
    {
        // Only the sprite and the x position are reset here. The size stays whatever the last
        // SetStatusBackBlue call set.
        statusBack.spriteName = red ? "PowerBack_Red" : "Back_White";

        Util.SetLocalX(statusBack.cachedTransform, _statusBackPos.x);
    }

    void Update()
    {
        if (item != null)
        {
            // Fires once per transition of IsOnSale. When a sale starts, the flag flips to true
            // and the plate refreshes, and later frames do nothing until the sale ends and the
            // reverse happens.
            if ((item.IsOnSale() && !_saleIsActive) || (!item.IsOnSale() && _saleIsActive))
            {
                _saleIsActive = !_saleIsActive;

                RefreshState();
            }
        }
    }

    public void UpdateColor(bool emphasized)
    {
        tempLabel.color = emphasized ? emphasizedColor : defaultColor;
        tempBackground.color = emphasized ? emphasizedBackColor : defaultBackColor;
    }

    public bool selected
    {
        get
        {
            return _selected;
        }
        set
        {
            // Nothing happens unless the value changes and a selection sprite exists. Without the
            // sprite, the stored flag is not updated either.
            if (_selected != value)
            {
                if (selection != null)
                {
                    _selected = value;
                    // Fades from 0 up to the blink's target alpha when selecting, or back to 0
                    // when deselecting. The third argument is 1 only while appear animations play
                    // during a selection, and 0 otherwise.
                    _selectionAppear.Setup(_selected ? 0 : _selectionBlink.to, _selected ? _selectionBlink.to : 0, _anims.IsPlaying() && _selected ? 1 : 0, 0.23F, Interpolators.EasingType.Linear);
                    _selectionAppear.ForcePlay();
                    // The blink stops during the fade. On selection it restarts when the fade
                    // ends, and deselection clears that callback so a finished fade-out leaves it
                    // stopped.
                    _selectionBlink.Stop();

                    if (_selected)
                    {
                        _selectionAppear.onFinish = () =>
                        {
                            _selectionBlink.Play();
                        };
                    }
                    else
                    {
                        _selectionAppear.onFinish = null;
                    }
                }
            }
        }
    }

    public override void StopAllAnimations()
    {
        _anims.StopAndClear();
    }

    public override void PlayAppearAnimation(float delay)
    {
        // Runs only when advanced UI animations are enabled. Otherwise no appear animation is
        // added.
        if (Singleton.quality.AdvancedUIAnimations)
        {
            StopAllAnimations();

            // Fades the whole plate in from near-zero alpha. The selection sprite is excluded and
            // left to the selected setter's own fade.
            UIAnimationAlpha alpha = gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01F, 1F, 0F, delay, Interpolators.EasingType.BackIn);
            alpha.animateChildren = true;
            alpha.multiplyOriginal = true;
            alpha.ExcludeWidget(selection);
            _anims.Add(alpha);

            // Each background strip scales open horizontally from 0.001 width. Its label types in
            // from delay + 0.3, and a UIAnimationShaderDistortionTextureLabel preset runs from
            // delay + 0.4.
            _anims.Add(nameBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001F, 1F), Vector2.one, delay, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(nameLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3F, 0.4F, Interpolators.EasingType.Linear));
            // GetOrAddComponent reuses an existing distortion component across calls, while the
            // AddComponent calls attach new animation components on each call.
            _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(nameLabel.gameObject)).Setup(delay + 0.4F, 0.4F, Interpolators.EasingType.Linear));

            _anims.Add(powerBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001F, 1F), Vector2.one, delay, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(powerLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3F, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(powerLabel.gameObject)).Setup(delay + 0.4F, 0.4F, Interpolators.EasingType.Linear));
             
            _anims.Add(statusBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001F, 1F), Vector2.one, delay, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(statusLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3F, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(statusLabel.gameObject)).Setup(delay + 0.4F, 0.4F, Interpolators.EasingType.Linear));
            
            _anims.Add(saleBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001F, 1F), Vector2.one, delay, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(saleLine.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001F, 1F), Vector2.one, delay, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(saleLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3F, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(saleLabel.gameObject)).Setup(delay + 0.4F, 0.4F, Interpolators.EasingType.Linear));

            _anims.Add(priceHardPrevLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3F, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(priceHardPrevLabel.gameObject)).Setup(delay + 0.4F, 0.4F, Interpolators.EasingType.Linear));

            // The timer appends its own animations to the same list, so they stop and play
            // together with the rest.
            timerShop.AddAppearAnimations(ref _anims, delay);

            _anims.Add(mainDescription.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3F, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(mainDescription.gameObject)).Setup(delay + 0.4F, 0.4F, Interpolators.EasingType.Linear));

            _anims.Add(defaultDescription.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3F, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(defaultDescription.gameObject)).Setup(delay + 0.4F, 0.4F, Interpolators.EasingType.Linear));

            _anims.Add(alternativeLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3F, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(alternativeLabel.gameObject)).Setup(delay + 0.4F, 0.4F, Interpolators.EasingType.Linear));

            _anims.Add(priceHardBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001F, 1F), Vector2.one, delay, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(priceHardLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3F, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(priceHardLabel.gameObject)).Setup(delay + 0.4F, 0.4F, Interpolators.EasingType.Linear));

            _anims.Add(priceSoftLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3F, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(priceSoftLabel.gameObject)).Setup(delay + 0.4F, 0.4F, Interpolators.EasingType.Linear));

            // Divider lines open vertically instead, starting from 0.001 height.
            _anims.Add(lineCenter.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(1F, 0.001F), Vector2.one, delay, 0.4F, Interpolators.EasingType.Linear));

            _anims.Add(lineLeft.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(1F, 0.001F), Vector2.one, delay, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(sideLineLeft.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(1F, 0.001F), Vector2.one, delay, 0.4F, Interpolators.EasingType.Linear));
            _anims.Add(sideLineRight.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(1F, 0.001F), Vector2.one, delay, 0.4F, Interpolators.EasingType.Linear));
            
            _anims.Play();
        }
    }
}
