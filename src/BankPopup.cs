/*
 * Shows a hard-currency shop as a popup and steers its horizontal list toward a pack that covers
 * what the player lacks. Open stores the shortfall before the window opens. OnActivate subscribes
 * to currency and IAP-validation events, builds plates through Populate and AddItem, and picks a
 * target plate. Update then scrolls toward that plate frame by frame until it is centered, hits
 * the list bounds, or the player drags. OnDeactivate drops the subscriptions and the plate list,
 * while the static shortfall keeps its value between openings.
 */
using System.Collections.Generic;
using UnityEngine;

public class BankPopup : NUIPopup
{
    UISprite _back;
    UIMainButton _freeGoldButton;
    UIMainButton _watchVideoButton;
    UIBaseButton _closeButton;
    UIGrid _shopGrid;
    UIDraggablePanel _dragPanel;
    UILabel _hcLabel;
    /// <summary>
    /// Shortfall between the requested price and current hard currency. It is static so Open can
    /// set it before the instance exists; zero or negative means no auto-scroll.
    /// </summary>
    private static int _needMoneyCount = 0;

    bool _scrollToSelectedPlate;
    NUIElement _selectedPlate;
    List<NUIElement> _shopItems = new List<NUIElement>();
    
    public static BankPopup Open(int count)
    {
        // Example: count 150 with 100 held gives 50, and AddItem then targets the first pack worth
        // more than 50.
        _needMoneyCount = count - Singleton.playerInfo.stats.hardCurrency;
        return NUIWindow.Open<BankPopup>();
    }

    private void Awake()
    {
        GetComponent<UIMainButton>(ref _freeGoldButton, "FreeGoldButton");
        GetComponent<UIMainButton>(ref _watchVideoButton, "WatchVideoButton");
        GetComponent<UIBaseButton>(ref _closeButton, "Right/CloseButton");
        GetComponent<UIDraggablePanel>(ref _dragPanel, "Items/List");
        GetComponent<UIGrid>(ref _shopGrid, "Items/List/Grid");
        GetComponent<UISprite>(ref _back, "Back");
        GetComponent<UILabel>(ref _hcLabel, "HCLabel");

        _closeButton.onClick += Close;
        _freeGoldButton.onClick += new System.Action(OnFreeGoldButton);
        _watchVideoButton.onClick += OnAdColonyButtonClick;
        _back.SetWidth(UIUtil.ScreenWidth() - 100f);
        // The list's clip rect is centered and made as wide as the background, which is the screen
        // width less 100. It keeps its original clip height.
        Vector4 clipRange = _dragPanel.GetComponent<UIPanel>().clipRange;
        _dragPanel.GetComponent<UIPanel>().clipRange = new Vector4(0.0f, 0.0f, _back.GetWidth(), clipRange.w);
    }

    private void Start()
    {
        _watchVideoButton.label1.text = Zenmetor.Localization.Strings.GetString("WATCH A VIDEO");
        _watchVideoButton.label2.text = Zenmetor.Localization.Strings.GetStringFormat("GET {0} FREE!", new object[] {
			UIUtil.FormatHcCurrencyString(1, true) + UIUtil.ToNGUIString(Color.white)
		});

        _freeGoldButton.SetStyle(UIMainButton.Style.Misc);
        _freeGoldButton.label1.text = Zenmetor.Localization.Strings.GetString("GET MORE");
        _freeGoldButton.label2.text = Zenmetor.Localization.Strings.GetStringFormat("FREE {0}!", new object[] {
            string.Format("{0}{1}{2}", UIUtil.ToNGUIString(UIUtil.HcColor), UIUtil.HcSymbol, UIUtil.ToNGUIString(Color.white))
        });
    }

    protected override void OnActivate()
    {
        App.NoNetworkWarningWasShown = false;
        Singleton.events.onSoftCurrencyChanged += OnStatsChange;
        Singleton.events.onHardCurrencyChanged += OnStatsChange;

        // Cleared before Populate so AddItem chooses the target afresh on each activation.
        _selectedPlate = null;
        // Each validation update rebuilds the plate list through Populate.
        Singleton.shopData.onIAPsValidationUpdated += Populate;

        var hud = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
        // The popup's currency label sits at the same screen spot as the home overlay's label, and
        // z -1 draws it in front.
        _hcLabel.cachedTransform.position = hud.hcLabel.cachedTransform.position;
        _hcLabel.cachedTransform.SetLocalZ(-1.0f);

        UpdatePlayerInfo();
        Populate();
        if (QualitySetter.PlayHavenEnabled)
        {
            AAds.PlayHaven.Show("bank_launch");
        }
        // When no pack exceeds the shortfall, the last plate becomes the target. Scrolling is
        // armed only while money is actually missing.
        if (_needMoneyCount > 0 && _shopItems != null && _shopItems.Count > 0)
        {
            if (_selectedPlate == null)
            {
                _selectedPlate = _shopItems[_shopItems.Count - 1];
            }
            _scrollToSelectedPlate = true;
        }
        RefreshVideoButtonState();
        base.OnActivate();
    }

    public void RefreshVideoButtonState()
    {
        var isReachable = App.Instance.GetNetworkReachability() != NetworkReachability.NotReachable;
        _watchVideoButton.gameObject.SetActive(false);
        _freeGoldButton.gameObject.transform.position = _freeGoldButton.gameObject.transform.SetX(0.0f).position;
    }

    protected override void OnDeactivate()
    {
        if (Singleton.Exists())
        {
            Singleton.events.onSoftCurrencyChanged -= OnStatsChange;
            Singleton.events.onHardCurrencyChanged -= OnStatsChange;
        }

        Singleton.shopData.onIAPsValidationUpdated -= Populate;

        _shopItems.Clear();
    }

    private void Populate()
    {
        // Removes the plates listed so far so that repeated calls, such as on validation updates,
        // don't duplicate items.
        Clear();

        // Items come in the order of the "iaps" group, and that order also decides which
        // qualifying plate is chosen first.
        foreach (ShopConfigGroup.Reference @ref in Singleton.shopData.shopConfig.FindGroup("iaps").itemRefs)
        {
            AddItem(@ref.item as BaseShopItem);
        }

        // Panel refresh, grid layout and scroll reset run after all plates exist, so the layout
        // covers the full list.
        _dragPanel.GetComponent<UIPanel>().Refresh();
        _shopGrid.Reposition();
        _dragPanel.ResetPosition();
    }

    private void AddItem(BaseShopItem item)
    {
        var iapItem = item as IAPShopItem;
        BaseShopItemPlate plate = AttachElement<BaseShopItemPlate>("Plates/" + item.GetShopPrefabPath(), _shopGrid.transform);
        plate.Init(item);
        // Clicking buys the item, then plays the purchase sound once and disposes the effect right
        // after starting it.
        plate.onClick = delegate(BaseShopItem i)
        {
            i.Purchase();
            var buySfx = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("menu_upgrade_purchased");
            if (buySfx != null)
            {
                buySfx.Play();
                buySfx.Dispose();
            }
        };

        _shopItems.Add(plate);

        // Only the first plate whose amount is strictly above the shortfall is kept; later, larger
        // packs don't replace it.
        if (iapItem._amount.HasValue && iapItem._amount > _needMoneyCount && _selectedPlate == null)
        {
            _selectedPlate = plate;
        }
    }

    private void Clear()
    {
        _shopItems.ForEach(delegate(NUIElement e)
        {
            e.Remove();
        });
        _shopItems.Clear();
    }
    
    private void UpdatePlayerInfo()
    {
        var statsController = Singleton.playerInfo.stats;

        _hcLabel.text = UIUtil.FormatHcCurrencyString(statsController.hardCurrency, true);
    }

    /// <summary>
    /// Both currency events feed here. The before and now values are ignored and the label is
    /// re-read from stats.
    /// </summary>
    private void OnStatsChange(int before, int now)
    {
        UpdatePlayerInfo();
    }

    private void OnFreeGoldButton()
    {
        if (App.Instance)
        {
            App.Instance.GetFreeGold();
        }
    }

    private void OnAdColonyButtonClick()
    {
        var warning = InfoPopup.Open();
        warning.Init(Zenmetor.Localization.Strings.GetString("VideoAds"), Zenmetor.Localization.Strings.GetString("Sorry, this service is not ready.\nPlease try again later."));
        warning.AddButton(Zenmetor.Localization.Strings.GetString("Ok"));
    }

    private void Update()
    {
        if (_selectedPlate != null && _scrollToSelectedPlate)
        {
            // Panel momentum above 0.005 means the player is dragging, so auto-scroll stops and
            // yields to them.
            if (Mathf.Abs(_dragPanel.currentMomentum.x) > 0.005f)
            {
                _scrollToSelectedPlate = false;
            }
            else
            {
                Vector3 pos = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(_selectedPlate.transform.position);
                // x is the plate's offset from screen center in viewport units, negative to the
                // left.
                float x = pos.x - 0.5f;
                float maxDist = Mathf.Abs(x * UIUtil.ScreenWidth());
                // Speed is eased from the fraction abs(x) times 1.3, clamped to 1, with 40 and
                // 4960 as arguments. For example, x 0.25 feeds in 0.325.
                float speed = Interpolators.cubicOut(Mathf.Clamp01(Mathf.Abs(x) * 1.3f), 40f, 4960f, 1f);
                // Each step moves against the offset's sign and uses frame time capped at 0.1 s,
                // so a stall can't jump far. It is clamped to maxDist so it never passes center;
                // with a 1000-wide screen and x 0.25, the step is at most 250.
                _dragPanel.MoveRelative(new Vector3(Mathf.Clamp(-Mathf.Sign(x) * Mathf.Min(Time.deltaTime, 0.1f) * speed, -maxDist, maxDist), 0.0f, 0.0f));

                // The constrain offset is nonzero once the list is moved past its content edge.
                // Applying it snaps the list back and ends the scroll, since the target can't get
                // closer to center.
                Vector3 constrainDist = _dragPanel.GetComponent<UIPanel>().CalculateConstrainOffset((Vector2)_dragPanel.bounds.min, (Vector2)_dragPanel.bounds.max);
                if (constrainDist.x != 0.0f)
                {
                    _dragPanel.MoveRelative(constrainDist);
                    _scrollToSelectedPlate = false;
                }

                // Being within 0.01 of center counts as arrived.
                if (Mathf.Abs(x) < 0.01f)
                {
                    _scrollToSelectedPlate = false;
                }
            }
        }
    }
}
