/*
 * Breakthrough popup for an upgrade-tree node. The player sets how much optional RP to add with a
 * slider or the +/- buttons, and that amount moves the success chance from the node's minimum
 * towards its maximum. Init must run first to bind the node plate and reset progress to 0. Attempt
 * checks both costs, rolls the chance, and charges the RP and the node's base price whether or not
 * the roll succeeds. It then upgrades the node or plays the failure effect, and closes.
 */
using UnityEngine;

public class ChanceUpgradePopup : NUIPopup
{
    public static ChanceUpgradePopup Open()
    {
        return NUIWindow.Open<ChanceUpgradePopup>();
    }

    private UIPopupTitle _title;
    private UISimpleButton _minusButton;
    private UISimpleButton _plusButton;
    private UILabel _rpLabel;
    private UILabel _formulaLabel;
    private UIMainButton _attemptButton;
    private UISimpleSlider _slider;
    private UIBaseButton _closeButton;
    private UpgradeTreeNodePlate _plate;

    /// <summary>
    /// Slider position in the range 0..1. Both optionalPrice and the success chance are lerped from
    /// it.
    /// </summary>
    private float _progress;
    private float _changeSpeed;

    void Awake()
    {
        GetComponent(ref _title, "PopupTitle");
        GetComponent(ref _minusButton, "CenterBlock/MinusButton");
        GetComponent(ref _plusButton, "CenterBlock/PlusButton");
        GetComponent(ref _rpLabel, "CenterBlock/RpLabel");
        GetComponent(ref _slider, "BarBlock/Slider");
        GetComponent(ref _formulaLabel, "CostBlock/FormulaLabel");
        GetComponent(ref _attemptButton, "AttemptButton");
        GetComponent(ref _closeButton, "CloseButton");

        _plusButton.SetText("+");
        _minusButton.SetText("-");

        _attemptButton.onClick += OnAttempt;
        _closeButton.onClick += Close;
    }

    void Start()
    {
        _title.SetText(Zenmetor.Localization.Strings.GetStringFormat("SPEND {0} TO INCREASE CHANCE OF SUCCESS", UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white)), 35);
        _minusButton.background.color = Singleton.nui.colors.mainButtonNegative;
        _plusButton.background.color = Singleton.nui.colors.mainButtonPositive;
        _attemptButton.SetWidth(440f);
        _attemptButton.SetStyle(UIMainButton.Style.Positive);
        _attemptButton.SetText(Zenmetor.Localization.Strings.GetString("ATTEMPT"));
        _slider.onValueChanged += (v) => SetProgress(v);
        _plusButton.onClick += () => _slider.progressValue = _progress + progressStep;
        _minusButton.onClick += () => _slider.progressValue = _progress - progressStep;
    }

    void Update()
    {
        if (_plusButton.isPressed)
        {
            // Holding + or - raises the change speed by 0.1 per second, and releasing both resets
            // it to 0.
            _changeSpeed += Time.deltaTime * 0.10f;
        }
        else if (_minusButton.isPressed)
        {
            _changeSpeed -= Time.deltaTime * 0.10f;
        }
        else
        {
            _changeSpeed = 0;
        }

        // Dead zone: after about 0.3 s of holding, the speed passes 0.03 and the slider starts
        // moving on its own.
        if (Mathf.Abs(_changeSpeed) > 0.03f)
        {
            _slider.progressValue = _progress + (_changeSpeed * Time.deltaTime);
        }
    }

    public void Init(UpgradeTreeNodePlate plate)
    {
        _plate = plate;
        SetProgressForce(0f);
        isRPAffectSuccessChance = true;

        Singleton.events.onGameFeatureAppeared.Invoke(Events.GameFeature.BreakthroughPopup);
    }


    public int maxOptionalPrice
    {
        get
        {
            return _plate.node.optionalPrice;
        }
    }

    public float progressStep
    {
        get
        {
            // One step is just over one RP. With optionalPrice 50 the step is 0.0202, and 0.0202 ×
            // 50 = 1.01, so rounding moves the price by one RP instead of landing back on the same
            // value.
            return 1.01f / _plate.node.optionalPrice;
        }
    }

    public int optionalPrice
    {
        get
        {
            // Example: a node with optionalPrice 40 at progress 0.5 gives 20 RP.
            return Mathf.RoundToInt(Mathf.Lerp(0, _plate.node.optionalPrice, _progress));
        }
    }

    public bool isRPAffectSuccessChance { get; set; }

    /// <summary>
    /// Sets both the slider and the state directly, so the labels update even if the slider's
    /// change event is not hooked up yet.
    /// </summary>
    public void SetProgressForce(float progress)
    {
        _slider.progressValue = progress;
        SetProgress(progress);
    }

    public void SetProgress(float progress)
    {
        // Clamping keeps a +/- overshoot, such as 1.01, inside 0..1.
        _progress = Mathf.Clamp01(progress);

        _rpLabel.text = UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + "\n" + optionalPrice;
        _formulaLabel.text = string.Format("{0} + {1}", UIUtil.FormatCurrencyString(_plate.node.price1, _plate.node.currency1), UIUtil.FormatRpCurrencyString(optionalPrice));
    }

    private void OnAttempt()
    {
        var stats = Singleton.playerInfo.stats;

        if (!stats.IsEnoughRP(optionalPrice))
        {
            Singleton.nui.ShowNotEnoughMoney("rp", optionalPrice);
        }
        else if (!stats.IsEnoughMoney(_plate.node.currency1, _plate.node.price1))
        {
            Singleton.nui.ShowNotEnoughMoney(_plate.node.currency1, _plate.node.price1);
        }
        else
        {
            // The chance grows linearly with progress. For example, min 20 and max 60 at progress
            // 0.25 give 30.
            var realChance = Mathf.Lerp((float)_plate.node.successChanceMin, (float)_plate.node.successChanceMax, _progress);
            Debug.Log("Real chance:" + realChance);
            // With isRPAffectSuccessChance false, the attempt always succeeds.
            var success = isRPAffectSuccessChance ? Util.Chance(realChance) : true;
            GameAnalytics.LogBreakthroughNodeOutcome("breakthrough_" + _plate.entityId + "_" + _plate.node.id, success);

            stats.SpendRP(optionalPrice, _plate.entityId, "breakthrough");
            GameAnalytics.LogBreakthroughNodeOutcome("breakthrough_" + _plate.entityId + "_" + _plate.node.id, success);
            stats.SpendMoney(_plate.node.currency1, _plate.node.price1, _plate.entityId, "breakthrough", "DEBIT_IN_APP_PURCHASE");

            if (success)
            {
               _plate.FreeInstantUpgrade();
            }
            else
            {
                _plate.PlayUpgradeFail();
            }

            Close();
        }
    }
}
