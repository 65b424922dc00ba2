/*
 * Level-up screen built on the home screen base. On activation it resolves the pending level-up in
 * the player stats and clears the overlay's back action. It shows the title with the current level
 * and a line listing the level's rewards, plays the button animations and a sting sound. Continue
 * returns to the home screen. Share posts a message, throttled, and on success removes the share
 * button and confirms in a popup.
 */
using Zenmetor.Localization;
using Zenmetor.SoundManager;
using UnityEngine;

public sealed class LevelUpScreen : BaseHomeScreen
{
    UILabel _titleLabel;
    UILabel _infoLabel;
    UIMainButton _okButton;
    UIMainButton _shareButton;

    public static LevelUpScreen Open()
    {
        return NUIWindow.Open<LevelUpScreen>();
    }

    void Awake()
    {
        this.GetComponent<UIMainButton>(out _okButton, "Center/OkButton");
        this.GetComponent<UIMainButton>(out _shareButton, "Center/ShareButton");
        _titleLabel = transform.Find("Center/TitleLabel").GetComponent<UILabel>();
        _infoLabel = transform.Find("Center/InfoLabel").GetComponent<UILabel>();

        _okButton.onClick += () => Singleton.nui.OpenHomeScreen();
        _shareButton.onClick += () => OnShareButtonClick();
    }

    void Start()
    {
        _okButton.SetText(Strings.GetString("CONTINUE"));
        _shareButton.SetText(Strings.GetString("SHARE"));
    }

    protected override void OnActivate()
    {
        // Base runs first so _homeOverlay is already open when ShowBlackSuitInfo is called further
        // down.
        base.OnActivate();

        Singleton.playerInfo.stats.ResolveLevelUp();

        SetBackButtonAction(null);

        _titleLabel.text = Strings.GetString("LEVEL UP") + " " + Singleton.playerInfo.stats.level;

        var levelData = Singleton.data.GetCurrentLevelData();
        string rewardsText = Strings.GetString("Rewards");
        rewardsText += " ";
        // Only nonzero rewards are listed, each followed by two spaces. Example: soft 500, hard 0,
        // rp 10 gives "Rewards 500 SC  10 RP  " with each word localized.
        rewardsText += levelData.rewardSoft > 0 ? levelData.rewardSoft.ToString() + " " + Strings.GetString("SC") + "  ": string.Empty;
        rewardsText += levelData.rewardHard > 0 ? levelData.rewardHard.ToString() + " " + Strings.GetString("HC") + "  ": string.Empty;
        rewardsText += levelData.rewardRp > 0 ? levelData.rewardRp.ToString() + " " + Strings.GetString("RP") + "  ": string.Empty;
        _infoLabel.text = rewardsText;

        _shareButton.PlayAppearAnimation(0f);
        _okButton.PlayAppearAnimation(0.2f);

        _shareButton.gameObject.SetActive(Singleton.playerInfo.stats.tutorialState == Tutorial.FinalStateName);
        _shareButton.gameObject.SetActive(false);

        _homeOverlay.ShowBlackSuitInfo(true);

        var snd = SoundManager.Instance.GetEffect("STING_levelup");
        if (snd != null)
        {
            snd.Play();
            ((System.IDisposable)snd).Dispose();
        }
    }

    void OnShareButtonClick()
    {
        // throttle repeated posting
        if (Util.DoRarelyReal(this, "fb_antispam", 1.5f) 
            && FacebookManager.PostLevelUpMessageToWall(Singleton.playerInfo.stats.level))
        {
            // The button is destroyed only when the post call reports success; a throttled or
            // failed click leaves it in place.
            Destroy(_shareButton.gameObject);
            var popup = InfoPopup.Open();
            popup.Init(Strings.GetString("Facebook"), Strings.GetString("Level Up message was posted on the wall."));
            popup.AddButton("Ok");
        }
    }
}
