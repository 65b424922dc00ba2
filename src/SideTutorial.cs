using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

// Explains a game feature the first time it appears (Events.onGameFeatureAppeared): a tutorial popup tells what
// the feature is, and once the player has read it the feature's side tutorial counts as completed in the stats.
// Nothing is shown while the main tutorial runs; the feature is explained when it appears again after it.
public class SideTutorial : MonoBehaviour
{
    private readonly HashSet<Events.GameFeature> _showing = new HashSet<Events.GameFeature>();

    public void Init()
    {
        Singleton.events.onGameFeatureAppeared += OnGameFeatureAppeared;
    }

    void OnDestroy()
    {
        if (Singleton.Exists())
        {
            Singleton.events.onGameFeatureAppeared -= OnGameFeatureAppeared;
        }
    }

    void OnGameFeatureAppeared(Events.GameFeature feature)
    {
        if (Tutorial.IsRunning() || _showing.Contains(feature) || Singleton.playerInfo.stats.IsSideTutorialCompleted(feature))
        {
            return;
        }

        _showing.Add(feature);
        TutorialInfoPopup popup = TutorialInfoPopup.Open();
        popup.Init(GetTitle(feature), GetText(feature), Strings.GetString("OK"), GetSpeaker(feature), () =>
        {
            _showing.Remove(feature);
            Singleton.playerInfo.stats.CompleteSideTutorial(feature);
        });
    }

    static Tutorial.Speakers GetSpeaker(Events.GameFeature feature)
    {
        return feature == Events.GameFeature.BreakthroughPopup ? Tutorial.Speakers.Kim : Tutorial.Speakers.Maddox;
    }

    static string GetTitle(Events.GameFeature feature)
    {
        switch (feature)
        {
            case Events.GameFeature.BreakthroughPopup: return Strings.GetString("BREAKTHROUGH");
            case Events.GameFeature.EasyChallengeMission: return Strings.GetString("TRAINING MISSIONS");
            case Events.GameFeature.MediumChallengeMission: return Strings.GetString("NORMAL DIFFICULTY");
            case Events.GameFeature.HardChallengeMission: return Strings.GetString("HARD DIFFICULTY");
            case Events.GameFeature.DailyMission: return Strings.GetString("DAILY MISSIONS");
            case Events.GameFeature.HostageMission: return Strings.GetString("HOSTAGE MISSIONS");
            case Events.GameFeature.OnslaughtMission: return Strings.GetString("ONSLAUGHT MISSIONS");
            default: return Strings.GetString("SURVIVAL MISSIONS");
        }
    }

    static string GetText(Events.GameFeature feature)
    {
        switch (feature)
        {
            case Events.GameFeature.BreakthroughPopup:
                return Strings.GetString("An upgrade may fail. Spend RP on a breakthrough to raise the chance that it succeeds.");
            case Events.GameFeature.EasyChallengeMission:
                return Strings.GetString("Training missions can be replayed as often as you like. Choose their difficulty: the harder the test, the bigger the reward.");
            case Events.GameFeature.MediumChallengeMission:
                return Strings.GetString("Normal difficulty is online. Tougher enemies, better rewards.");
            case Events.GameFeature.HardChallengeMission:
                return Strings.GetString("Hard difficulty is online. Only the best upgraded units should try it.");
            case Events.GameFeature.DailyMission:
                return Strings.GetString("A new daily mission is waiting for you every day. Complete it for extra RP.");
            case Events.GameFeature.HostageMission:
                return Strings.GetString("Hostages are held in these missions. Neutralize the enemies without losing a hostage.");
            case Events.GameFeature.OnslaughtMission:
                return Strings.GetString("Enemies attack from every side in onslaught missions. Hold your position.");
            default:
                return Strings.GetString("Survive until the timer runs out. Captured informants cut down the time to survive.");
        }
    }
}
