/*
 * Challenge popup in which the player picks one of five nodes to reveal a random RP prize, or pays
 * 10 hard currency to scan, which forces the top prize of 50 onto a random node. Awake sets the
 * labels and the close button once. OnActivate resets the flags, caches each node's original
 * colour, rewires the node, proceed and scan buttons, and replays any choice saved in the player's
 * mission state. The ShowButton coroutine dims the other nodes, fixes the prize and then enables
 * Proceed, which closes the popup and starts the mission given to SelectMission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChallengePopup : NUIPopup
{
    /// <summary>
    /// This is the top prize, and the amount a paid scan always gives.
    /// </summary>
    public const int bestPrice = 50;

    private const float StartLerpFactor = 0f;
    private const float TargetLerpFactor = 0.66f;
    /// <summary>
    /// The factor rises by 0.66 per second, so dimming reaches its target in about one second.
    /// </summary>
    private const float LerpFactorVelocity = TargetLerpFactor / 1f;

    /// <summary>
    /// Maps each RP prize to its weight for Util.RandomByWeights. The weights sum to 100.
    /// </summary>
    public static Dictionary<int, float> chances = new Dictionary<int, float>() {
            { 50, 10 },
            { 18, 13 },
            { 12, 17 },
            { 9, 25 },
            { 7, 35 },
        };

    /// <summary>
    /// The order of these paths sets the 1-based index that is saved as boostedPlace.
    /// </summary>
    static string[] ChallengeButtonNames = {
            "Center/Button01",
            "Center/Button02",
            "Center/Button03",
            "Center/Button04",
            "Center/Button05"
            };

    public static ChallengePopup Open()
    {
        return NUIWindow.Open<ChallengePopup>();
    }

    private UILabel _title;
    private UILabel _label;
    private UILabel _label2;
    private UILabel _labelBottom;
    private UISimpleButton _closeButton;
    private UIMainButton _boostButton;
    private UIMainButton _proceedButton;

    private MissionData _selectedMission;
    private bool _prizeWasPurchased;
    private bool _buttonWasSelected;

    List<UISimpleButton> _challengeButtons = new List<UISimpleButton>();
    /// <summary>
    /// Holds each node's original background colour, so every dimming pass lerps from the true
    /// colour and not from an already dimmed one.
    /// </summary>
    Dictionary<UISimpleButton, Color> _challengeButtonColors = new Dictionary<UISimpleButton, Color>();

    T GetButton<T>(string transformPath) where T : UIBaseButton
    {
        var t = transform.Find(transformPath);
        var button = t.GetComponent<T>();

        return button;
    }

    UISprite GetButtonBackground(UISimpleButton button)
    {
        var t = button.transform.Find("Background");
        var button2 = t.GetComponent<UISprite>();

        return button2;
    }

    UILabel GetButtonLabel(UISimpleButton button)
    {
        var t = button.transform.Find("Label");
        var label = t.GetComponent<UILabel>();

        return label;
    }

    /// <summary>
    /// Tints each direct child: sprites take the background colour and labels the label colour. A
    /// child with both components gets both.
    /// </summary>
    void SetButtonColors(UISimpleButton button, Color backgroundColor, Color labelColor)
    {
        for (var i = 0; i < button.transform.childCount; i++)
        {
            var sprite = button.transform.GetChild(i).GetComponent<UISprite>();

            if (sprite)
            {
                sprite.color = backgroundColor;
            }

            var label = button.transform.GetChild(i).GetComponent<UILabel>();

            if (label)
            {
                label.color = labelColor;
            }
        }
    }

    IEnumerator ShowButton(UISimpleButton selectedButton)
    {
        // Saves the node index as 1..5 so a reopened popup can replay the choice. OnActivate reads
        // 0 as "no choice".
        Singleton.playerInfo.missions.boostedPlace = _challengeButtons.IndexOf(selectedButton) + 1;

        var lerpFactor = StartLerpFactor;

        while (lerpFactor < TargetLerpFactor)
        {
            lerpFactor += LerpFactorVelocity * Time.deltaTime;
            // Clamping lets the equality test below hit the target exactly on the final frame.
            lerpFactor = lerpFactor > TargetLerpFactor ? TargetLerpFactor : lerpFactor;

            foreach (var button in _challengeButtons)
            {
                if (button == selectedButton)
                {
                    if (lerpFactor == TargetLerpFactor)
                    {
                        // The prize is fixed once. A paid scan forces 50, otherwise an earlier
                        // saved prize is kept, and only a saved value of 0 triggers a weighted
                        // random roll. A replayed choice therefore shows the same prize.
                        Singleton.playerInfo.missions.boostedRp = _prizeWasPurchased ? bestPrice : (Singleton.playerInfo.missions.boostedRp != 0 ? Singleton.playerInfo.missions.boostedRp : Util.RandomByWeights<int>(chances));
                        GetButtonLabel(button).text = UIUtil.FormatRpCurrencyString(Singleton.playerInfo.missions.boostedRp);
                    }
                    else
                    {
                        GetButtonLabel(button).text = string.Empty;
                    }

                    SetButtonColors(button, _challengeButtonColors[button], Color.white);
                    button.isDisabled = false;
                }
                else
                {
                    GetButtonLabel(button).text = string.Empty;

                    SetButtonColors(button, Color.Lerp(_challengeButtonColors[button], Color.black, lerpFactor), Color.Lerp(Color.white, Color.gray, lerpFactor));
                    button.isDisabled = true;
                }
            }

            yield return new WaitForEndOfFrame();
        }

        // A one-second pause after the reveal before Proceed becomes usable.
        yield return new WaitForSeconds(1f);

        _proceedButton.isDisabled = false;
        _proceedButton.SetStyle(UIMainButton.Style.Positive);

        _buttonWasSelected = true;
    }

    void Awake()
    {
        // Shifts the popup 0.5 units along negative z.
        transform.position += Vector3.forward * -0.5f;

        GetComponent(ref _title, "Top/PopupTitle/Label");
        _title.text = Zenmetor.Localization.Strings.GetString("SCAN FOR") + " " + UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white);

        GetComponent(ref _label, "Center/Label");
        _label.text = Zenmetor.Localization.Strings.GetString("Use an experimental weapon and search for informants to get") + " " + UIUtil.FormatRpCurrencyString(bestPrice);

        GetComponent(ref _label2, "Center/Label2");
        _label2.text = Zenmetor.Localization.Strings.GetStringFormat("Use SCAN to find the {0} or take your chances and SELECT ONE OF THE FIVE NODES below.", UIUtil.FormatRpCurrencyString(bestPrice) + UIUtil.ToNGUIString(Color.white));

        GetComponent(ref _labelBottom, "Bottom/Label");
        _labelBottom.text = Zenmetor.Localization.Strings.GetStringFormat("Scan these nodes to guarantee {0}!", UIUtil.FormatRpCurrencyString(bestPrice));

        _closeButton = GetButton<UISimpleButton>("Top/CloseButton");
        _closeButton.onClick += () => { Close(); };
    }

    protected override void OnActivate()
    {
        _prizeWasPurchased = false;
        _buttonWasSelected = false;

        _challengeButtons.Clear();

        // Colours are read only on the first activation, while every node is still untinted. Later
        // activations reuse the cached values.
        if(_challengeButtonColors.Count == 0)
        {
            foreach(var buttonName in ChallengeButtonNames)
            {
                var button = GetButton<UISimpleButton>(buttonName);
                var buttonBackground = GetButtonBackground(button);
                _challengeButtonColors.Add(button, buttonBackground.color);
            }
        }       

        foreach (var buttonName in ChallengeButtonNames)
        {
            var button = GetButton<UISimpleButton>(buttonName);

            GetButtonLabel(button).text = UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + "?";

            _challengeButtons.Add(button);

            // The handler is replaced on each activation. A pick is ignored once a scan was bought
            // or a node was already revealed.
            button.onClick = () =>
            {
                if (!_prizeWasPurchased && !_buttonWasSelected)
                {
                    StartCoroutine(ShowButton(button));
                }
            };
        }

        foreach(var button in _challengeButtons)
        {
            SetButtonColors(button, _challengeButtonColors[button], Color.white);

            button.isDisabled = false;
        }

        if(!_proceedButton)
        {
            _proceedButton = GetButton<UIMainButton>("Bottom/ProceedButton");
        }

        if(!_boostButton)
        {
            _boostButton = GetButton<UIMainButton>("Bottom/BoostButton");
        }

        if (!_proceedButton)
        {
            _proceedButton = GetButton<UIMainButton>("Bottom/ProceedButton");
        }

        // Proceed stays disabled until ShowButton finishes, and the handler also checks the flags
        // before leaving.
        _proceedButton.onClick = () =>
        {
            if(_buttonWasSelected || _prizeWasPurchased)
            {
                Close();//close this popup and go to level.

                Singleton.game.GoToGameLevel(_selectedMission);
            }
        };

        _proceedButton.isDisabled = true;

        if (!_boostButton)
        {
            _boostButton = GetButton<UIMainButton>("Bottom/BoostButton");
        }

        _boostButton.label1.text = Zenmetor.Localization.Strings.GetString("SCAN");
        _boostButton.label2.text = UIUtil.FormatHcCurrencyString(10);

        // Replays a saved choice on the same node. A saved prize of 50 counts as a bought scan, so
        // the scan cannot be bought again.
        if(Singleton.playerInfo.missions.boostedPlace != 0)
        {
            StartCoroutine(ShowButton(_challengeButtons[Singleton.playerInfo.missions.boostedPlace - 1]));
            _prizeWasPurchased = Singleton.playerInfo.missions.boostedRp == bestPrice;
        }

        _boostButton.onClick = () =>
        {
            // A scan costs 10 hard currency. The flag is set before the coroutine starts, so
            // ShowButton forces the prize to 50.
            if (!_prizeWasPurchased)
            {
                if (Singleton.playerInfo.stats.hardCurrency >= 10)
                {
                    Singleton.playerInfo.stats.SpendMoney("hard", 10, "DailyMission", "ShowPrizeButton", "DEBIT_IN_APP_PURCHASE");

                    _prizeWasPurchased = true;

                    StartCoroutine(ShowButton(Util.RandomFrom<UISimpleButton>(_challengeButtons)));
                }
                else
                {
                    Singleton.nui.ShowNotEnoughMoney("hard", 10);
                }
            }
        };

        base.OnActivate();
    }

    public void SelectMission(MissionData challengeMissionData)
    {
        _selectedMission = challengeMissionData;
    }
}
