/*
 * Shows one in-app purchase offer. Init loads the icon and fills the count, price, bonus and badge
 * labels from an IAPShopItem. Each frame, Update reapplies the layout only when the item's state
 * differs from the cached one, switching between a loading overlay and the filled-in price. It
 * also shows a no-network popup while an App-wide flag is unset and steps the loading circle's
 * rotation.
 */
using UnityEngine;
using Zenmetor.Plugins.AChartEngine;
using Zenmetor.Localization;

public class IAPShopItemPlate : BaseShopItemPlate
{
    private IAPShopItem _item;

    private UILabel _countLabel;
    private UITexture _icon;

    private UILabel _cornerBadgeLabel;
    private UILabel _topBadgeLabel;

    private bool _isLoading;
    private UITexture _loadingFade;
    private UITexture _loadingCircle;

    private IAPShopItem.State _cachedState;

    private UIMainButton _button;

    /// <summary>
    /// True only for the first Update, so the initial state is applied even if it equals the
    /// default value of _cachedState.
    /// </summary>
    private bool _forceUpdate = true;

    protected override void Awake()
    {
        base.Awake();

        GetComponent<UILabel>(out _countLabel, "CountLabel");
        GetComponent<UITexture>(out _icon, "Icon");
        GetComponent<UILabel>(out _cornerBadgeLabel, "BadgeCorner/Label");
        GetComponent<UILabel>(out _topBadgeLabel, "BadgeTop/Label");
        GetComponent<UITexture>(out _loadingFade, "LoadingFade");
        GetComponent<UITexture>(out _loadingCircle, "LoadingCircle");

        _button = GetComponent<UIMainButton>();
        _button.onClick += () => 
        {
            if (onClick != null)
            {
                onClick(_item);
            }
        };

        _cornerBadgeLabel.text = Strings.GetString("MOST\nPOPULAR!");
    }

    void Start()
    {
    }

    public override void Init(BaseShopItem item)
    {
        _item = item as IAPShopItem;
        _icon.mainTexture = Resources.Load(_item.image) as Texture2D;
        
        UpdateData();
    }

    /// <summary>
    /// The price and bonus texts live on the button's two labels.
    /// </summary>
    private UILabel _priceLabel
    {
        get { return _button.label1; }
    }

    private UILabel _bonusLabel
    {
        get { return _button.label2; }
    }

    private void ShowLoading()
    {
        _isLoading = true;
        _loadingFade.gameObject.SetActive(true);
        _loadingCircle.gameObject.SetActive(true);

        // The price label shows a loading text until UpdateData restores the price once the state
        // becomes available.
        _priceLabel.text = Strings.GetString("Loading...");
    }

    private void HideLoading()
    {
        _isLoading = false;
        _loadingFade.gameObject.SetActive(false);
        _loadingCircle.gameObject.SetActive(false);
    }

    private void UpdateData()
    {
        _countLabel.text = UIUtil.FormatCurrencyString(_item.amount, _item.currency, true);
        _priceLabel.text = _item.GetPriceAsString();
        // The bonus text is empty when bonusPercent is zero or negative.
        _bonusLabel.text = _item.bonusPercent > 0 ? Strings.GetStringFormat("{0}% MORE FREE", _item.bonusPercent) : string.Empty;

        // mostPopular
        bool mostPopular = _item.mostPopular;
        _cornerBadgeLabel.cachedTransform.parent.gameObject.SetActive(mostPopular);
        // A visible corner badge pushes the count label to local x 100, and otherwise it sits at
        // 0.
        Util.SetLocalX(_countLabel.cachedTransform, mostPopular ? 100 : 0);

        // discount
        bool hasDiscount = (_item.discountPercent > 0);
        _topBadgeLabel.cachedTransform.parent.gameObject.SetActive(hasDiscount);
        if (hasDiscount)
        {
            _topBadgeLabel.text = Strings.GetStringFormat("{0}% OFF", _item.discountPercent);
        }
    }

    private void UpdateState(bool force)
    {
        if (_item == null)
        {
            return;
        }

        // Unchanged states are skipped unless forced, so labels are not rewritten every frame.
        if (_cachedState == _item.state && !force)
        {
            return;
        }

        _cachedState = _item.state;

        switch (_cachedState)
        {
            case IAPShopItem.State.AvailableForPurchase:
                HideLoading();
                UpdateData();
                break;
            // Undefined and UnavailableForPurchase both keep the loading overlay. Only
            // AvailableForPurchase hides it and refreshes the data.
            case IAPShopItem.State.Undefined:
                ShowLoading();
                break;
            case IAPShopItem.State.UnavailableForPurchase:
                ShowLoading();
                break;
            default:
                break;
        }
    }

    void Update()
    {
        if (_item != null)
        {
            // Setting the App-wide flag stops every plate from showing the popup again while the
            // flag stays set.
            if (App.Instance.GetNetworkReachability() == NetworkReachability.NotReachable &&
                !App.NoNetworkWarningWasShown)
            {
                Singleton.nui.ShowIAPNoNetworkPopup();
                App.NoNetworkWarningWasShown = true;
            }
        }

        if (_loadingCircle.gameObject.activeSelf)
        {
            // Turns in 30-degree steps, 12 steps per game-time second. For example, at gameTime
            // 0.5 the angle is (int)(-6) * 30 = -180 degrees.
            _loadingCircle.cachedTransform.localRotation = Quaternion.Euler(0, 0, (int)(-TimeControl.gameTime * 360 / 30F) * 30);
        }
        UpdateState(_forceUpdate);
        _forceUpdate = false;
    }
}
