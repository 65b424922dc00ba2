/*
 * Central UI component. On Awake it loads three fonts from Resources, finds the child UICamera,
 * builds the window and element managers around it, and picks up sibling effects, colors and icon
 * components. It keeps at most one current screen: each screen-opening method first calls
 * CloseCurrentScreen and then stores the new screen. Window open and close events pause game time
 * and hide the HUD while any popup is active in a game scene. Shop helpers remember the last group
 * so it can be reopened, and popup helpers wrap localized text in info, bank or tutorial dialogs.
 */
using UnityEngine;

public class NUI : MonoBehaviour
{
	private NUIScreen _currentScreen;

	public UICamera uiCamera
	{
		get;
		private set;
	}
	public UIFont proxyFont;
    public UIFont proxyDistortionFont;
	public UIFont proxyWideFont;
	public NUIWindowManager windowManager
	{
		get;
		private set;
	}
	public NUIElementManager elementManager
	{
		get;
		private set;
	}
	public NUIEffectsManager effectsManager
	{
		get;
		private set;
	}
	public UIColors colors
	{
		get;
		private set;
	}
	public MapIconsSetting iconsSetting
	{
		get;
		private set;
	}
	void Awake()
	{
		// Each font must be a GameObject prefab. If the resource is missing or is another type,
		// the as cast gives null and GetComponent throws.
		proxyFont = (Resources.Load("Fonts/proxy") as GameObject).GetComponent<UIFont>();
		proxyWideFont = (Resources.Load("Fonts/proxyWide") as GameObject).GetComponent<UIFont>();
		proxyDistortionFont = (Resources.Load("Fonts/proxyDistortion") as GameObject).GetComponent<UIFont>();
		uiCamera = GetComponentInChildren<UICamera>();
		// Both managers take uiCamera in their constructors, so the camera must be found first.
		windowManager = new NUIWindowManager(uiCamera);
		windowManager.onWindowOpen += OnWindowOpen;
		windowManager.onWindowClose += OnWindowClose;
		elementManager = new NUIElementManager(uiCamera);
		effectsManager = GetComponent<NUIEffectsManager>();
		colors = gameObject.GetComponent<UIColors>();
		iconsSetting = gameObject.GetComponent<MapIconsSetting>();
	}

	public int GetActivePopupsCount()
	{
		// Counts only the open windows whose depth priority is Popup.
		return windowManager.GetActiveWindowsCount(w => w.GetDepthOrderPriority() == NUIWindow.DepthOrderPriority.Popup);
	}

	void OnWindowOpen(NUIWindow window)
	{
		// Runs after a window opens. It pauses only when at least one popup is active and the
		// current scene is a game scene.
		if (GetActivePopupsCount() > 0 && Loader.IsGameScene())
		{
			TimeControl.Pause(true, TimeControl.PauseTypes.Dialog);

			if (hud != null)
			{
				hud.Show(false, this);
			}
		}
	}

	void OnWindowClose(NUIWindow window)
	{
		// Mirrors OnWindowOpen. While one popup stays open after another closes, the pause holds.
		// Outside a game scene it always unpauses.
		if (GetActivePopupsCount() == 0 || Loader.IsGameScene() == false)
		{
			TimeControl.Pause(false, TimeControl.PauseTypes.Dialog);

			if (hud != null)
			{
				hud.Show(true, this);
			}
		}
	}

    /// <summary>
    /// Group that ReloadShopScreen reopens. Opening the shop by group name updates it, but the
    /// weapon-types overload does not.
    /// </summary>
    string _lastGroup = "consumables";

	public HudScreen hud
	{
		get
		{
			// Null whenever the current screen is not a HudScreen, which is why the window
			// handlers check it.
			return _currentScreen as HudScreen;
		}
	}
	public NUIScreen screen
	{
		get
		{
			return _currentScreen;
		}
	}
	public void OpenHudScreen()
	{
		CloseCurrentScreen();
		var screen = HudScreen.Open();
		_currentScreen = screen;
		// Init runs after the screen is already stored as current.
		screen.Init();
	}
	public void OpenMissionsScreen()
	{
		CloseCurrentScreen();
		_currentScreen = MissionsScreen.Open();
	}
	public void OpenStoryScreen(MissionData mission, bool beforeMission)
	{
		CloseCurrentScreen();
		var screen = StoryScreen.Open();
		_currentScreen = screen;
		screen.Init(mission, beforeMission);
	}
	public void OpenHomeScreen()
	{
		CloseCurrentScreen();
		_currentScreen = HomeScreen.Open();
	}
    public void OpenLevelUpScreen()
    {
        CloseCurrentScreen();
        _currentScreen = LevelUpScreen.Open();
    }
    public void OpenResultScreen()
    {
        CloseCurrentScreen();
        _currentScreen = ResultScreen.Open();
    }

    /*
     * @brief Открываем экран Shop с последней открытой группой
     */
    public void OpenShopScreenLastGroup()
	{
        // Reads the static ShopScreen.lastGroupName, not the local _lastGroup.
        OpenShopScreen(ShopScreen.lastGroupName);
	}

    /*
     * @brief Открываем экран Shop с только группами оружий
     */
    public void OpenShopScreenWeapons()
	{
        // The default back action returns to the home screen.
        OpenShopScreenWeapons(Singleton.nui.OpenHomeScreen);
	}

    /*
     * @brief Открываем экран Shop с только группами оружий
     */
    public void OpenShopScreenWeapons(System.Action backAction)
    {
        // Opens an empty shop and fills it with weapon types instead of a named group.
        var screen = OpenShopScreen();
        screen.PopulateWithWeaponTypes();
        screen.AddBackButtonAction(backAction);
    }

    /*
     * @brief Открываем экран Shop c группой указанного типа оружия
     */
    public void OpenShopScreenWeapons(WeaponData.Type type)
    {
        // Maps the weapon type to its shop group name before populating.
        OpenShopScreen(TypeExtension.ToShopGroupName(type)).AddBackButtonAction(Singleton.nui.OpenHomeScreen);
    }

    /*
     * @brief Открываем экран Shop с consumables группой
     */
    public void OpenShopScreenItems()
	{
        OpenShopScreen("consumables").AddBackButtonAction(Singleton.nui.OpenHomeScreen);
	}

    /*
     * @brief Открываем экран Shop с пустой группой
     */
    private ShopScreen OpenShopScreen()
    {
        // Shared core of the shop openers: it closes the current screen and stores an unpopulated
        // shop.
        CloseCurrentScreen();
        var screen = ShopScreen.Open();
        _currentScreen = screen;
        return screen;
    }

    public void OpenShopScreenAndSelectItem(string groupName, string itemName, System.Action action)
	{
        var screen = OpenShopScreen();
        screen.Populate(groupName, itemName);
        // Remembers the group, though not the item, for a later reload.
        _lastGroup = groupName;
        screen.AddBackButtonAction(action);
	}

    public void ReloadShopScreen()
    {
        // Reopens only by group name. It adds no back button action and reselects no item.
        if(_lastGroup != string.Empty)
        {
            OpenShopScreen(_lastGroup);
        }
    }

    /*
     * @brief Внутренняя функция (Открываем shopScreen)
     */
    private ShopScreen OpenShopScreen(string groupName)
    {
        var screen = OpenShopScreen();
        screen.Populate(groupName);
        _lastGroup = groupName;
        return screen;
    }

    /*
     * @brief Открываем Stats
     */
    public void OpenStatsUpgradeScreen()
	{
        OpenStatsUpgradeScreen(Singleton.nui.OpenHomeScreen);
	}

    /*
     * @brief Открываем Stats
     */
    public void OpenStatsUpgradeScreen(System.Action backAction)
    {
        CloseCurrentScreen();
        var screen = UpgradeScreen.Open();
        screen.OpenStatsTree();
        screen.AddBackButtonAction(backAction);
        _currentScreen = screen;
    }

    /*
     * @brief Открываем Upgrades для оружия выбранного в данный момент
     */
    public void OpenUpgradeScreenForCurrentWeapon(System.Action backAction)
	{
        // Resolves the equipped weapon to its shop item and opens that weapon's upgrade tree.
        OpenUpgradeScreen(Singleton.shopData.GetWeaponShopItemByWeapon(Singleton.playerInfo.weapons.GetEquippedWeapon()), backAction);
	}

    /*
     * @brief Открываем Upgrades для выбранного оружия
     */
    public void OpenUpgradeScreen(WeaponShopItem weaponItem, System.Action backAction)
    {
        CloseCurrentScreen();
        var screen = UpgradeScreen.Open();
        screen.OpenTree(weaponItem);
        screen.AddBackButtonAction(backAction);
        _currentScreen = screen;
    }

	public void CloseCurrentScreen()
	{
		if (_currentScreen != null)
		{
			_currentScreen.Close();
			_currentScreen = null;
		}

		// Runs on every call, even when no screen was open, and adds a new component to the camera
		// object each time.
		uiCamera.gameObject.AddComponent<UICameraInputDisableOnFewUpdates>();
	}

    private FaderWindow _fader;
    public FaderWindow fader
    {
        get
        {
            // Reading this property opens a new fader when none exists or the last one was
            // deactivated.
            if (_fader == null || !_fader.isActivated)
            {
                _fader = FaderWindow.Open();
            }
            return _fader;
        }
    }

    public bool IsFading()
    {
        // Unlike the fader property, this never opens a fader; it returns false when none is
        // active.
        return _fader != null && _fader.isActivated && _fader.IsFading();
    }
	public LoadingWindow OpenLoadingWindow()
	{
		return LoadingWindow.Open();
	}

	#region POPUPS
	public void ShowInfoPopup(string text)
	{
		// Uses the localized "Info" string as the default title.
		ShowInfoPopup(Zenmetor.Localization.Strings.GetString("Info"), text);
	}

	public void ShowInfoPopup(string title, string text)
	{
		var newPopup = InfoPopup.Open();
		newPopup.Init(title, text);
		newPopup.AddButton(Zenmetor.Localization.Strings.GetString("Ok"));
	}

    public void ShowNotEnoughMoney(string currency, int count)
    {
        // Hard currency opens the bank popup with the missing count. Any other currency offers a
        // box purchase instead.
        if(currency == "hard")
        {
            BankPopup.Open(count);
        }
        else
        {
            // These are the first box items priced in hard and in rp. Soft currency picks the rp
            // box and any other currency the hard one. If the box is not found, nothing is shown.
            var boxShopItem1 = Singleton.shopData.shopConfig.items.Find(i => (i is BoxShopItem) && (i as BoxShopItem).currency == "hard") as BoxShopItem;
            var boxShopItem2 = Singleton.shopData.shopConfig.items.Find(i => (i is BoxShopItem) && (i as BoxShopItem).currency == "rp") as BoxShopItem;
            var boxShopItem = currency == "soft" ? boxShopItem2 : boxShopItem1;
            if (boxShopItem != null)
            {
                // Builds a colored currency symbol followed by a reset to white. Soft uses the Sc
                // color and symbol, and every other currency uses the Rp ones.
                var str = string.Format("{0}{1}{2}", UIUtil.ToNGUIString(currency == "soft" ? UIUtil.ScColor : UIUtil.RpColor), (currency == "soft" ? UIUtil.ScSymbol : UIUtil.RpSymbol), UIUtil.ToNGUIString(Color.white));
                var popup = TutorialInfoPopup.Open();
                // YES gives the chosen box item; NO does nothing.
                popup.Init(Zenmetor.Localization.Strings.GetStringFormat("NOT ENOUGH {0}", str), 
                           Zenmetor.Localization.Strings.GetStringFormat("You need {0} more.\nDo you want to use a {1} to get more {0}.", str, Zenmetor.Localization.Strings.GetString(boxShopItem.nameId)),
                           Zenmetor.Localization.Strings.GetString("YES"), Zenmetor.Localization.Strings.GetString("NO"), 
                           UIMainButton.Style.Positive, UIMainButton.Style.Normal,
                           Tutorial.Speakers.Kim,
                           () => boxShopItem.Give(),
                           () => { return; });
            }


        }
    }

    public void ShowAssetBundlesFailDialog()
    {
        ShowInfoPopup(Zenmetor.Localization.Strings.GetString("Unable to connect to the server. 3G, Edge or Wi-Fi internet connection is required."));
    }
    public void ShowIAPFailedPopup()
    {
        ShowInfoPopup(Zenmetor.Localization.Strings.GetString("Your purchase failed. Please try again later."));
    }
    public void ShowIAPCanceledPopup()
    {
        ShowInfoPopup(Zenmetor.Localization.Strings.GetString("Your purchase cancelled."));
    }
    public void ShowIAPNoNetworkPopup()
    {
        ShowInfoPopup(Zenmetor.Localization.Strings.GetString("Unable to connect to store. Please check your connection and try again."));
    }
    public void ShowIAPBoughtPopup(IAPShopItem iap)
    {
        // Formats the purchased amount together with its currency for the message.
        var fC = UIUtil.FormatCurrencyString(iap.amount, iap.currency, true);
        ShowInfoPopup(string.Format(Zenmetor.Localization.Strings.GetString("You successfully purchased the following product: {0}."), fC));
    }
	public void ShowPausePopup()
	{
		PausePopup.Open();
	}
    public void ShowMGMCodePopup()
    {
        MGMCodePopup.Open();
    }

    public void ShowCheatsPopup()
    {
        CheatsPopup.Open();
    }
	#endregion
}
