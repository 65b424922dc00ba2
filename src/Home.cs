/*
 * Runs the home menu scene and keeps a static reference to itself while it lives. SwitchView
 * chooses which of the two views is shown. Start launches a coroutine that checks for content
 * updates every 10 seconds, and sends achievements and the total score. Each frame, Update may
 * show ad placements, a first-login reward popup and an upgrade-completed popup, and it starts the
 * menu music on the first frame.
 */
using Zenmetor.DynamicContentPipeline;
using Zenmetor.Localization;
using UnityEngine;

public class Home : MonoBehaviourExt
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so Exists() is true only while a Home object is
    /// alive.
    /// </summary>
    public static Home instance = null;
    /// <summary>
    /// While true, Update skips all ad placements for that frame.
    /// </summary>
    public static bool adColonyVedeoIsPlaying = false;
    /// <summary>
    /// False until the first Update, which starts the menu music once and sets this flag.
    /// </summary>
    private bool _musicIsPlaying;

    public HomeRobocopView robocopView;
    public HomeMapView mapView;

    /// <summary>
    /// OnlyBack keeps the robocop view object active but hides the robocop itself, leaving only its
    /// back panel.
    /// </summary>
    public enum Views
    {
        Robocop,
        Map,
        OnlyBack,
    }

    public static bool Exists()
    {
        return instance != null;
    }

    public void SwitchView(Views view)
    {
        robocopView.gameObject.SetActive(view == Views.Robocop || view == Views.OnlyBack);
        robocopView.ShowRobocop(view == Views.Robocop);
        mapView.gameObject.SetActive(view == Views.Map);

        // The back panel is refreshed only for Robocop and OnlyBack, where the robocop view object
        // stays active; Map leaves it alone.
        if (robocopView.gameObject.activeSelf)
        {
            robocopView.backPanel.Refresh();
        }
    }

    void Awake()
    {
        instance = this;

        LogTo("Home");
        log.SetLevel(LogLevel.Warn);
    }

    private void Start()
    {
        // The coroutine loops for as long as this component exists, polling every 10 seconds of
        // real time.
        StartCoroutine(DynamicContentCoroutine());
        
        Singleton.gameCenter.SendAchievements();
        Singleton.gameCenter.SendLeaderboardScore(Singleton.statistics.globalStatistics.accumulatedTotalScore);
    }

    void Update()
    {
        // Ads wait until the tutorial has reached its final state, no load or fade is running, the
        // offerwall is closed and no video is playing. A pending mission placement is cleared only
        // inside this block, so it waits for a later frame that meets all four conditions.
        if (Singleton.playerInfo.stats.tutorialState == Tutorial.FinalStateName && !Singleton.loader.IsLoadingOrFading() && !Zenmetor.Tapjoy.isOfferwallOpen && !adColonyVedeoIsPlaying)
        {
            // The launch placement is considered only once, because the flag is set after the
            // first check. A pending mission placement takes its place.
            if (!App.PlayHavenGameLaunch)
            {
                if (Singleton.playerInfo.missions.lastMissionPlayhavenPlacement == string.Empty)
                {
                    AAds.ChartBoost.Show("game_launch");
                    if (QualitySetter.PlayHavenEnabled)
                    {
                        AAds.PlayHaven.Show("game_launch");
                    }
                }
                App.PlayHavenGameLaunch = true;
            }
            // The placement saved by the last mission is shown once and then cleared. For example,
            // a stored placement name is shown on the first eligible frame and becomes empty
            // afterward.
            if (Singleton.playerInfo.missions.lastMissionPlayhavenPlacement != string.Empty)
            {
                AAds.ChartBoost.Show(Singleton.playerInfo.missions.lastMissionPlayhavenPlacement);
                if (QualitySetter.PlayHavenEnabled)
                {
                    AAds.PlayHaven.Show(Singleton.playerInfo.missions.lastMissionPlayhavenPlacement);
                }
                Singleton.playerInfo.missions.lastMissionPlayhavenPlacement = string.Empty;
            }
        }

        // The popup shows the reward amount for the first login. The stats flag is set after the
        // popup opens.
        if (QualitySetter.FacebookEnabled && Zenmetor.Facebook.IsLoggedIn() && !FacebookManager.WasLoggedIn())
        {
            InfoPopup popup = InfoPopup.Open();
            popup.Init(Strings.GetString("Facebook"),
                       Strings.GetStringFormat("You had succesfully logged in to Facebook and received {0} OCR credits!", FacebookManager.GetRewardAmountForFirstLogin()));
            popup.AddButton("Ok");
            Singleton.playerInfo.stats.facebookLoggedInOnce = true;
        }

        if (!_musicIsPlaying)
        {
            _musicIsPlaying = true;
            App.Instance.PlayMusic("BGM_Menu_1a");
        }

        int popupsCount = Singleton.nui.GetActivePopupsCount();
        // Throttled under the key "upgrades_notify". The popup count is read before this check,
        // and a popup opened earlier in the same frame is not counted.
        if (Util.DoRarely(this, "upgrades_notify", 1f) && !Singleton.loader.IsLoadingOrFading())
        {
            string upgradedEntityCodename = null;
            // Returns the upgrade and writes the upgraded entity's codename through the ref
            // argument. The codename stays null when nothing is returned.
            UpgradesSave.Upgrade upgrade = Singleton.playerInfo.upgrades.GetJustCompletedUpgrade(ref upgradedEntityCodename);
            if (upgrade != null && popupsCount == 0 && !(Singleton.nui.screen is UpgradeScreen) && !(Singleton.nui.screen is StoryScreen))
            {
                // A live StoryScreen clone in the hierarchy also blocks the notification.
                // Returning here only ends this frame's Update, because nothing follows the block.
                if (GameObject.Find("StoryScreen(Clone)"))
                {
                    return;
                }
                // The "Check out" screens return through the current home screen's last back
                // action. When that is null, they fall back to opening the home screen.
                System.Action backAction = (Singleton.nui.screen as BaseHomeScreen).GetLastBackAction() ?? delegate()
                {
                    Singleton.nui.OpenHomeScreen();
                };

                InfoPopup popup = InfoPopup.Open();
                popup.Init(Strings.GetString("Hooray!"), Strings.GetString("Upgrade completed!"));
                popup.name = "UpgradeNotification";
                popup.closeButtonEnabled = true;
                // Only closing the popup marks the upgrade as played. The "Check out" buttons
                // don't set this flag.
                popup.SetCloseButtonAction(delegate()
                {
                    upgrade.completePlayed = true;
                });

                // The codename "player" leads to the stats upgrade screen. Any other codename is
                // looked up as a weapon, and if no shop item is found, the button does nothing.
                if (upgradedEntityCodename == "player")
                {
                    popup.AddButton(Strings.GetString("Check out"), UIMainButton.Style.Positive, delegate()
                        {
                            Singleton.nui.OpenStatsUpgradeScreen(backAction);
                        });
                }
                else
                {
                    WeaponShopItem weapon = Singleton.shopData.GetWeaponShopItemByWeapon(upgradedEntityCodename);
                    popup.AddButton(Strings.GetString("Check out"), UIMainButton.Style.Positive, delegate()
                    {
                        if (weapon != null)
                        {
                            Singleton.nui.OpenUpgradeScreen(weapon, backAction);
                        }
                    });
                }
            }
        }
    }

    private System.Collections.IEnumerator DynamicContentCoroutine()
    {
        while (true)
        {
            // Nothing is checked while an update is already running. When CheckForUpdates returns
            // false, the loop skips straight to the forced-update check and the wait.
            if (!DynamicContent.IsUpdateInProgress() && DynamicContent.CheckForUpdates())
            {
                // An obsolete binary leads to no action here. Boot.CheckForcedUpdate below still
                // runs on every pass.
                if (!DynamicContent.LastCheckReport.isBinaryObsolete)
                {
                    if (!DynamicContent.LastCheckReport.areAssetBundlesOutdated)
                    {
                        // The update runs in the background with its forced-update and failure
                        // handlers cleared. On success, it only marks game data and shop data as
                        // recommended for reload.
                        DynamicContent.OnObsoleteForcedUpdate = null;
                        DynamicContent.OnDeprecatedForcedUpdate = null;
                        Zenmetor.AssetBundles.AssetBundles.OnDownloadingFromSourceFailed = null;
                        CustomConfigs.OnDownloadingFailed = null;
                        DynamicContent.OnFail = null;
                        DynamicContent.OnSuccess = delegate
                        {
                            Singleton.data.reloadRecommended = true;
                            Singleton.shopData.reloadRecommended = true;
                        };
                        DynamicContent.StartContentUpdate();
                    }
                    else
                    {
                        // Outdated asset bundles are not updated in place. Pressing Ok reloads
                        // scene 0.
                        InfoPopup popup = InfoPopup.Open();
                        popup.Init(Strings.GetString("New Updates"), Strings.GetString("New updates are ready, the game will be restarted."));
                        popup.AddButton(Strings.GetString("Ok"), UIMainButton.Style.Positive, delegate()
                        {
                            Application.LoadLevel(0);
                        });
                    }
                }
            }

            Boot.CheckForcedUpdate();
            // Waits 10 seconds of real time, one frame at a time. realtimeSinceStartup is not
            // scaled by Time.timeScale, so the wait keeps running while the game is paused.
            float t1 = Time.realtimeSinceStartup + 10f;
            while (t1 > Time.realtimeSinceStartup) yield return null;
        }
    }

    void onTapjoyPointsReceived(string info)
    {
        // Convert.ToInt32 throws on text that is not a number. The points are credited as "hard"
        // currency, and then the pending points are cleared.
        int points = System.Convert.ToInt32(info);
        Debug.Log("Unity: onTapjoyPointsReceived2: " + points);
        Singleton.playerInfo.stats.EarnMoney("hard", points, "Tapjoy", "Reward", "CREDIT_TAPJOY_AWARD");
        AAds.Tapjoy.ClearPoints();
    }

    void OnDestroy()
    {
        instance = null;
    }
}
