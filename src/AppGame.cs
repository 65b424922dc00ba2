/*
 * Moves the player between the home scene and mission levels and remembers the last mission
 * played. TryGoToGameLevel checks and spends energy, saves, and after the home overlay's energy
 * animation, or at once without it, opens the story screen or calls GoToGameLevel, which records
 * the mission and loads one of its scenes. When the mission-finished event fires,
 * OnMissionFinished grants a reward for a success or failure, stores the result and completes the
 * mission on success.
 */
using UnityEngine;
using Localization = Zenmetor.Localization.Strings;

public class AppGame : MonoBehaviourExt
{
  public bool playerWasInGame;
  public bool storyFailPopupWasShown;
  public bool playHavenMissionEnd;
  /// <summary>
  /// Blocks a second TryGoToGameLevel while the energy animation of the first is running.
  /// </summary>
  private bool _runningGameLevel          = false;
  public MissionData lastMission          { get; private set; }
  public Mission.Difficulty lastDifficulty{ get; private set; }
  public MissionReward lastMissionReward  { get; private set; }
  public Mission.ExitReason lastMissionResult { get; private set; }

  public bool isGameScene                 { get; private set; }
  //---------------------------------------------------------------------
	void Awake()
	{
    LogTo("AppGame.AppGame");
    isGameScene = false;
    lastDifficulty = Mission.Difficulty.Normal;

    // Subscribing in Awake means every finished mission reaches OnMissionFinished for as long as
    // this component lives.
    Singleton.events.onMissionFinished += OnMissionFinished;
	}

  public void TryGoToGameLevel(MissionData mission, Mission.Difficulty difficulty)
  {
    if (_runningGameLevel == true) { return; }
    // With too little energy only the warning popup opens and nothing is spent.
    if (Singleton.playerInfo.stats.energy < mission.energy)
    {
      NotEnoughEnergyPopup.Open();
      return;
    }
    // UI touch stays off until the callback runs, and energy is spent and saved before any level
    // opens, e.g. 10 energy and a cost of 3 leave 7.
    _runningGameLevel = true;
    Singleton.nui.uiCamera.useTouch = false;
    Singleton.playerInfo.stats.energy -= mission.energy;
    Singleton.playerInfo.Save();
    System.Action playEnergySpendCallback = () =>
    {
      if (mission.IsStory())
      {
        Singleton.nui.OpenStoryScreen(mission, true);
      }
      else
      {
        Singleton.game.GoToGameLevel(mission, true, difficulty);
      }
      _runningGameLevel = false;
      Singleton.nui.uiCamera.useTouch = true;
    };
    HomeOverlay homeOverlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
    if (homeOverlay != null)
    {
      homeOverlay.PlayEnergySpend(playEnergySpendCallback);
    }
    else
    {
      playEnergySpendCallback();
    }
  }

  //---------------------------------------------------------------------
  [System.Obsolete("Use function with difficulty variable and free listing.")]
  public void GoToGameLevel(MissionData mission)
  {
    GoToGameLevel(mission, true, Mission.Difficulty.Normal);
  }
  //---------------------------------------------------------------------
  public void GoToGameLevel(MissionData mission, bool withFade, Mission.Difficulty difficulty)
  {
    isGameScene = true;
    playerWasInGame = true;
    playHavenMissionEnd = true;
    storyFailPopupWasShown = false;

    SetCurrentMission(mission, difficulty);

    // mission.scene is a readable list of scene names; one is picked at random, and a shader
    // warm-up is handed to the loader as an action.
    Singleton.loader.LoadLevel(Util.RandomFrom(Util.HumanListToList(mission.scene)), new System.Action[] { () => { ShaderWarmUp.DoTheJob(true, true); } }, withFade);
  }
  //---------------------------------------------------------------------
  public void GoToHome()
  {
    GoToHome(true);
  }
  //---------------------------------------------------------------------
  public void GoToHome(bool withFade)
  {
    isGameScene = false;
    Singleton.playerInfo.Save();

    // Player data is saved before the home scene loads, and shaders are warmed up through the
    // loader as for a level.
    Singleton.loader.LoadLevel("Home", new System.Action[] { () => { ShaderWarmUp.DoTheJob(true, true);} }, withFade);
  }
  //---------------------------------------------------------------------
  public void SetCurrentMission(MissionData mission, Mission.Difficulty difficulty)
  {
    lastMission = mission;
    lastDifficulty = difficulty;
    lastMissionReward = null;	// invalidate the rewards since difficulty has changed
  }
  //---------------------------------------------------------------------
  public void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
  {
    // Only success or failure earns a reward; any other exit reason clears lastMissionReward. The
    // reward is built from lastMission and lastDifficulty, not from the event's arguments.
    if (Mission.IsSuccess(reason) || Mission.IsFailure(reason))
    {
      lastMissionReward = new MissionReward(reason, lastMission, lastDifficulty);
      lastMissionReward.GiveRewards();
    }
    else
      lastMissionReward = null;

    lastMissionResult = reason;

    if (Mission.IsSuccess(reason))
      lastMission.Complete();  
  }
  //---------------------------------------------------------------------
}
