/*
 * Sets up one reward tile in a mystery box and grants that reward to the player. Init picks the
 * look from the item id: XP gets a text badge, soft currency, hard currency and RP get a loaded
 * texture, and any other id is looked up as a shop item. ReciveReward pays out the same item
 * through player stats or the shop item and logs it to analytics. Animate plays a one-second
 * flip-and-pulse on the texture, or on the big label and its shadow when the texture is hidden.
 * Init must run before ReciveReward or Animate, because both read what Init stored or activated.
 */
using UnityEngine;
using System.Collections;
using System;

public class MysteryBoxItem : NUIElement {
    public AnimationCurve highlightColorAnim;
    public AnimationCurve highlightScaleAnim;

    UILabel _label;
    UILabel _bigLabel;
    UILabel _bigLabelShadow;
    UISprite _back;
    UITexture _itemTexture;

    BoxData _itemData;
    bool _isRewardReceived = false;

    void Awake()
    {
        GetComponent(ref _label, "Label");
        GetComponent(ref _back, "Back");
        GetComponent(ref _itemTexture, "ItemTexture");
        GetComponent(ref _bigLabel, "BigLabel");
        GetComponent(ref _bigLabelShadow, "BigLabelShadow");

        // The valuable-item backdrop starts hidden, and Init turns it back on only for non-numeric
        // items whose IsValuable returns true.
        _back.gameObject.SetActive(false);
    }

    public BoxData itemData
    {
        get
        {
            return _itemData;
        }
    }

    public void Init(BoxData item)
    {
        _itemData = item;
        _label.text = item.GetItemName();
        // Numeric rewards are pure amounts with no shop entry. An id that is in numerics but is
        // none of the four handled below keeps the GetItemName label and the default visuals.
        if (BoxData.numerics.Contains(item.item)) {
            var saveStats = Singleton.playerInfo.stats;
            if (item.item == "xp") {
                _label.text = item.amount.ToString() + " XP";
                _bigLabel.text = "XP";
                _bigLabel.color = Util.ColorFromBytes(230, 64, 64, 255);
                _bigLabelShadow.text = "XP";
                // XP is the only branch that hides the texture, so PlayAnimation animates the big
                // label pair for XP and the texture for every other reward.
                _itemTexture.gameObject.SetActive(false);
            } else if (item.item == "sc") {
                _label.text = UIUtil.ToNGUIString(UIUtil.ScColor) + item.amount.ToString() + " " + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white);
                _bigLabel.gameObject.SetActive(false);
                _bigLabelShadow.gameObject.SetActive(false);
                var texture = Resources.Load("IAPs/cash_mistery_box") as Texture;
                UIUtil.SetTextureAndResize(_itemTexture, texture, 1.5f);
                // The subtraction and the halving are both integer math before the result becomes
                // a float. For a 301×200 texture that gives 101 / 2 = 50, and the texture then
                // moves 50 units right. The shift adds to the current position, so calling Init
                // again on the same tile moves it further.
                float sideOffset = (texture.width - texture.height) / 2;
                _itemTexture.transform.localPosition += Vector3.right * sideOffset;
                Util.SetLocalY(_itemTexture.transform, 30);
            } else if (item.item == "hc") {
                _label.text = UIUtil.ToNGUIString(UIUtil.HcColor) + item.amount.ToString() + " " + UIUtil.HcSymbol + UIUtil.ToNGUIString(Color.white);
                _bigLabel.gameObject.SetActive(false);
                _bigLabelShadow.gameObject.SetActive(false);
                var texture = Resources.Load("IAPs/gold_01") as Texture;
                UIUtil.SetTextureAndResize(_itemTexture, texture, 1.5f);
                float sideOffset = (texture.width - texture.height) / 2;
                _itemTexture.transform.localPosition += Vector3.right * sideOffset;
                Util.SetLocalY(_itemTexture.transform, 30);
            } else if (item.item == "rp") {
                _label.text = UIUtil.ToNGUIString(UIUtil.RpColor) + item.amount.ToString() + " " + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white);
                _bigLabel.gameObject.SetActive(false);
                _bigLabelShadow.gameObject.SetActive(false);
                var texture = Resources.Load("IAPs/rp_mistery_box") as Texture;
                UIUtil.SetTextureAndResize(_itemTexture, texture, 1.5f);
                float sideOffset = (texture.width - texture.height) / 2;
                _itemTexture.transform.localPosition += Vector3.right * sideOffset;
                Util.SetLocalY(_itemTexture.transform, 30);
            }
        } else {
            var shopItem = Singleton.shopData.GetShopItem(item.GetItem()) as BaseShopItem;
            _bigLabel.gameObject.SetActive(false);
            _bigLabelShadow.gameObject.SetActive(false);
            // Shop rewards use scale 1 rather than 1.5 and are not lifted to y 30, unlike the
            // currency textures above.
            var texture = Resources.Load(shopItem.image) as Texture;
            UIUtil.SetTextureAndResize(_itemTexture, texture, 1f);
            float sideOffset = (texture.width - texture.height) / 2;
            _itemTexture.transform.localPosition += Vector3.right * sideOffset;
            _label.text = shopItem.name;
            // The count suffix appears only for amounts above one. For example, an amount of 3
            // gives "Name x3".
            if (item.amount > 1) _label.text += " x" + item.amount.ToString();

            if (item.IsValuable()) _back.gameObject.SetActive(true);
        }
    }

    public bool IsRewardReceived()
    {
        return _isRewardReceived;
    }

    public void ReciveReward() {
        // The flag makes the payout idempotent: a second call returns before any stats change or
        // any analytics event.
        if (_isRewardReceived == true) {
            return;
        }

        _isRewardReceived = true;
        if (BoxData.numerics.Contains(_itemData.item)) {
            var saveStats = Singleton.playerInfo.stats;
            if (_itemData.item == "xp") {
                saveStats.xp += _itemData.amount;
                GameAnalytics.LogMysteryBoxContent(_itemData.box, _itemData.item, _itemData.amount.ToString());
            } else if (_itemData.item == "sc") {
                saveStats.EarnMoney("soft", _itemData.amount, "MysteryBox", "Reward", "CREDIT_IN_GAME_AWARD");
                GameAnalytics.LogMysteryBoxContent(_itemData.box, _itemData.item, _itemData.amount.ToString());
            } else  if (_itemData.item == "hc") {
                saveStats.EarnMoney("hard", _itemData.amount, "MysteryBox", "Reward", "CREDIT_IN_GAME_AWARD");
                GameAnalytics.LogMysteryBoxContent(_itemData.box, _itemData.item, _itemData.amount.ToString());
            } else  if (_itemData.item == "rp") {
                saveStats.EarnRP(_itemData.amount, "MysteryBox", "Reward");
                GameAnalytics.LogMysteryBoxContent(_itemData.box, _itemData.item, _itemData.amount.ToString());
            }
        } else {
            var shopItem = Singleton.shopData.GetShopItem(_itemData.GetItem()) as CommonShopItem;
            // Give runs once per unit of amount. An amount of zero or less gives nothing, but the
            // analytics line below still logs it.
            for (int i = 0; i < _itemData.amount; i++) {
                shopItem.Give();
            }
            // This branch logs GetItem() rather than the raw item field that the numeric branches
            // log.
            GameAnalytics.LogMysteryBoxContent(_itemData.box, _itemData.GetItem(), _itemData.amount.ToString());
        }
    }

    public void Animate()
    {
        StartCoroutine(PlayAnimation());
    }

    IEnumerator PlayAnimation()
    {
        var waitForEndOfFrame = new WaitForEndOfFrame();
        // The lambda fakes a turn around the vertical axis. Overall size swells by 1 +
        // 0.5·sin(angle), and x is also multiplied by cos(angle). At 90° the size is 1.5× and x is
        // 0, so the tile is seen edge-on. At 180° the size is 1× and x is -1, so the tile is
        // mirrored. At 360° it is back to scale0.
        Func<Vector3, float, Vector3> RotationToScale = (originalScale, rotationAngle) => {
            Vector3 result;
            result = originalScale * (1 + 0.5f * Mathf.Sin(Mathf.Deg2Rad * rotationAngle));
            result.x = result.x * Mathf.Cos(Mathf.Deg2Rad * rotationAngle);
            return result;
        }; 
        
        if (_itemTexture.gameObject.activeSelf) {
            var scale0 = _itemTexture.transform.localScale;
            
            float rotation = 0.0f;
            // The angle grows 360° per second of scaled time, so one full turn takes about a
            // second whatever the frame rate.
            while (rotation < 360.0f) {
                rotation += 360.0f * Time.deltaTime;
                _itemTexture.transform.localScale = RotationToScale(scale0, rotation);
                yield return waitForEndOfFrame;
            }
        } else {
            var scaleA0 = _bigLabel.transform.localScale;
            var scaleB0 = _bigLabelShadow.transform.localScale;
            
            float rotation = 0.0f;
            while (rotation < 360.0f) {
                rotation += 360.0f * Time.deltaTime;
                _bigLabel.transform.localScale = RotationToScale(scaleA0, rotation);
                _bigLabelShadow.transform.localScale = RotationToScale(scaleB0, rotation);
                yield return waitForEndOfFrame;
            }            
        }
    }

}
