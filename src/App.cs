/*
 * Keeps one persistent App component that sets up the analytics, notification, ad, social and
 * purchase plugins in Awake, then reacts to the app lifecycle and to each frame. Pausing or
 * quitting clears and reschedules local notifications, advances the session id, saves player data
 * outside levels and ends analytics sessions; resuming restarts them and may open the pause popup.
 * Each Update counts down the cached reachability, reacts to the Tapjoy interface closing,
 * advances the music queue and routes the Escape key to popups, the HUD pause menu or an exit
 * prompt. Reward callbacks credit currency through the player stats and report it in a popup.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Zenmetor.Plugins.ASocial;
using Zenmetor.Plugins.AInAppPurchase;
using Zenmetor.PushNotifications;
using Zenmetor.SoundManager;
using Localization = Zenmetor.Localization.Strings;

using Zenmetor.Plugins.AAds;
using Zenmetor.Kontagent;

public class App : MonoBehaviour
{
  /// <summary>
  /// Bundles the arguments of PlayStinger for the UpdateStinger coroutine; the three durations are
  /// measured in the same units as TimeControl.realTime.
  /// </summary>
  private class StingerData
  {
    public string soundEffectName;
    public float soundDuration;
    public float musicFadeOutDuration;
    public float musicFadeInDuration;

    public StingerData(string _soundEffectName, float _soundDuration, float _musicFadeOutDuration, float _musicFadeInDuration)
    {
      soundEffectName = _soundEffectName;
      soundDuration = _soundDuration;
      musicFadeOutDuration = _musicFadeOutDuration;
      musicFadeInDuration = _musicFadeInDuration;
    }
  }

  //---------------------------------------------------------------------
  private static App _instance = null;
  public  static bool Exists() { return _instance != null; }
  /// <summary>
  /// Lazily creates the App on a new GameObject the first time it is read and keeps it across scene
  /// loads, so callers such as AutoLoader all reach the same component. OnDestroy clears _instance,
  /// so a later read builds a new one.
  /// </summary>
  public static App Instance
  {
    get
    {
      if (_instance == null)
      {
        var go = new GameObject("App");
        // AddComponent on an active GameObject runs Awake at once, so all plugin setup is finished
        // before this getter returns.
        _instance = go.AddComponent<App>();
        DontDestroyOnLoad(go);
      }
      return _instance;
    }
  }

  //---------------------------------------------------------------------
  private bool                    _suspended;
  private float                   _appStartTime;
  private float                   _gameStartTime;
  private bool                    _flushCachedAnalytics;
  /// <summary>
  /// Non-null only while FlushCachedAnalytics is true, because the property setter creates or drops
  /// it together with the flag.
  /// </summary>
  private CountdownTimer          _flushTimer;
  /// <summary>
  /// Static, so it outlives any single App; OnRestore clears it.
  /// </summary>
  private static bool             _playHavenGameLaunch;
  public static bool              FirstGameLaunch;
  public static bool              NoNetworkWarningWasShown;
  /// <summary>
  /// Set by GetFreeGold and cleared by Update once Tapjoy reports it is no longer available.
  /// </summary>
  private bool                    _tapjoyInterfaceOpened;
  private bool					        _facebookLoginCompleted;
  private NetworkReachability     _cachedNetworkReachability;
  /// <summary>
  /// Frames left before GetNetworkReachability reads Application.internetReachability again; Update
  /// counts it down to zero.
  /// </summary>
  private int                     _updatesTillNetworkReachabilityUpdate;
  //---------------------------------------------------------------------
  public void    Create() { }
  /// <summary>
  /// Reads the platform value at most once every few frames: a read sets the counter to 3, Update
  /// lowers it to 2, 1 and 0 over the next frames, and only a call at zero reads again. The counter
  /// starts at zero, so the very first call always reads.
  /// </summary>
  public NetworkReachability GetNetworkReachability()
  {
    if (_updatesTillNetworkReachabilityUpdate <= 0)
    {
      _cachedNetworkReachability = Application.internetReachability;
      _updatesTillNetworkReachabilityUpdate = 3;
    }
    return _cachedNetworkReachability;
  }
  //---------------------------------------------------------------------

  void Awake()
  {
    // Both times mark launch; OnApplicationPause resets _gameStartTime on each resume.
    _appStartTime = Time.time;
    _gameStartTime = Time.time;
    
    AJavaTools.Init(gameObject);
    AStats.Init();
    AStats.Nanigans.Init(string.Empty);
    AStats.MobileAppTracking.Init();
    ANotificationManager.Init(string.Empty);

    ANotificationManager.Init(string.Empty);
    AAds.Init(gameObject);
    AAds.PlayHaven.Init(gameObject.name);
    AAds.ChartBoost.Init();
    AAds.Tapjoy.Init(gameObject.name, "640x100");
    Zenmetor.Plugins.AAds.SponsorPay.Init();
    Zenmetor.Plugins.AAds.SponsorPay.RewardsReceived += OnSponsorPayRewardsReceived;
    Zenmetor.Plugins.AAds.Gifting.Init();
    Zenmetor.Plugins.AAds.Gifting.RewardsReceived += OnGiftingRewardsReceived;
    GWalletHelper.Init(this.gameObject);
    VideoAds.Init(this.gameObject);
    VideoAds.VideoAdsAwarded += HandleVideoAdsAward;
    Facebook.Init();
    Facebook.FacebookLoginHandler += onFacebookLoginComplete;
    // Amazon builds use GameCircle for achievements, leaderboards and cloud saves; every other
    // build initializes Play Game Services instead.
    if (AJavaTools.Properties.IsBuildAmazon())
    {
      Amazon.Init(Amazon.GameCircleFeatures.Achievements | Amazon.GameCircleFeatures.Leaderboards | Amazon.GameCircleFeatures.WhispersyncForCloud, 12.0f);
    }
    else
    {
      PlayGameServices.Initialize(false, true, 7);
    }


    // Revenue tracking through the purchase plugin's MobileAppTracking hook is switched off here.
    Zenmetor.Plugins.AInAppPurchase.InAppPurchaseProperties inAppProps = new Zenmetor.Plugins.AInAppPurchase.InAppPurchaseProperties
     {
      MobileAppTrackingRevenueTracking = false,
    };
    AInAppPurchase.Init(inAppProps);
    Zenmetor.Nanigans.Init("YOUR_NANIGANS_APP_ID");
    
    if (QualitySetter.PlayHavenEnabled)
    {
      PlayHavenInterface.Init("YOUR_PLAYHAVEN_TOKEN", "YOUR_PLAYHAVEN_SECRET");

      // A purchase started from a PlayHaven placement is looked up by product id and bought only
      // when the item exists and is available for purchase; any other request is ignored, as is
      // every request made before the Singleton exists.
      PlayHavenInterface.OnPurchaseInitiated += delegate(string productId)
      {
        if (Singleton.Exists())
        {
          Debug.Log(productId);
          IAPShopItem item = Singleton.shopData.GetIAPShopItemByProductId(productId);

          if (item != null && item.state == IAPShopItem.State.AvailableForPurchase)
          {
            item.Buy(true);
          }
        }
      };
    }

    AStats.Flurry.StartSession();
    Kontagent.StartSession(string.Empty);
    AJavaTools.Util.VerifySignature();
    AJavaTools.Util.LogEventOBB();
    // Requests store item data once at launch.
    Singleton.shopData.QueryStoreItems();
  }

  private void OnSocialAuthentication(bool success)
  {
    Debug.Log("Social authentication: " + success);
  }
  //---------------------------------------------------------------------
  void OnApplicationQuit()
  {
    // Quitting takes the same path as pausing, so notifications are scheduled, data saved and
    // sessions ended.
    OnApplicationPause(true);
  }
  //---------------------------------------------------------------------
  void OnApplicationPause(bool pause)
  {
    _suspended = !_suspended;
    // Notifications are cleared on both pause and resume; on pause this happens before OnSuspend,
    // so the set it schedules replaces any earlier one.
    ClearNotifications();

    if (pause) // Pause? Suspend
    {
      GameAnalytics.LogSessionStop();
      OnSuspend();
    }
    else
    {
      // Resume restarts _gameStartTime from the current time.
      _gameStartTime = Time.time;
      GameAnalytics.LogSessionStart();
      OnRestore();
    }
  }
  //---------------------------------------------------------------------
  void Update()
  {
    if (_updatesTillNetworkReachabilityUpdate > 0)
      _updatesTillNetworkReachabilityUpdate--;

    if (_flushCachedAnalytics == true && _flushTimer.IsRunning() == false)
    {

    }

    // exited tapjoy interface, ask if they want to show interstitial
    if (_tapjoyInterfaceOpened && AAds.Tapjoy.IsAvailable() == false)
    {
      // Shown once per Tapjoy visit because the flag is cleared below; PlayHaven gets the same
      // placement only when it is enabled.
      AAds.ChartBoost.Show("tj_closed");
      if (QualitySetter.PlayHavenEnabled)
      {
        AAds.PlayHaven.Show("tj_closed");
      }
      _tapjoyInterfaceOpened = false;
    }

    UpdateMusic();

    // Escape does nothing while a level loads. Outside the tutorial it acts on the top popup or,
    // with none open, on the HUD or home overlay; while the tutorial runs it only toggles the exit
    // prompt.
    if (IsBackKeyPressed() && !Singleton.loader.IsLoading())
    {
      if (Tutorial.IsRunning() == false)
      {
        if (Singleton.nui.GetActivePopupsCount() > 0)
        {
          System.Collections.Generic.List<NUIWindow> window = Singleton.nui.windowManager.activeWindows;
          NUIPopup popup = Singleton.nui.windowManager.FindActiveWindowOfType<NUIPopup>();
          // These two popups are matched by GameObject name and answered by pressing their own OK
          // or main button instead of a plain Close, so the button's logic runs.
          if (popup.name == "MissionFinalPopup(Clone)")
          {
            MissionFinalPopup missionFinalPopup = popup.GetComponent<MissionFinalPopup>();
            missionFinalPopup.ClickOk();
          }
          else if (popup.name == "UpgradeNotification")
          {
            InfoPopup infoPopup = popup.GetComponent<InfoPopup>();
            GameObject mainButton = Util.FindChildInHierarchy(infoPopup.gameObject, "MainButton(Clone)");
            mainButton.GetComponent<UIMainButton>().onClick.Invoke();
          }
          else
          {
            popup.Close();
          }
        }
        else
        {
          // With no popups both checks run: in a level the HUD opens the pause popup, and on the
          // home screen the overlay takes its back action.
          HudScreen hudScreen = Singleton.nui.windowManager.FindActiveWindowOfType<HudScreen>();
          if (hudScreen != null)
          {
            Singleton.nui.ShowPausePopup();
          }

          HomeOverlay homeOverlaysScreen = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
          if (homeOverlaysScreen != null)
          {
            homeOverlaysScreen.ClickBackButton();
          }
        }
      }
      else
      {
        // The prompt is recognised by the name ShowExitPrompt gives it, so a second Escape closes
        // it; any other InfoPopup, or none, leads to a new prompt.
        InfoPopup infoPopup = Singleton.nui.windowManager.FindActiveWindowOfType<InfoPopup>();
        if (infoPopup != null)
        {
          if (infoPopup.gameObject.name == "ExitPrompt")
          {
            infoPopup.Close();
          }
          else
          {
            ShowExitPrompt();
          }
        }
        else
        {
          ShowExitPrompt();
        }
      }
    }
  }
  //---------------------------------------------------------------------
  void SafeSchedule<T>(SortedDictionary<System.DateTime, T> schedule, System.DateTime dateTime, T val)
  {
    // Check if any notification is already scheduled for this time, and then update the time
    for (; schedule.ContainsKey(dateTime); dateTime = dateTime.AddSeconds(1))
      ;
    // Keys are probed one second apart until a free one is found, so two values for 12:00:00 end
    // up at 12:00:00 and 12:00:01 and neither is lost.
    schedule.Add(dateTime, val);
  }
  //---------------------------------------------------------------------
  void ScheduleLocalNotifications()
  {
    // Nothing is scheduled without the Singleton or when notifications are turned off in settings.
    if (!Singleton.Exists())
      return;
    if (!Singleton.settings.Notifications)
      return;

    SortedDictionary<System.DateTime, PushNotifications.ILocalNotification> schedule = new SortedDictionary<System.DateTime, PushNotifications.ILocalNotification>();

    // Energy
    float minsLeftForEnergyFull = Singleton.playerInfo.stats.MinutesLeftTillMaxEnergy();
    // Minutes are turned into whole seconds from now, e.g. 2.5 minutes become 150 seconds; the int
    // cast drops any fraction.
    if (minsLeftForEnergyFull > 0)
    {
      float secsLeft = minsLeftForEnergyFull * 60;
      string alert = "Energy level restored!";
      ANotificationManager.ScheduleNotificationSecFromNow((int)secsLeft, alert, string.Empty);
    }

    // Upgrades
    if (Singleton.playerInfo.upgrades.GetTotalUpgradesInProcessCount() > 0)
    {
      float minsLeftForUpgradeFull = Singleton.playerInfo.upgrades.GetTotalUpgradeTimeLeftInMinutes();
      if (minsLeftForUpgradeFull > 0)
      {
        float secsLeft = minsLeftForUpgradeFull * 60;
        string alert = "All upgrades completed!";
        ANotificationManager.ScheduleNotificationSecFromNow((int)secsLeft, alert, string.Empty);
      }
    }

    // Mission
    float secsLeftForDailyMission = Singleton.playerInfo.missions.DailyTimer();
    // DailyTimer is already in seconds, so it is passed on without conversion.
    if (secsLeftForDailyMission > 0)
    {
      string alert = "New daily mission is available!";
      ANotificationManager.ScheduleNotificationSecFromNow((int)secsLeftForDailyMission, alert, string.Empty);
    }

    // Badge numbers rise from 1 in fire-date order, because a SortedDictionary enumerates its keys
    // in ascending order.
    int i = 1;
    foreach (KeyValuePair<System.DateTime, PushNotifications.ILocalNotification> pair in schedule)
    {
      Debug.Log("Scheduled {" + pair.Value.alertBody + "} at date " + pair.Value.fireDate);
      PushNotifications.ILocalNotification notif = pair.Value;
      notif.applicationIconBadgeNumber = i;
      PushNotifications.GetInstance().ScheduleLocalNotification(notif);
      i++;
    }
  }

  //---------------------------------------------------------------------
  void OnSuspend()
  {
    Debug.Log("App::OnSuspend");
    ScheduleLocalNotifications();

    if (Singleton.Exists())
    {
      // The session id advances on every suspend, quitting included; player data is saved here
      // only when not in a game scene.
      ++Singleton.playerInfo.statistics.globalStatistics.sessionId;

      if (!Singleton.game.isGameScene)
        Singleton.playerInfo.Save();
    }
    AStats.Flurry.EndSession();
    Kontagent.StopSession();
  }
  //---------------------------------------------------------------------
  void OnRestore()
  {

    Debug.Log("App::Restore");

    if (Singleton.Exists())
    {
      // On resume inside a mission that is running, unfinished and unpaused, the pause popup
      // opens.
      if (Loader.IsGameScene() && Scene.Exists() && !Scene.Mission.IsFinished() && !TimeControl.IsPaused())
        Singleton.nui.ShowPausePopup();
    }
    // Cleared on each resume so the warning it guards can be shown again.
    NoNetworkWarningWasShown = false;

    // Do not clear this variable if we are showing tapjoy interface
    if (_tapjoyInterfaceOpened == false)
      _playHavenGameLaunch = false;

    // If ad rewards exist, show these to user
    Zenmetor.Plugins.AAds.SponsorPay.QueryRewards();

    AStats.Flurry.StartSession();
    Kontagent.StartSession(string.Empty);
    PlayHavenGameLaunch = false;
  }

  //---------------------------------------------------------------------
  static void ClearNotifications()
  {
    ANotificationManager.ClearActiveNotifications();
    ANotificationManager.ClearScheduledNotifications();
  }
  //---------------------------------------------------------------------
  void OnDestroy()
  {
    // Clearing the static reference lets Instance create a new App after this one is destroyed.
    _instance = null;
    if (QualitySetter.PlayHavenEnabled)
    {
    }

    AStats.Flurry.EndSession();
    Kontagent.StopSession();
  }
  //---------------------------------------------------------------------
  public void GetMoreGames()
  {
    // Display error if no internet reachability
    if (GetNetworkReachability() == NetworkReachability.NotReachable)
    {
      // Without a connection an error popup opens instead of the ad placements.
      InfoPopup popup = InfoPopup.Open();
      popup.Init(Localization.GetString("Error"), Localization.GetString("Network connection is required to use this feature."));
      popup.AddButton(Localization.GetString("Ok"));
    }
    else
    {
      AAds.ChartBoost.Show("more_games");
      if (QualitySetter.PlayHavenEnabled)
      {
        AAds.PlayHaven.Show("more_games");
      }
    }
  }

  public void GetFreeGold()
  {
    if (Singleton.Exists())
    {
    }

    Zenmetor.Plugins.AAds.Advertising.LaunchGetFreeCredits();
    // Marks the Tapjoy interface as open so Update shows interstitials once it closes.
    _tapjoyInterfaceOpened = true;
  }

  public static bool PlayHavenGameLaunch
  {
    get { return _playHavenGameLaunch; }
    set { _playHavenGameLaunch = value; }
  }

  public bool FlushCachedAnalytics
  {
    get { return _flushCachedAnalytics; }
    set
    {
      // Turning the flag on starts a 0.5 second countdown and turning it off drops the timer, so
      // the timer is null exactly when the flag is false.
      if (value)
      {
        // give the network a half second to breathe, see if we can flush
        _flushTimer = new CountdownTimer(0.5f);
      }
      else
      {
        _flushTimer = null;
      }

      _flushCachedAnalytics = value;
    }
  }

  private void OnVideoAdReward(uint amount)
  {
    // Amounts above 3 are cut to 1, not to 3: 2 stays 2 while 5 becomes 1.
    amount = (amount > 3) ? 1u : amount;
    GameAnalytics.LogAdConversion("VideoAds", amount.ToString());

    // The amount is credited as hard currency, and the popup reports the same number.
    Singleton.playerInfo.stats.EarnMoney("hard", (int) amount, "VideoAds", "Reward", "CREDIT_GC_PURCHASE");

    InfoPopup popup = InfoPopup.Open();
    popup.Init(Localization.GetString("VideoAds"), Localization.GetStringFormat("You had received {0} OCR credits!", amount));
    popup.AddButton(Localization.GetString("Ok"));
  }

  /// <summary>
  /// Holds the cameras OnVideoAdStarted switched off, so OnVideoAdFinished re-enables only those.
  /// </summary>
  private List<Camera> _turnedOffCameras = new List<Camera>();

  private void OnVideoAdStarted()
  {
    // try to find any cameras that might muck up video ads and turn them off
    Camera[] cameras = (Camera[]) Resources.FindObjectsOfTypeAll(typeof(Camera));
    // FindObjectsOfTypeAll also returns inactive objects and assets; only enabled cameras are
    // switched off and recorded, so cameras that were already off stay off after the ad.
    foreach (Camera camera in cameras)
    {
      if (camera != null && camera.enabled)
      {
        camera.enabled = false;
        _turnedOffCameras.Add(camera);
      }
    }

    GameAnalytics.LogAdClicked("VideoAds", "Movie", "Unknown");
    // noise stops dead when clicked
    if (SoundManager.Instance != null)
    {
      // Both volumes drop to zero; OnVideoAdFinished restores them from settings.
      SoundManager.Instance.VolumeMusic = 0;
      SoundManager.Instance.VolumeSounds = 0;
    }
  }

  private void OnVideoAdFinished()
  {
    foreach (Camera camera in _turnedOffCameras)
    {
      // Skips cameras destroyed while the ad was playing.
      if (camera != null)
      {
        camera.enabled = true;
      }
    }
    // Emptied so the next ad starts with a fresh list.
    _turnedOffCameras.Clear();

    if (Singleton.Exists())
    {
      BankPopup popup = Singleton.nui.windowManager.FindActiveWindowOfType<BankPopup>();
      if (popup != null)
      {
        popup.RefreshVideoButtonState();
      }

      Singleton.playerInfo.statistics.globalStatistics.AddAdCountByType("VideoAds", 1);
    }

    GameAnalytics.LogAdDisplay("VideoAds", "Movie", "Unknown");
    // Volumes come back from the settings, not from values saved before the ad, so they are
    // restored only when the Singleton exists.
    if (SoundManager.Instance != null && Singleton.Exists())
    {
      SoundManager.Instance.VolumeMusic = Singleton.settings.MusicVolume;
      SoundManager.Instance.VolumeSounds = Singleton.settings.SoundVolume;
    }
  }

  /// <summary>
  /// Music plays one instance at a time: PlayMusic queues instances and starts only the first, and
  /// once a second is queued this stops and disposes the head and plays the next. With [A, B]
  /// queued, A stops and B plays; nothing advances while a level loads.
  /// </summary>
  void UpdateMusic()
  {
    if (Singleton.Exists() && Singleton.loader.IsLoading())
      return;
    if (_musicQueue.Count > 1)
    {
      _musicQueue.Peek().Stop();
      _musicQueue.Peek().Dispose();
      _musicQueue.Dequeue();
      _musicQueue.Peek().Play();
    }
  }

  IEnumerator UpdateStinger(StingerData stingerData)
  {
    // Runs in three phases: fade the music out, play the effect and wait soundDuration, then fade
    // the music back in. A missing effect ends the coroutine before any volume change.
    ISoundEffect soundEffect = SoundManager.Instance.GetEffect(stingerData.soundEffectName);
    if (soundEffect == null)
      yield break;
    WaitForEndOfFrame endframe = new WaitForEndOfFrame();

    float t0 = TimeControl.realTime;
    // Each loop ends early if the Singleton goes away, since the target volume comes from its
    // settings.
    while (Singleton.Exists() && TimeControl.realTime - t0 < stingerData.musicFadeOutDuration)
    {
      // The factor falls linearly from 1: with a fade duration of 2, an elapsed 0.5 gives 1 - 0.25
      // = 0.75 of the settings volume.
      float fadeFactor = 1.0f - Mathf.Clamp01((TimeControl.realTime - t0) / stingerData.musicFadeOutDuration);
      SoundManager.Instance.VolumeMusic = Singleton.settings.MusicVolume * fadeFactor;
      yield return endframe;
    }

    if (Singleton.Exists() && soundEffect != null)
    {
      soundEffect.Play();
    }

    t0 = TimeControl.realTime;
    while (Singleton.Exists() && TimeControl.realTime - t0 < stingerData.soundDuration)
    {
      yield return endframe;
    }

    if (Singleton.Exists() && soundEffect != null)
    {
      soundEffect.Dispose();
    }

    t0 = TimeControl.realTime;
    while (Singleton.Exists() && TimeControl.realTime - t0 < stingerData.musicFadeInDuration)
    {
      // Mirrors the fade-out, raising the factor from 0 toward 1 over musicFadeInDuration.
      float fadeFactor = Mathf.Clamp01((TimeControl.realTime - t0) / stingerData.musicFadeInDuration);
      SoundManager.Instance.VolumeMusic = Singleton.settings.MusicVolume * fadeFactor;
      yield return endframe;
    }

    yield break;
  }

  public void PlayMusic(string soundEffectName)
  {
    // The using block disposes the effect handle once its instance is spawned and queued;
    // UpdateMusic later stops and disposes that instance itself.
    using (ISoundEffect soundEffect = SoundManager.Instance.GetEffect(soundEffectName))
    {
      if (soundEffect != null)
      {
        ISoundEffectInstance instanceMusic = soundEffect.SpawnInstance();
        _musicQueue.Enqueue(instanceMusic);

        // Only the first queued instance starts here; later ones wait for UpdateMusic to replace
        // the current one.
        if (_musicQueue.Count == 1)
        {
          _musicQueue.Peek().Play();
        }
      }
    }
  }

  public void PlayStinger(string soundEffectName, float soundDuration, float musicFadeOutDuration, float musicFadeInDuration)
  {
    StartCoroutine(UpdateStinger(new StingerData(soundEffectName, soundDuration, musicFadeOutDuration, musicFadeInDuration)));
  }

  public void onGWalletBalanceChanged()
  {
  }

  public void onGWalletBillingRecommendationsChanged()
  {
  }

  public void onGWalletSubscriptionRecommendationsChanged()
  {
  }

  public void onGWalletIAPRecommendationsChanged()
  {
  }

  static bool BackKeyDisabled = false;
  public static void DisableBackKey(bool OnOff)
  {
     BackKeyDisabled = OnOff;
  }
  /// <summary>
  /// While DisableBackKey(true) is in effect Escape counts as never pressed; GetKeyUp is true only
  /// in the frame the key is released, so one press acts once.
  /// </summary>
  public bool IsBackKeyPressed ()
  {
    if (BackKeyDisabled)
       return false;

    return Input.GetKeyUp(KeyCode.Escape);
  }

  void HandleVideoAdsAward(object sender, VideoAdsAwardEventArgs e)
  {
    // The popup and analytics report e.Sum, while each reward is credited with its own Amount.
    int numOfTotalReward = e.Sum;
    GameAnalytics.LogAdConversion("VideoAds", numOfTotalReward.ToString());

    foreach (VideoAdsReward reward in e.Rewards)
    {
      string description = string.Format("Video ad: network='{0}', currency='{1}'", reward.Network, reward.Currency);

      string purchaseType = "CREDIT_IN_GAME_AWARD";
      // The purchase type tags the source network; networks not listed keep the in-game award
      // type.
      switch(reward.Network)
      {
      case "adcolony":
        purchaseType = "CREDIT_AD_COLONY_AWARD";
        break;
      case "flurry":
        purchaseType = "CREDIT_FLURRY_AWARD";
        break;
      default:
        break;
      }

      Singleton.playerInfo.stats.EarnMoney("hard", reward.Amount, description, "VideoAds", purchaseType);
    }

    InfoPopup popup = InfoPopup.Open();
    popup.Init(Localization.GetString("VideoAds"), Localization.GetStringFormat("You had received {0} OCR credits!", numOfTotalReward));
    popup.AddButton(Localization.GetString("Ok"));
  }

  void OnSponsorPayRewardsReceived(object sender, RewardsReceivedEventArgs e)
  {
    // On failure only the error is logged and nothing is credited.
    if (!e.Successful)
    {
      Debug.Log("DEV::OnSponsorPayRewardsReceived::" + e.Error.ToString());
      return;
    }
    int totalRewards = 0;
    foreach (IReward reward in e.Rewards)
    {
      int amount = reward.Amount;
      Debug.Log("DEV::SponsorPay::Reward::" + amount);

      Singleton.playerInfo.stats.EarnMoney("hard", amount, "SponsorPay", "Reward", "CREDIT_SPONSOR_PAY_AWARD");
      totalRewards += amount;
      // Each reward is confirmed right after it is credited.
      reward.Confirm();
    }

    // The popup shows the total of all rewards, e.g. rewards of 5 and 10 are reported as 15.
    InfoPopup popup = InfoPopup.Open();
    popup.Init(Localization.GetString("VideoAds"), Localization.GetStringFormat("You had received {0} OCR credits!", totalRewards));
    popup.AddButton(Localization.GetString("Ok"));
  }

  public static void ShowExitPrompt()
  {
    InfoPopup infoPopup = InfoPopup.Open();
    // The name lets Update recognise this prompt and close it when Escape is pressed again.
    infoPopup.gameObject.name = "ExitPrompt";
    infoPopup.SetTitle(Localization.GetString("Quit?"));
    infoPopup.SetText(Localization.GetString("Wanna quit?"));
    infoPopup.AddButton(Localization.GetString("Continue"), UIMainButton.Style.Positive, delegate() { });
    infoPopup.AddButton(Localization.GetString("Quit"), UIMainButton.Style.Negative, delegate()
    {
      // Continue runs an empty action; Quit starts the quit coroutine on the App instance, since
      // this method is static.
      Instance.StartCoroutine(Instance.AppQuit());
    });
  }

  IEnumerator AppQuit()
  {
    Application.Quit();
    yield return null;
  }

  void OnGiftingRewardsReceived(object sender, RewardsReceivedEventArgs e)
  {
    if (!e.Successful)
    {
      return;
    }

    foreach (Zenmetor.Plugins.AAds.IReward reward in e.Rewards)
    {
      int amount = reward.Amount;
      // The type is matched ignoring case, hc crediting hard and sc soft currency; other or null
      // types credit nothing, yet every reward is still confirmed.
      switch (reward.Type != null ? reward.Type.ToLower() : null)
      {
      case "hc":
        Singleton.playerInfo.stats.EarnMoney("hard", amount, "Gifting", "Reward", "CREDIT_GIFTING_AWARD");
        break;
      case "sc":
        Singleton.playerInfo.stats.EarnMoney("soft", amount, "Gifting", "Reward", "CREDIT_GIFTING_AWARD");
        break;
      default:
        break;
      }
      reward.Confirm();
    }
  }

  #region Tapjoy events
  //---------------------------------------------------------------------
  private void onTapjoyPointsReceived(string info)
  {
    // Convert.ToInt32 throws on text that is not a whole number, so no credit happens then; after
    // crediting, the Tapjoy points are cleared.
    int amount = System.Convert.ToInt32(info);

    Debug.Log("Unity: onTapjoyPointsReceived: " + amount);

    Debug.Log("DEV::Tapjoy::Reward");

    Singleton.playerInfo.stats.EarnMoney("hard", amount, "Tapjoy", "Reward", "CREDIT_TAPJOY_AWARD");
    AAds.Tapjoy.ClearPoints();
  }
  //---------------------------------------------------------------------
  #endregion

  private void onFacebookLoginComplete(object sender, FacebookEventArgs args)
  {
    // The login result is only logged, once per status.
    if (args.GetStatus() == FacebookEventArgs.FaceBookLoginStatus.Success)
    {
      Debug.Log("Facebook login success!!!");
    }
    else if (args.GetStatus() == FacebookEventArgs.FaceBookLoginStatus.Cancelled)
    {
      Debug.Log("Facebook login cancelled!!!");
    }
    else if (args.GetStatus() == FacebookEventArgs.FaceBookLoginStatus.Failed)
    {
      Debug.Log("Facebook login failed!!!");
    }
  }

  //---------------------------------------------------------------------
  private Queue<ISoundEffectInstance> _musicQueue = new Queue<ISoundEffectInstance>();
}
