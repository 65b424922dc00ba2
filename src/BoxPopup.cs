/*
 * Mystery-box popup that builds a background, title, centre text and a hidden reward button on
 * activation, then starts a three-second countdown. While the countdown runs, Update keeps rolling
 * a random item from the named box and shows it under a hint about a valuable item the player does
 * not own. When the countdown ends, it shows the last roll, reveals the button and grants that
 * reward. Init must supply the box name before the first roll.
 */
using System.Linq;
using UnityEngine;

public class BoxPopup : NUIPopup
{
    public static BoxPopup Open()
    {
        return NUIWindow.Open<BoxPopup>();
    }

    private string boxName;
    private CountdownTimer timer;
    private BoxData item;
    private UILabel _titleLabel;
    private UILabel _textLabel;
    private UISimpleButton _button;
    private UIGridLayout _buttons;

    protected override void OnActivate()
    {
        var _background = AttachPrefab<UISprite>("PopupBack", transform);
        UIUtil.SetSize(_background, 1100f, 600f);

        _titleLabel = AttachLabel(46, 900);
        SetZOrder(_titleLabel, -1);
        LayoutAbsolute(_titleLabel, UIAnchorCustom.Side.Top, 0f, -100f, _background);
        _titleLabel.text = Zenmetor.Localization.Strings.GetString("Mystery box!");

        _textLabel = AttachLabel(34, 900);
        SetZOrder(_textLabel, -1);
        LayoutAbsolute(_textLabel, UIAnchorCustom.Side.Center, 0f, 0f, _background);

        _buttons = new GameObject("Buttons").AddComponent<UIGridLayout>();
        _buttons.transform.SetParentAndReset(transform);
        _buttons.Width = 1000f;
        SetZOrder(_buttons, -1);
        LayoutAbsolute(_buttons, UIAnchorCustom.Side.Bottom, 0f, 100f, _background);

        _button = AttachPrefab<UISimpleButton>("PopupButton", transform);
        _button.SetText(Zenmetor.Localization.Strings.GetString("Get reward"));
        _button.gameObject.SetActive(false);
        _button.onClick = Close;
        _buttons.AddItemInRow(_button.gameObject);

        // Update treats a null timer as "reward already granted" and does nothing, so this fresh
        // timer is what re-enables rolling on each activation.
        timer = new CountdownTimer(3f);

        base.OnActivate();
    }

    public void Init(string boxName)
    {
        this.boxName = boxName;
    }

    private void Update()
    {
        if (timer != null)
        {
            // Rolling continues after the timer ends if nothing has been rolled yet, so the reward
            // branch below always has an item to show.
            if (timer.IsRunning() || item == null)
            {
                if (Util.DoRarely(this, "spin", timer.Progress() / 3))
                {
                    _textLabel.text = string.Empty;

                    // The hint is the first valuable item in the box that the player does not
                    // already own as a weapon. If there is none, only the rolled item is shown.
                    var itemOpened = BoxData.AllInBox(boxName).Where(b => b.IsValuable()).Where(b => !Singleton.playerInfo.weapons.HasWeapon(b.GetItemName())).FirstOrDefault();

                    if (itemOpened != null)
                    {
                        _textLabel.text += Zenmetor.Localization.Strings.GetStringFormat("You can get {0}", itemOpened.GetItemName());
                    }

                    _textLabel.text += "\n\n";
                    // Each roll overwrites item, so the reward is whatever was rolled last before
                    // the timer stopped.
                    item = BoxData.GetFromBox(boxName);

                    _textLabel.text += item.GetItemName();
                }
            }
            else
            {
                _textLabel.text = Zenmetor.Localization.Strings.GetStringFormat("\n\nYou got: {0}", item.GetItemName());
                _button.gameObject.SetActive(true);
                // Clearing the timer means this branch runs once, so the reward is granted and
                // logged only once per activation.
                timer = null;

                var gaItem = string.Empty;

                // Numeric rewards go straight to stats by key: xp, sc as soft money, hc as hard
                // money, and rp. For analytics, the key and amount are joined, e.g. "sc_500".
                if (BoxData.numerics.Contains(item.item))
                {
                    gaItem = item.item + "_" + item.amount;

                    var stats = Singleton.playerInfo.stats;

                    if(item.item == "xp")
                    {
                        stats.xp += item.amount;
                    }
                    else if(item.item == "sc")
                    {
                        stats.EarnMoney("soft", item.amount, "MysteryBox", "Reward", "CREDIT_IN_GAME_AWARD");
                    }
                    else if (item.item == "hc")
                    {
                        stats.EarnMoney("hard", item.amount, "MysteryBox", "Reward", "CREDIT_IN_GAME_AWARD");
                    }
                    else if (item.item == "rp")
                    {
                        stats.EarnRP(item.amount, "MysteryBox", "Reward");
                    }
                }
                else
                {
                    // Other rewards resolve to a shop item whose Give is called once per unit of
                    // amount, so an amount of 3 gives it three times.
                    var shopItem = Singleton.shopData.GetShopItem(item.GetItem()) as CommonShopItem;

                    gaItem = shopItem.nameId;

                    for (var i = 0; i < item.amount; i++)
                    {
                        shopItem.Give();
                    }
                }

                GameAnalytics.LogMysteryBoxContent(boxName, string.Empty, gaItem);
            }
        }
    }
}
