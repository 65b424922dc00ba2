/*
 * Runs the home screen's top bar, which shows level, XP progress, energy and the three currency
 * balances, plus a back button and an add-currency button. The back button is driven by a stack of
 * actions: callers replace or push actions, a click pops and runs the top one, and the button is
 * shown only while actions remain, with the home screen sign-in control switched to the opposite
 * state. Awake finds the child widgets and wires the handlers. OnActivate subscribes to currency
 * events that refresh the labels, and OnDeactivate removes those subscriptions. Each frame, Update
 * moves the displayed energy toward the stored value and polls the ad reward services.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Zenmetor.Plugins.AAds;
using static AJavaTools;
using Zenmetor;
using Zenmetor.Localization;

public class HomeOverlay : NUIWindow
{
    public Material distortionMaterial;

    /// <summary>
    /// The XP strip spans the screen width minus this margin on each side, and most other widths
    /// are derived from that strip width.
    /// </summary>
    private const float sideMargin = 128;

    private const float xpBarRightMargin = 49.2f;
    private const float xpBarLeftMargin = 131.7f;
    private const float levelLabelMargin = 65f;

    private const float energyBlockLeftMargin = 130;
    private const float energyBlockRightMargin = 832;

    private const float energyBlockMarginLeft = 36f;
    private const float energyBlockMarginRight = 56f;
    private const float energyLabelSpace = 228f;

    private const float hcLabelOffset = 300;
    private const float scLabelOffset = 550;
    private const float rpLabelOffset = 830;

    private const float plusButtonOffset = 78;
    private const float energyButtonOffset = 58;

    private UISimpleButton _backButton;

    private Transform _energyBlock;
    private DiscreteProgressBar _energyBar;
    private UILabel _energyLabel;
    private UISprite _energyLine;
    private UISimpleButton _plusButton;

    private XPProgressBar _xpBar;
    private UISprite _xpLine;

    private UISprite _topMenuBackLeft;
    private UISprite _topMenuBackRight;

    private UILabel _levelLabel;
    private UILabel _rpLabel;
    private UILabel _scLabel;
    private UILabel _hcLabel;
    private GameObject _leaderboardSprite;
    private GameObject _acheivementSprite;

    public UIAnimation energySpendAnim;

    /// <summary>
    /// Starts at -1 so that, for any non-negative stored energy, the first Update sees a difference
    /// and draws the energy label.
    /// </summary>
    private float _cachedEnergy = -1;

    /// <summary>
    /// The top of the stack is the action the next back click runs. The 4 is only the starting
    /// capacity.
    /// </summary>
    private Stack<Action> _onBackButtonStack = new Stack<Action>(4);
    /// <summary>
    /// Holds the action most recently popped and run by a back click, for callers that read
    /// lastBackButtonAction.
    /// </summary>
    private Action _lastBackButtonAction;

    public Action lastBackButtonAction { get { return _lastBackButtonAction; } }

    public Transform backButtonTransform
    {
        // Unity's bool conversion also treats a destroyed button as missing, so this returns null
        // in that case too.
        get { return _backButton ? _backButton.transform : null; }
    }

    private Transform _topMenu;
    private Vector3 _topMenuPosition;
    private bool _topMenuOnPlace;

    public static HomeOverlay Open()
    {
        return Open<HomeOverlay>();
    }

    public override bool IsBlockingInput()
    {
        return false;
    }

    public UILabel hcLabel
    {
        get { return _hcLabel; }
    }

    public void ShowBlackSuitInfo(bool show)
    {
    }

    /// <summary>
    /// Replaces the whole stack with at most one action. Passing null empties it, which hides the
    /// back button.
    /// </summary>
    public void SetBackButtonAction(Action action)
    {
        _onBackButtonStack.Clear();
        if (action != null)
            _onBackButtonStack.Push(action);
        RefreshBackButton();
    }

    /// <summary>
    /// Keeps the earlier actions below the new one, so successive clicks unwind them in reverse
    /// order of pushing.
    /// </summary>
    public void AddBackButtonAction(Action action)
    {
        _onBackButtonStack.Push(action);
        RefreshBackButton();
    }

    /// <summary>
    /// Back button and sign-in control are set to opposite states: the button shows with one or
    /// more actions, and sign-in shows with none.
    /// </summary>
    private void RefreshBackButton()
    {
        _backButton.gameObject.SetActive(_onBackButtonStack.Count > 0);
        HomeScreen.SignInSetActive(_onBackButtonStack.Count == 0 );
    }

    /// <summary>
    /// Pushes like AddBackButtonAction but leaves the sign-in control's state as it was.
    /// </summary>
    public void AddBackButtonActionNoSignInUpdate(Action action)
    {
        _onBackButtonStack.Push(action);
        RefreshBackButtonNoSignInUpdate();
    }

    private void RefreshBackButtonNoSignInUpdate()
    {
        _backButton.gameObject.SetActive(_onBackButtonStack.Count > 0);
    }

    /// <summary>
    /// With actions pending, this invokes the button's click handler, which pops and runs the top
    /// action. With none, it shows the app exit prompt.
    /// </summary>
    public void ClickBackButton()
    {
        if (_backButton != null) {
            if (_onBackButtonStack.Count > 0) {
                _backButton.onClick();
            } else {
                App.ShowExitPrompt();
            }
        }
    }

    /// <summary>
    /// Passing true disables the back button and false enables it. The action stack is left
    /// unchanged.
    /// </summary>
    public void BackButtonDisabled(bool OnOff)
    {
        _backButton.isDisabled = OnOff;
    }

    private void Awake()
    {
        GetComponent(ref _backButton, "TopMenu/BackButton");

        GetComponent(ref _energyBlock, "TopMenu/Energy");
        GetComponent(ref _energyBar, "TopMenu/Energy/ProgressBar");
        GetComponent(ref _energyLabel, "TopMenu/Energy/Label");
        GetComponent(ref _energyLine, "TopMenu/Energy/Line");

        GetComponent(ref _plusButton, "TopMenu/PlusButton");

        GetComponent(ref _xpBar, "TopMenu/XP/ProgressBar");
        GetComponent(ref _xpLine, "TopMenu/XP/Line");

        GetComponent(ref _levelLabel, "TopMenu/Stats/LevelLabel");
        GetComponent(ref _rpLabel, "TopMenu/Stats/RPLabel");
        GetComponent(ref _scLabel, "TopMenu/Stats/SCLabel");
        GetComponent(ref _hcLabel, "TopMenu/Stats/HCLabel");

        GetComponent(ref _topMenuBackLeft, "TopMenu/BackgroundLeft");
        GetComponent(ref _topMenuBackRight, "TopMenu/BackgroundRight");

        GetComponent(ref _topMenu, "TopMenu");

        // Saved before any animation moves the menu, because the appear and close animations use
        // this as the on-screen end point.
        _topMenuPosition = _topMenu.localPosition;

        _energyLabel.color = Singleton.nui.colors.energyColor;

        // The refresh runs after the popped action, so any actions that action pushes are counted
        // when visibility is decided.
        _backButton.onClick += () =>
        {
            if (_onBackButtonStack.Count > 0)
            {
                _lastBackButtonAction = _onBackButtonStack.Pop();
                _lastBackButtonAction();
            }

            RefreshBackButton();
        };

        // The bank opens only when some network is reachable. Otherwise an info popup with a
        // single OK button is shown, and its callback does nothing.
        _plusButton.onClick += () =>
        {
            if ( Application.internetReachability != NetworkReachability.NotReachable ) {
                GameAnalytics.LogAddCurrencyClicked("home");

                BankPopup.Open(0);
            }
            else
            {
                InfoPopup infoPopup = InfoPopup.Open();
                infoPopup.gameObject.name = "InternetConnection";
                infoPopup.SetTitle(  Strings.GetString("Lost internet connection") );
                infoPopup.SetText ( Strings.GetString ( Strings.GetString("UNABLE TO CONNECT TO STORE. PLEASE CHECK YOUR CONNECTION AND TRY AGAIN.") ) );
                infoPopup.AddButton( Strings.GetString("OK"), UIMainButton.Style.Negative, delegate() 
                {
                    return;
                });
            }
        };

        // Plain assignment replaces any handler already set, so the back button and sign-in state
        // are re-synced when the tutorial ends.
        Tutorial.OnFinsh = RefreshBackButton;
    }


    private void Start()
    {
        // Fills the labels once. The labels and two background sprites then get the shared font
        // distortion and the inspector-assigned material.
        UpdatePlayerInfo();

        UIUtil.SetMaterial(_energyLabel, Singleton.nui.effectsManager.fontDistortion);
        UIUtil.SetMaterial(_levelLabel, Singleton.nui.effectsManager.fontDistortion);
        UIUtil.SetMaterial(_rpLabel, Singleton.nui.effectsManager.fontDistortion);
        UIUtil.SetMaterial(_scLabel, Singleton.nui.effectsManager.fontDistortion);
        UIUtil.SetMaterial(_hcLabel, Singleton.nui.effectsManager.fontDistortion);

        _topMenuBackLeft.Apply(distortionMaterial);
        _topMenuBackRight.Apply(distortionMaterial);
    }

    public void PlayAppearAnimation()
    {
        // The flag prevents stacking moves. Each call adds a new move component that slides the
        // menu down from 500 units above to rest over 1.2 s.
        if (!_topMenuOnPlace)
        {
            _topMenu.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(
                _topMenuPosition + new Vector3(0, 500, 0),
                _topMenuPosition,
                0f,
                1.2f,
                Interpolators.EasingType.QuinticOut
            ).Play();
            _topMenuOnPlace = true;
        }
    }

    public void PlayCloseAnimation()
    {
        // Mirrors the appear animation, sliding the menu from rest to 500 units above, and only
        // runs when the menu is marked as in place.
        if (_topMenuOnPlace)
        {
            _topMenu.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(
                _topMenuPosition,
                _topMenuPosition + new Vector3(0, 500, 0),
                0f,
                1.2f,
                Interpolators.EasingType.QuinticOut
            ).Play();
            _topMenuOnPlace = false;
        }
    }

    protected override void OnLayout()
    {
        // Worked example for width 1920: xpWidth is 1664, XP bar width is 1483.1 at x -700.3,
        // energyWidth is 702, the energy bar is min(382, 790) = 382, and the block sits at x -351.
        float width = UIUtil.ScreenWidth();

        float xpWidth = width - sideMargin * 2;
        float xpProgressWidth = xpWidth - xpBarRightMargin - xpBarLeftMargin;
        _xpBar.SetWidth(xpProgressWidth);
        _xpBar.transform.SetLocalX(-0.5f * xpWidth + xpBarLeftMargin);

        _xpLine.SetWidth(xpWidth);

        float energyWidth = xpWidth - energyBlockLeftMargin - energyBlockRightMargin;
        _energyLine.SetWidth(energyWidth);
        _energyBar.SetWidth(Mathf.Min(energyWidth - energyLabelSpace - energyBlockMarginLeft - energyBlockMarginRight, 790));
        _energyLabel.cachedTransform.SetLocalX(-0.5f * energyWidth + 114f + energyBlockMarginLeft);
        _energyBar.transform.SetLocalX(-0.5f * energyWidth + energyLabelSpace + energyBlockMarginLeft);

        _energyBlock.SetLocalX(-0.5f * xpWidth + energyWidth * 0.5f + energyBlockLeftMargin);

        _levelLabel.cachedTransform.SetLocalX(-0.5f * xpWidth + levelLabelMargin);

        // These positions are measured from the right edge. At 1920 the RP, SC, HC labels and plus
        // button land at x 130, 410, 660 and 882, and the back button at -902.
        _rpLabel.cachedTransform.SetLocalX(width / 2 - rpLabelOffset);
        _scLabel.cachedTransform.SetLocalX(width / 2 - scLabelOffset);
        _hcLabel.cachedTransform.SetLocalX(width / 2 - hcLabelOffset);

        _plusButton.cachedTransform.SetLocalX(width / 2 - plusButtonOffset);

        _backButton.cachedTransform.SetLocalX(-width / 2 + energyButtonOffset);
    }

    protected override void OnActivate()
    {
        PlayAppearAnimation();

        // Each subscription here needs its matching removal in OnDeactivate, or repeated
        // activations would refresh the labels several times per event.
        Singleton.events.onSoftCurrencyChanged += OnStatsChange;
        Singleton.events.onHardCurrencyChanged += OnStatsChange;
        Singleton.events.onRpChanged += OnStatsChange;

        UpdatePlayerInfo();
    }

    protected override void OnDeactivate()
    {
        // Unsubscribing is skipped when the singleton does not exist.
        if (Singleton.Exists())
        {
            Singleton.events.onSoftCurrencyChanged -= OnStatsChange;
            Singleton.events.onHardCurrencyChanged -= OnStatsChange;
            Singleton.events.onRpChanged -= OnStatsChange;
        }
    }

    /// <summary>
    /// Separate overloads match the int and float event signatures. Both ignore the values and
    /// refresh everything from the saved stats.
    /// </summary>
    private void OnStatsChange(int before, int now)
    {
        UpdatePlayerInfo();
    }

    private void OnStatsChange(float before, float now)
    {
        UpdatePlayerInfo();
    }

    private void UpdatePlayerInfo()
    {
        StatsSave.Controller stats = Singleton.playerInfo.stats;

        float minutesLeft = stats.MinutesLeftTillMaxEnergy();
        string timeLeftString = new DateTime(TimeSpan.FromMinutes(minutesLeft).Ticks).ToString("H:mm:ss");

        _levelLabel.text = Strings.GetStringFormat("lvl {0}", stats.level);
        _rpLabel.text = UIUtil.FormatRpCurrencyString(stats.rp, true);
        _scLabel.text = UIUtil.FormatScCurrencyString(stats.softCurrency, true);
        _hcLabel.text = UIUtil.FormatHcCurrencyString(stats.hardCurrency, true);

        // Level progress goes straight to the XP bar, while energy is drawn separately in Update.
        _xpBar.progressValue = stats.levelProgress;
    }

    private void SetEnergy(float energy, float maxEnergy)
    {
        // Energy and max are floored and prefixed with the energy symbol. For example, 37.8 of 50
        // reads "37/50" after the symbol, and the bar shows 0.756.
        _energyLabel.text = string.Format("{2}{0:0}/{1}", Mathf.FloorToInt(energy), Mathf.FloorToInt(maxEnergy), UIUtil.EnSymbol);
        _energyBar.progressValue = energy / maxEnergy;
    }

    public void PlayEnergySpend( Action onFinish )
    {
        // Assigning rather than adding means a later call replaces the callback of an animation
        // still playing.
        energySpendAnim.onFinish = onFinish;
        energySpendAnim.Play();
    }

    private void Update()
    {
        StatsSave.Controller stats = Singleton.playerInfo.stats;
        // The lerp factor is deltaTime·10, so at 60 fps about a sixth of the gap closes each
        // frame, moving 20 to 25 toward 50. Frames of 0.1 s or longer clamp the factor and jump
        // straight to the target.
        if (Mathf.Abs(_cachedEnergy - stats.energy) > float.Epsilon)
        {
            _cachedEnergy = Mathf.Lerp(_cachedEnergy, stats.energy, Time.deltaTime * 10);
            SetEnergy(_cachedEnergy, stats.maxEnergy);
        }


        // Both ad reward queries run on every frame this component updates.
        Zenmetor.Plugins.AAds.SponsorPay.QueryRewards();
        AAds.Tapjoy.GetPoints();


        // While the tutorial runs, sign-in is hidden each frame, overriding what RefreshBackButton
        // set.
        if( Tutorial.IsRunning() )
        {
            HomeScreen.SignInSetActive( false );
        }

        // On Amazon builds this check runs last, so sign-in visibility follows the Amazon sign-in
        // state regardless of the earlier checks.
        if( Properties.IsBuildAmazon() )
        {
            HomeScreen.SignInSetActive( Zenmetor.Plugins.ASocial.Amazon.IsSignedIn() );
        }
    }
}
