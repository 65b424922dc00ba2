/*
 * Runs a horizontally scrolling shop screen that shows either a row of weapon-type plates or the
 * items of one shop group, plus a right-hand detail panel for the selected plate. Populate and
 * PopulateWithWeaponTypes clear the grid, lay elements out left to right by advancing _gridX, and
 * then pick a plate. SelectPlate empties the detail panel and hands off to a per-type SelectItem
 * overload, then resizes and moves the buttons according to which ones ended up active. The
 * selectedPlate setter subscribes to the chosen plate's state changes so a purchase or equip
 * re-runs SelectPlate, and sets a flag that makes Update ease the grid until that plate is
 * centered. OnActivate and OnDeactivate add and remove window-manager handlers that turn the model
 * and logo cameras off while popups are open.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.Localization;

public sealed class ShopScreen : BaseHomeScreen
{
	/// <summary>
	/// Static, so it outlives any one screen instance; Refresh and the weapon comparison in
	/// SelectItem look the group up again by this name.
	/// </summary>
	public static string lastGroupName
	{
		get;
		private set;
	}
	/// <summary>
	/// Local x of _button2 when both main buttons are shown; SelectPlate moves it to _button1's
	/// left edge when _button1 is hidden.
	/// </summary>
	private const float _baseButton2XPos = -292;
	private const float ItemsMargin = 8f;
	private const float BottomAppearDuration = 0.4f;
	/// <summary>
	/// Divisor for weapon-type plate width, one slot per AddWeaponTypeItem call in
	/// PopulateWithWeaponTypes.
	/// </summary>
	private const int WeaponTypesCount = 5;
	private Transform _shopGrid;
	private UIDraggablePanel _dragPanel;
	private UIPanel _itemsClipPanel;
	private UIPanelOffscreenDisabler _panelOffscreenDisabler;
	private UILabel _titleLabel;
	private UILabel _nameLabel;
	private UILabel _descriptionLabel;
	private GameObject _mysteryBoxContent;
	private UITexture _mysteryBoxWeaponTexture;
	private UITexture _mysteryBoxHCIcon;
	private UITexture _mysteryBoxSCIcon;
	private UITexture _mysteryBoxRPIcon;
	private UITexture _mysteryBoxItemIcon1;
	private UITexture _mysteryBoxItemIcon2;
	private ShopScreenPackPlates _packPlates;
	private UILabel _powerLabel;
	private UILabel _orLabel;
	private UIMainButton _button1;
	private UIMainButton _button2;
	private UIBigButton _button3;
	private HomeBottomMenu _bottomMenu;
	private ShopModelCamera _modelCamera;
	private Transform _welcomeBlock;

	/// <summary>
	/// Running x in grid-local space where the next separator or plate starts; Clear resets it to
	/// 0.
	/// </summary>
	private float _gridX;
	private Transform _rightAnchor;
	/// <summary>
	/// Every element attached to the grid (plates, separators, extenders), so Clear can remove them
	/// together; AddItem counts the plates in it to number them.
	/// </summary>
	private List<NUIElement> _shopElements = new List<NUIElement>();
	private StatsGrid _statsGrid;
	private LogoOCP _logoOCP;
	/// <summary>
	/// Public tuning values copied onto the logo element each time the screen activates.
	/// </summary>
	public float logoRotateSpeed = 1.5f;
	public int logoRotatesCount = 3;

	/// <summary>
	/// Set by the selectedPlate setter and cleared by Update once the plate is centered or the user
	/// drags the list.
	/// </summary>
	private bool _scrollToSelectedPlate = false;

	private CommonShopItemPlate _selectedPlate = null;
	/// <summary>
	/// Unsubscribes and deselects the old plate before subscribing the new one, so only one plate's
	/// state changes reach OnItemStateChange; setting null clears the selection without starting a
	/// scroll.
	/// </summary>
	private CommonShopItemPlate selectedPlate
	{
		get
		{
			return _selectedPlate;
		}
		set
		{
			if(_selectedPlate != value)
			{
				if(_selectedPlate != null)
				{
					_selectedPlate.selected = false;
					_selectedPlate.onStateChange -= OnItemStateChange;
				}

				_selectedPlate = value;
				if(_selectedPlate != null)
				{
					_selectedPlate.selected = true;
					_selectedPlate.onStateChange += OnItemStateChange;
					_scrollToSelectedPlate = true;
					// Stops the drag panel's spring before Update begins moving it toward the new
					// plate.
					_dragPanel.DisableSpring();
				}
			}
		}
	}

	public static ShopScreen Open()
	{
		return Open<ShopScreen>();
	}

	void Awake()
	{
		// Child lookups are by fixed hierarchy paths, so renaming a child in the prefab leaves the
		// matching field unset.
		GetComponent(out _rightAnchor, "Right");
		GetComponent(out _shopGrid, "Items/List/Grid");
		GetComponent(out _dragPanel, "Items/List");

		GetComponent(out _titleLabel, "TitleLabel");
		GetComponent(out _descriptionLabel, "Right/Description/Label");

		_mysteryBoxContent = this.FindChild("Right/MysteryBoxContent");
		GetComponent(out _mysteryBoxWeaponTexture, "Right/MysteryBoxContent/MysteryWeaponTexture");
		GetComponent(out _mysteryBoxHCIcon, "Right/MysteryBoxContent/HCCurrencyIcon");
		GetComponent(out _mysteryBoxSCIcon, "Right/MysteryBoxContent/SCCurrencyIcon");
		GetComponent(out _mysteryBoxRPIcon, "Right/MysteryBoxContent/RPCurrencyIcon");
		GetComponent(out _mysteryBoxItemIcon1, "Right/MysteryBoxContent/ItemIcon1");
		GetComponent(out _mysteryBoxItemIcon2, "Right/MysteryBoxContent/ItemIcon2");
		// The mystery-box icons get fixed textures once here; SetMysteryBoxContent only toggles
		// their visibility and swaps the weapon texture.
		Texture iconSC = Resources.Load("IAPs/cash_mistery_box") as Texture;
		_mysteryBoxSCIcon.mainTexture = iconSC;
		Texture iconRP = Resources.Load("IAPs/rp_mistery_box") as Texture;
		_mysteryBoxRPIcon.mainTexture = iconRP;
		Texture iconHC = Resources.Load("IAPs/gold_01") as Texture;
		_mysteryBoxHCIcon.mainTexture = iconHC;
		Texture texItem1 = Resources.Load("Consumables/Drone") as Texture;
		_mysteryBoxItemIcon1.mainTexture = texItem1;
		Texture texItem2 = Resources.Load("Consumables/Medkit") as Texture;
		_mysteryBoxItemIcon2.mainTexture = texItem2;
		GetComponent(out _packPlates, "Right/Pack");

		GetComponent(out _nameLabel, "NameLabel");
		GetComponent(out _powerLabel, "Right/PowerLabel");
		GetComponent(out _orLabel, "Right/OrLabel");
		GetComponent(out _statsGrid, "Right/StatsGrid");
		GetComponent(out _modelCamera, "Left/ModelCamera");
		GetComponent(out _welcomeBlock, "WelcomeBlock");


		_itemsClipPanel = _dragPanel.GetComponent<UIPanel>();

		Vector4 clipRange = _itemsClipPanel.clipRange;
		
		// Keeps the prefab's clip height (w) but centers the clip at 0,0 and widens it to the full
		// screen width.
		_itemsClipPanel.clipRange = new Vector4(0, 0, UIUtil.ScreenWidth(), clipRange.w);
		
		_button1 = Util.CreateGameObject("MainButton").GetComponent<UIMainButton>();
		_button1.cachedTransform.SetParentAndReset(_rightAnchor);
		_button1.cachedTransform.SetLocal(-671, -116, -5);
		_button1.SetWidth(291.6f); //324*0.9
		_button1.label1.shrinkToFit = true;
		_button1.label1.maxLineCount = 1;
		// Label wraps at 90% of the button width, e.g. 291.6 * 0.9 = 262.44, floored to 262.
		_button1.label1.lineWidth = Mathf.FloorToInt(_button1.width * 0.9f);

		_button2 = Util.CreateGameObject("MainButton").GetComponent<UIMainButton>();
		_button2.cachedTransform.SetParentAndReset(_rightAnchor);
		_button2.cachedTransform.SetLocal(_baseButton2XPos, -116, -5);
		_button2.SetWidth(291.6f); //324*0.9
		_button2.label1.shrinkToFit = true;
		_button2.label1.maxLineCount = 1;
		_button2.label1.lineWidth = Mathf.FloorToInt(_button2.width * 0.9f);

		_button3 = Util.CreateGameObject("BigButton").GetComponent<UIBigButton>();
		_button3.cachedTransform.SetParentAndReset(_rightAnchor);
		_button3.cachedTransform.SetLocal(-455, -116, -5);

		_orLabel.text = Strings.GetString("or");

		_panelOffscreenDisabler = _dragPanel.gameObject.AddComponent<UIPanelOffscreenDisabler>();

		_statsGrid.Init(4);

		// Goes through the tutorial property, which hides the "Hidden" child on startup.
		areTutorialBlindBoxesOpened = true;
	}

	void Start()
	{
	}
	
	protected override void OnActivate()
	{
		base.OnActivate();

		// The logo and bottom menu are attached on each activation; _logoOCP must exist before
		// PopulateWithWeaponTypes calls PlayRotation.
		_logoOCP = this.AttachElement<LogoOCP>(_welcomeBlock);
		_logoOCP.SetLogoPos(0.0f, 0.344f - 0.287f, 0.45f);
		_logoOCP.rotateAnimSpeed = logoRotateSpeed;
		_logoOCP.rotatesCount = logoRotatesCount;
		_logoOCP.ToggleSmoke(true);
		_logoOCP.rotaionLoop = true;

		_bottomMenu = this.AttachElement<HomeBottomMenu>(cachedTransform);
		// Puts the bottom menu on the screen's lower edge, e.g. y = -360 for a screen height of
		// 720.
		_bottomMenu.cachedTransform.SetLocal(0f, -UIUtil.ScreenHeight() * 0.5f, 0f);
		_bottomMenu.PlayAppear(true, BottomAppearDuration);

		// These subscriptions are removed in OnDeactivate; without that, a deactivated screen
		// would keep reacting to popups.
		Singleton.nui.windowManager.onWindowOpen += OnWindowOpen;
		Singleton.nui.windowManager.onWindowClose += OnWindowClose;
		Home.instance.SwitchView(Home.Views.OnlyBack);
		
		// Anti-aliasing goes to 8 samples only when the quality settings allow it on menus.
		if(Singleton.quality.canSetMaxAntiAliasingOnMenu)
		{
			QualitySettings.antiAliasing = 8;
		}
	}
	
	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		// The window manager is touched only while the singleton still exists.
		if(Singleton.Exists())
		{
			Singleton.nui.windowManager.onWindowOpen -= OnWindowOpen;
			Singleton.nui.windowManager.onWindowClose -= OnWindowClose;
		}
		// The cast selects the CommonShopItemPlate overload; passing null through the setter also
		// unsubscribes from the plate's state changes.
		SelectPlate((CommonShopItemPlate)null);
		_shopElements.Clear();
		_panelOffscreenDisabler.Clear();
	}

	/// <summary>
	/// Raised by the selected plate when its state changes; re-selecting the same plate rebuilds
	/// the panel, and isSamePlate stops consumable buttons from replaying their animations.
	/// </summary>
	void OnItemStateChange()
	{
		SelectPlate(selectedPlate);
	}
	
	public void Populate(string groupName)
	{
		Populate(groupName, string.Empty);
	}

	/// <summary>
	/// Rebuilds the grid for a group and selects one plate: the plate whose id equals itemId, or,
	/// when itemId is empty, the last equipped weapon, falling back to the first plate added.
	/// </summary>
	public void Populate(string groupName, string itemId)
	{
		lastGroupName = groupName;
		_welcomeBlock.gameObject.SetActive(false);
		Clear();

		BaseShopItemPlate toSelect = null;

		foreach(var itemRef in Singleton.shopData.shopConfig.FindGroup(groupName).rawItemRefs)
		{
			// A null visible flag counts as visible; a hidden weapon is still listed once it has
			// been purchased.
			if((itemRef.visible ?? true) || (itemRef.item is WeaponShopItem && ((itemRef.item as WeaponShopItem).IsPurchased())))
			{
				// Packs that are already purchased are left out of the grid entirely.
				if(!(itemRef.item is PackShopItem && (itemRef.item as PackShopItem).IsPurchased()))
				{
					BaseShopItem shopItem = itemRef.item as BaseShopItem;
					BaseShopItemPlate shoPlate = AddItem(shopItem);
					if(toSelect == null)
						toSelect = shoPlate;

					// Later matches overwrite earlier ones. Example: items A, B (equipped), C with
					// an empty itemId selects B; if nothing matches, A stays selected.
					if((itemId != string.Empty && itemRef.item.id == itemId)
						|| (itemId == string.Empty && shopItem is WeaponShopItem && (shopItem as WeaponShopItem).IsEquipped()))
						toSelect = shoPlate;
				}
			}
		}

		// Extenders sit half a screen width beyond the last and first elements, e.g. ±640 for a
		// 1280-wide screen, widening the grid's bounds at both ends.
		if(_shopElements.Count > 0)
		{
			Vector3 displacement = new Vector3(UIUtil.ScreenWidth() * 0.5f, 0.0f, 0.0f);
			AddExtender(_shopElements[_shopElements.Count - 1].cachedTransform.localPosition + displacement);
			AddExtender(_shopElements[0].cachedTransform.localPosition - displacement);
		}

		// Group lists use 40-pixel soft clip edges; the weapon-type view sets them back to 0.
		_itemsClipPanel.clipSoftness = new Vector2(40f, 40f);
		_itemsClipPanel.Refresh();
		_dragPanel.ResetPosition();
		// Initialized after every element is placed; Clear and OnDeactivate empty it again.
		_panelOffscreenDisabler.Init();

		SelectPlate(toSelect);

		_statsGrid.PlayAppearAnimation();


        // The ad is shown only when the quality flag allows it and no load is in progress.
        if(QualitySetter.PlayHavenEnabled && !Singleton.loader.IsLoading())
            AAds.PlayHaven.Show("store_launch");
    }

    /// <summary>
    /// Shows the weapon-type row with the welcome block and logo visible; only the first type has
    /// no separator before it.
    /// </summary>
    public void PopulateWithWeaponTypes()
	{
		_welcomeBlock.gameObject.SetActive(true);
		_logoOCP.PlayRotation();
		
		Clear();
		SelectPlate((CommonShopItemPlate)null);
		AddWeaponTypeItem(WeaponData.Type.Smg, false);
		AddWeaponTypeItem(WeaponData.Type.Shotgun, true);
		AddWeaponTypeItem(WeaponData.Type.Railgun, true);
		AddWeaponTypeItem(WeaponData.Type.Plasma, true);
		AddWeaponTypeItem(WeaponData.Type.Machinegun, true);

		_itemsClipPanel.clipSoftness = new Vector2(0f, 0f);
		_itemsClipPanel.Refresh();
		_dragPanel.ResetPosition();
		// Shifts the panel left by half a screen width, because the type plates are laid out from
		// x = 0.
		_dragPanel.transform.SetLocalX(-UIUtil.ScreenWidth() * 0.5f);
	}

	/// <summary>
	/// Repopulates with an empty item id, so the equipped weapon or the first plate gets selected.
	/// </summary>
	public void Refresh()
	{
		Populate(lastGroupName);
	}

	/// <summary>
	/// Removes each element from the scene before emptying the list and resets _gridX so the next
	/// layout starts at 0.
	/// </summary>
	private void Clear()
	{
		_panelOffscreenDisabler.Clear();
		_shopElements.ForEach(e => e.Remove());
		_shopElements.Clear();
		_gridX = 0f;
	}

	private void AddExtender(Vector3 pos)
	{
		// An empty UITexture on the GUI layer; it only occupies a position so the grid extends to
		// that point.
		NUIElement e = this.AttachElement<NUIElement>(null, _shopGrid);
        e.name = "Extender";
		e.cachedTransform.localPosition = pos;
		e.gameObject.layer = Const.LayerGui;
		e.gameObject.AddComponent<UITexture>();
		_shopElements.Add(e);
	}

	/// <summary>
	/// Places a separator at _gridX, then advances _gridX by ItemsMargin plus the separator's x
	/// scale as it is before SetScale.
	/// </summary>
	private void AddVerticalSeparator(float height, float alpha)
	{
		NUIElement e = this.AttachElement<NUIElement>("VerticalSeparator", _shopGrid);
		e.cachedTransform.SetLocal(_gridX, 0, 0);
		_gridX += ItemsMargin + e.cachedTransform.localScale.x;
		e.cachedTransform.SetScale(5, height, 1f);
		e.gameObject.GetOrAddComponent<UIAnimationAlpha>().Setup(0f, alpha, 0.3f, BottomAppearDuration, Interpolators.EasingType.Linear).Play();
		_shopElements.Add(e);
	}

	private BaseShopItemPlate AddItem(BaseShopItem item)
	{
		// The prefab is chosen per item under "Plates/"; clicking the plate that is already
		// selected does nothing.
		var plate = this.AttachElement<BaseShopItemPlate>("Plates/" + item.GetShopPrefabPath(), _shopGrid);
		plate.Init(item);
		plate.onClick = (item_) =>
		{
			if(selectedPlate != plate)
				SelectPlate(plate);
		};
		// Counts only the plates already in the list, so numbering is 1-based and skips separators
		// and extenders.
		int plateIndex = _shopElements.Count(e => e is BaseShopItemPlate);
		plate.SetNumber(plateIndex + 1);

		float width = plate.GetWidth();
		float height = plate.GetHeight();
		
		AddVerticalSeparator(height, 1);
		
		// Plates are positioned by their centers. Example: with _gridX = 8 after the separator and
		// width 300, the center is 158 and _gridX becomes 316.
		plate.cachedTransform.SetLocal(_gridX + width * 0.5f, 0f, -10);
		_gridX += width + ItemsMargin;
		
		// Only the first three plates animate in, with delays of 0.2, 0.55 and 0.9 seconds.
		if(plateIndex < 3)
		{
			plate.PlayAppearAnimation(0.2f + plateIndex * 0.35f);
		}
		
		_shopElements.Add(plate);
		return plate;
	}

	void AddWeaponTypeItem(WeaponData.Type type, bool addLine)
	{
		var plate = this.AttachElement<WeaponTypePlate>("Plates/WeaponTypePlate", _shopGrid);
		
		plate.Init(null);
		// Clicking a type fills the grid with that type's group and registers a back action that
		// returns to this type row.
		plate.onClick = (item) =>
		{
			Populate(type.ToShopGroupName());
			AddBackButtonAction(PopulateWithWeaponTypes);
		};
		const float margin = 16f;
		
		// Each type plate gets an equal share of the screen, e.g. 1280 / 5 - 16 = 240.
		plate.SetWidth(UIUtil.ScreenWidth() / WeaponTypesCount - margin);
		
		plate.SetType(type);
		
		float width = plate.GetWidth();
		float height = plate.GetHeight();
		
		if(addLine)
			AddVerticalSeparator(plate.GetHeight(), 0.23f);
		
		plate.cachedTransform.SetLocal(_gridX + width * 0.5f, 0f, -10);
		_gridX += width + ItemsMargin;
		
		// The delay uses the count of all elements, separators included: Smg 0.2, Shotgun 0.9,
		// Railgun 1.6 seconds, and so on.
		plate.PlayAppearAnimation(0.2f + _shopElements.Count * 0.35f);
		
		_shopElements.Add(plate);
	}

	/// <summary>
	/// Plates that are not CommonShopItemPlate become null here, which clears the detail panel.
	/// </summary>
	private void SelectPlate(BaseShopItemPlate plate)
	{
		SelectPlate(plate as CommonShopItemPlate);
	}

	private void SelectPlate(CommonShopItemPlate plate)
	{
		CommonShopItem item = plate != null ? plate.item : null;

		// Read before the setter runs, because assigning selectedPlate makes the comparison
		// meaningless afterwards.
		bool isSamePlate = selectedPlate == plate;
		selectedPlate = plate;

		_statsGrid.ClearStats();

		// A null plate or item hides every detail element and all three buttons.
		if(item == null)
		{
			SetModel(null);
			SetNameText(null);
			SetTitleText(null);
			SetDescriptionText(null);
			SetMysteryBoxContent(false, null);
			SetPackContent(false, null);
			SetPower(null);

			_button1.gameObject.SetActive(false);
			_button2.gameObject.SetActive(false);
			_button3.gameObject.SetActive(false);
		}
		else if(item is WeaponShopItem)
			SelectItem(item as WeaponShopItem);
		else if(item is ConsumableShopItem)
			SelectItem(item as ConsumableShopItem);
		else if(item is PackShopItem)
			SelectItem(item as PackShopItem);

		// Left edge of _button1, kept fixed while its width changes. Example: center -671, width
		// 291.6 gives an edge of -816.8.
		float button1_OffsetX = _button1.cachedTransform.localPosition.x - _button1.width * 0.5f;
		// A lone _button1 widens to 324 * 2.1 = 680.4 and uses font 64; beside _button2 it is
		// 291.6 wide with font 39.
		_button1.SetWidth(324 * (_button2.gameObject.activeSelf ? 0.9f : 2.1f));
		
		float FontSize = (_button2.gameObject.activeSelf ? 39 : 64); //39 next one was exact for 3 symbols in DE "EQU" so font 64 was maximum for 1
		_button1.cachedTransform.SetLocalX(button1_OffsetX + _button1.width * 0.5f);
		_button1.label1.lineWidth = Mathf.FloorToInt(_button1.width * 0.9f);
		UIUtil.SetFontSize(_button1.label1, FontSize);
		
		_button2.SetWidth(324 * (_button1.gameObject.activeSelf ? 0.9f : 2.1f));
		// A lone _button2 takes _button1's left edge, e.g. -816.8 + 340.2 = -476.6 as its center.
		_button2.cachedTransform.SetLocalX(_button1.gameObject.activeSelf ? _baseButton2XPos : button1_OffsetX + _button2.width * 0.5f);
		_button2.label1.lineWidth = Mathf.FloorToInt(_button2.width * 0.9f);

		UIUtil.SetFontSize(_button2.label1, 39);


		// The "or" label appears only between two visible main buttons.
		_orLabel.gameObject.SetActive(_button1.gameObject.activeSelf && _button2.gameObject.activeSelf);

		// Button animations replay on a plate change, and for non-consumables even when the same
		// plate is re-selected.
		if(!isSamePlate || !(item is ConsumableShopItem))
		{
			_button1.PlayAppearAnimation(0.0f);
			_button2.PlayAppearAnimation(0.2f);
			_button3.PlayAppearAnimation(0.0f);
		}

		RefreshPanel();
	}

	/// <summary>
	/// Fills the panel for a weapon: two buy buttons (second price and default price) while it can
	/// be bought, otherwise upgrade and equip.
	/// </summary>
	private void SelectItem(WeaponShopItem item)
	{
		SetModel(item.GetWeaponData());
		SetTitleText(null);
		// A positive tier adds a "TIER n:" prefix to the name.
		SetNameText(item.tier > 0 ? Strings.GetStringFormat("TIER {0}: {1}", item.tier, item.name) : item.name);
		SetDescriptionText(null);
		SetMysteryBoxContent(false, null);
		SetPackContent(false, null);

		if (item.CanBeBought())
		{
			_button1.gameObject.SetActive(item.IsSecondPriceAvailable());
			_button1.SetStyle(UIMainButton.Style.Normal);
			_button1.SetText(Strings.GetString("BUY"), UIUtil.FormatCurrencyString(item.price2, item.currency2, true));
			_button1.pressSound = "menu_upgrade_purchased";
			_button1.onClick = () => { item.PurchaseForSecondPrice(); };

			_button2.gameObject.SetActive(item.IsDefaultPriceAvailable());
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Strings.GetString("BUY"), UIUtil.FormatCurrencyString(item.price, item.currency, true));
			_button2.pressSound = "menu_upgrade_purchased";
			_button2.onClick = () => { item.Purchase(); };
		}
		else
		{
			_button1.gameObject.SetActive(item.CanBeUpgraded());
			_button1.SetStyle(UIMainButton.Style.Positive);
			_button1.SetText(Strings.GetString("UPGRADE"));
			_button1.pressSound = "menu_upgrade_item";
			_button1.onClick = () => { Singleton.nui.OpenUpgradeScreen(item, Singleton.nui.OpenShopScreenLastGroup); };

			_button2.gameObject.SetActive(item.CanBeEquipped());
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Strings.GetString("EQUIP"));
			_button2.pressSound = "menu_item_equipped";
			_button2.onClick = () => { item.Equip(); };
		}

		_button3.gameObject.SetActive(false);

		// The comparison baseline is the group's equipped weapon, else the bought weapon with the
		// highest powerBase, else the item itself, which leaves every stat even.
		ShopConfigGroup.Reference equippedItem = Singleton.shopData.shopConfig.FindGroup(lastGroupName).rawItemRefs.Find(r => r.item is WeaponShopItem && (r.item as WeaponShopItem).IsEquipped());
		WeaponShopItem equippedWeapon = equippedItem != null ? equippedItem.item as WeaponShopItem : null;
		IEnumerable<WeaponShopItem> boughtWeapons = Singleton.shopData.shopConfig.FindGroup(lastGroupName).rawItemRefs
			.Where(r => r.item is WeaponShopItem && (r.item as WeaponShopItem).IsBought())
				.Select(i => i.item as WeaponShopItem);

		bool hasAnyBought = boughtWeapons.Count() > 0;
		WeaponShopItem boughtWeapon = null;
		if(hasAnyBought)
		{
			foreach(WeaponShopItem sh in boughtWeapons)
			{
				// Strict greater-than keeps the first weapon in group order when powerBase ties.
				if(boughtWeapon == null || sh.powerBase > boughtWeapon.powerBase)
					boughtWeapon = sh;
			}
		}

		int comparePower = equippedWeapon != null ? equippedWeapon.power : hasAnyBought ? boughtWeapon.power : item.power;

		float[] compareValues = new float[]
		{
			equippedWeapon != null ? equippedWeapon.damage : hasAnyBought ? boughtWeapon.damage : item.damage,
			equippedWeapon != null ? equippedWeapon.accuracy : hasAnyBought ? boughtWeapon.accuracy : item.accuracy,
			equippedWeapon != null ? equippedWeapon.rateOfFire : hasAnyBought ? boughtWeapon.rateOfFire : item.rateOfFire,
			equippedWeapon != null ? equippedWeapon.overheatTime : hasAnyBought ? boughtWeapon.overheatTime : item.overheatTime
		};
		
		var stats = Singleton.shopData;
		
		var mode = StatsInfoElement.Mode.Override;

		// Per-type maximum stats are passed as each stat row's upper bound.
		var ws = stats.maxShopWeaponStatsByType[item.GetWeaponData().type];
		
		_statsGrid.AddStat(Strings.GetString("Damage"), compareValues[0], item.damage, ws.damage, mode);
		_statsGrid.AddStat(Strings.GetString("Accuracy"), compareValues[1], item.accuracy, (float)ws.accuracy, mode);
		_statsGrid.AddStat(Strings.GetString("Rate Of Fire"), compareValues[2], item.rateOfFire, ws.rateOfFire, mode);
		_statsGrid.AddStat(Strings.GetString("Overheat Time"), compareValues[3], item.overheatTime, ws.overheatTime, mode);

		SetPower(item.power, item.powerMax, comparePower);
	}

	/// <summary>
	/// Fills the panel for a consumable; for a box, button2 reads EXAMINE with no price while
	/// button1 buys one spin.
	/// </summary>
	private void SelectItem(ConsumableShopItem item)
	{
		SetModelFromResource(item.model, Util.StringToVector(item.modelPos), Util.StringToVector(item.modelRot), Util.RGBAFromString(item.modelColor));
		SetPower(null);
		SetTitleText(item.name);
		SetNameText(null);
		SetDescriptionText(item.GetShopDescription());
		SetMysteryBoxContent(item is BoxShopItem, item as BoxShopItem);
		SetPackContent(false, null);

		_button2.gameObject.SetActive(item.CanBeBought());
		_button2.SetStyle(UIMainButton.Style.Positive);
		_button2.SetText(Strings.GetString("BUY"), UIUtil.FormatCurrencyString(item.price, item.currency, true));
		_button2.onClick = () => { item.Purchase(); };

		_button1.gameObject.SetActive(false);
		_button3.gameObject.SetActive(false);


		_button1.SetStyle(UIMainButton.Style.Normal);
		if (item is BoxShopItem)
		{
			BoxShopItem bsi = item as BoxShopItem;
			_button2.SetText(Strings.GetString("EXAMINE"), string.Empty);
			// Any box currency other than "hard" is formatted as RP.
			string priceStr = bsi.currency == "hard" ? UIUtil.FormatHcCurrencyString(bsi.price, true) : UIUtil.FormatRpCurrencyString(bsi.price, true);
			_button1.gameObject.SetActive(true);
			_button1.SetText(Strings.GetString("BUY"), priceStr);

			_button1.onClick = () =>
			{
				// A spin spends the matching balance, adds one spin for this box id, then calls
				// Purchase. Example: a hard price of 50 with a balance of 40 falls through to
				// ShowNotEnoughMoney("hard", 50); currencies other than hard and rp always do.
				if (bsi.currency == "hard" && Singleton.playerInfo.stats.hardCurrency >= bsi.price)
				{
					Singleton.playerInfo.stats.SpendMoney("hard", bsi.price,
						"OneSpin", "MysteryBox",
						"DEBIT_IN_APP_PURCHASE");

					Singleton.playerInfo.stats.AddMysteryBoxSpinCount(bsi.id, 1);
					item.Purchase();
				}
				else if (bsi.currency == "rp" && Singleton.playerInfo.stats.rp >= bsi.price)
				{
					Singleton.playerInfo.stats.SpendRP(bsi.price, "OneSpin", "MysteryBox");
					Singleton.playerInfo.stats.AddMysteryBoxSpinCount(bsi.id, 1);
					item.Purchase();
				}
				else
				{
					Singleton.nui.ShowNotEnoughMoney(bsi.currency, bsi.price);
				}
			};
		}
	}

	/// <summary>
	/// Fills the panel for a pack; any currency other than "hard" or "soft" is formatted as RP.
	/// </summary>
	private void SelectItem(PackShopItem item)
	{
		SetPower(null);
		SetTitleText(item.name);
		SetNameText(null);
		SetDescriptionText(item.GetShopDescription());
		SetMysteryBoxContent(false, null);
		SetPackContent(true, item);

		var _priceFormatted = item.currency == "hard" ? UIUtil.FormatHcCurrencyString(item.salePrice, true) : (item.currency == "soft" ? UIUtil.FormatScCurrencyString(item.salePrice, true): UIUtil.FormatRpCurrencyString(item.salePrice, true));
		var _oldPriceFormatted = item.currency == "hard" ? UIUtil.FormatHcCurrencyString(item.basePrice, true) : (item.currency == "soft" ? UIUtil.FormatScCurrencyString(item.basePrice, true) : UIUtil.FormatRpCurrencyString(item.basePrice, true));

		// During an active special the big button shows the sale price, the old price and a
		// description formatted with 100 - saleDiscount (a discount of 30 shows 70), or null when
		// there is no discount.
		if(item.IsOnSpecialActive())
		{
			_button2.gameObject.SetActive(false);
			
			_button3.gameObject.SetActive(item.CanBeBought());
			_button3.SetStyle(UIBigButton.Style.Positive);
			_button3.SetText(Strings.GetString("BUY"), _priceFormatted, Strings.GetStringFormat(item.saleDescription, new object[]{item.saleDiscount != null ? (object)(100 - item.saleDiscount) : null}), _oldPriceFormatted);

			_button3.label3.shrinkToFit = true;
			_button3.label3.maxLineCount = 1;
			_button3.label3.lineWidth = 280;
			_button3.onClick = () => { item.Purchase(); };
		} 
		else
		{
			_button3.gameObject.SetActive(false);
			
			_button2.gameObject.SetActive(item.CanBeBought());
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Strings.GetString("BUY"), UIUtil.FormatCurrencyString(item.price, item.currency, true));
			_button2.onClick = () => { item.Purchase(); };
		}
		
		_button1.gameObject.SetActive(false);
	}
	
	private void SetTitleText(string text)
	{
		// Empty or null text hides the label; non-empty text gets a typing animation component
		// added on each call.
		_titleLabel.gameObject.SetActive(!string.IsNullOrEmpty(text));
		_titleLabel.text = text;
		if (!string.IsNullOrEmpty(text))
		{
			var animation = _titleLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.3f, BottomAppearDuration, Interpolators.EasingType.Linear);
			animation.Play();
		}
	}

	private void SetNameText(string text)
	{
		_nameLabel.gameObject.SetActive(!string.IsNullOrEmpty(text));
		_nameLabel.text = text;
		if (!string.IsNullOrEmpty(text))
		{
			var animation = _nameLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.3f, BottomAppearDuration, Interpolators.EasingType.Linear);
			animation.Play();
		}
	}

	private void SetDescriptionText(string text)
	{
		// Hides the whole description block, not just the label, when the text is empty.
		_descriptionLabel.cachedTransform.parent.gameObject.SetActive(!string.IsNullOrEmpty(text));
		_descriptionLabel.text = text;
	}

	/// <summary>
	/// Shows the image of the first valuable entry in the box; the HC icon shows when the box is
	/// not priced in "hard" and the RP icon when it is.
	/// </summary>
	private void SetMysteryBoxContent(bool visible, BoxShopItem boxShopItem)
	{
		_mysteryBoxContent.SetActive(visible);
		if (visible && boxShopItem != null)
		{
			BoxData bd = BoxData.AllInBox(boxShopItem.id).Where(b => b.IsValuable()).FirstOrDefault();
			if (bd != null)
			{
				BaseShopItem bsi = Singleton.shopData.GetShopItem(bd.GetItem()) as BaseShopItem;

				var weaponIcon = Resources.Load(bsi.image) as Texture;

				_mysteryBoxWeaponTexture.mainTexture = weaponIcon;
			}
			
			_mysteryBoxHCIcon.gameObject.SetActive(boxShopItem.currency != "hard");
			_mysteryBoxRPIcon.gameObject.SetActive(boxShopItem.currency == "hard");

		}
		_mysteryBoxSCIcon.gameObject.SetActive(visible);
		_mysteryBoxItemIcon1.gameObject.SetActive(visible);
		_mysteryBoxItemIcon2.gameObject.SetActive(visible);
	}
	
	private void SetPackContent(bool visible, PackShopItem packShopItem)
	{
		if(visible)
		{
			// An empty resource path is passed so no model is shown alongside pack content.
			SetModelFromResource(string.Empty, Vector3.zero, Vector3.zero, Color.white);
		}
		_packPlates.SetPackContent(visible, packShopItem);
	}

	/// <summary>
	/// A null power hides the label; the zero max and compare values only fill the hidden text.
	/// </summary>
	private void SetPower(int? power)
	{
		SetPower(power, 0, 0);
	}

	private void SetPower(int? power, int maxPower, int comparePower)
	{
		_powerLabel.gameObject.SetActive(power != null);
		int powerValue = power != null ? power.Value : 0;

		var colors = Singleton.nui.colors;
		// Colored positive above the baseline and negative below it. Example: power 120 against
		// 100 uses statsPositive, giving "POWER: <color><fp>120[-]/max".
		Color powerColor = 
			powerValue > comparePower ? 
				colors.statsPositive : 
			powerValue < comparePower ?
				colors.statsNegative : Color.white;

		_powerLabel.text = Strings.GetStringFormat("POWER: {0}", powerColor.ToNGUIString() + UIUtil.FpSymbol + powerValue + "[-]/" + maxPower);
	}

	private void SetModelFromResource(string resourcePath, Vector3 pos, Vector3 rot, Color color)
	{
		_modelCamera.SetModelFromResource(resourcePath, pos, rot, color);
	}
	private void SetModel(WeaponData data)
	{
		_modelCamera.SetModel(data);
	}

	private void OnWindowOpen(NUIWindow w)
	{
		UpdateModelVisibility();
	}

	private void OnWindowClose(NUIWindow w)
	{
		UpdateModelVisibility();
	}

	/// <summary>
	/// Both cameras render only while no popup is open; the logo is checked for null because it is
	/// attached in OnActivate.
	/// </summary>
	void UpdateModelVisibility()
	{
		bool hasNoActivePopups = Singleton.nui.GetActivePopupsCount() == 0;

		_modelCamera.camera.enabled = hasNoActivePopups;

		if(_logoOCP != null)
		{
			_logoOCP.logoCamera.enabled = hasNoActivePopups;
		}
	}
	/// <summary>
	/// Eases the grid toward the selected plate until it is centered; any drag momentum above 0.005
	/// cancels the scroll.
	/// </summary>
	void Update()
	{
		if(_selectedPlate != null)
		{
			if(_scrollToSelectedPlate)
			{
				if(Mathf.Abs(_dragPanel.currentMomentum.x) > 0.005f)
				{
					_scrollToSelectedPlate = false;
				}
				else
				{
					Vector3 p = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(_selectedPlate.transform.position);
					// Offset from the viewport center; e.g. a plate at viewport x 0.7 on a
					// 1280-wide screen gives delta 0.2 and deltaAbs 256 pixels.
					float delta = p.x - 0.5f;
					float deltaAbs = Mathf.Abs(delta * UIUtil.ScreenWidth());
					float linFactor = Interpolators.cubicOut(Mathf.Clamp01(Mathf.Abs(delta) * 1.3f), 40f, 4960f, 1.0f);
					// Moves against the offset, with deltaTime capped at 0.1 s, and clamps the
					// step to ±deltaAbs so one frame cannot overshoot the center.
					_dragPanel.MoveRelative(new Vector3(Mathf.Clamp(-Mathf.Sign(delta) * Mathf.Min(Time.deltaTime, 0.1f) * linFactor, -deltaAbs, deltaAbs), 0f, 0f));
					
					// Stops once the plate is within 1% of the screen width of the center.
					if(Mathf.Abs(delta) < 0.01f)
					{
						_scrollToSelectedPlate = false;
					}
				}
			}
		}
	}

	/// TUTORIAL ///
	public bool areTutorialBlindBoxesOpened
	{
		// "Opened" means the "Hidden" child is inactive; the setter inverts the value the same
		// way.
		get
		{
			return !tutorialBlindBoxes.activeSelf;
		}
		set
		{
			tutorialBlindBoxes.SetActive(!value);
		}
	}

	GameObject tutorialBlindBoxes
	{
		get
		{
			// Looks the child up by name on each access rather than caching it.
			Transform hidden = transform.Find("Hidden");
			return hidden.gameObject;
		}
	}
	/// TUTORIAL ///
}
