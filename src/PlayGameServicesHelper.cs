using UnityEngine;
#if UNITY_ANDROID
using Zenmetor.Plugins.ASocial;
#endif

public class PlayGameServicesHelper
{
    public static void SignIn()
    {
        if(AJavaTools.Properties.IsBuildAmazon() == false)
        {
#if UNITY_ANDROID
        PlayGameServices.SignIn();
#endif
        }
    }

    public static void SignOut()
    {
        if(AJavaTools.Properties.IsBuildAmazon() == false)
        {
#if UNITY_ANDROID
        PlayGameServices.SignOut();
#endif
        }
    }

    public static bool isSignedIn
    {
        get 
        { 
#if UNITY_ANDROID
            if(AJavaTools.Properties.IsBuildAmazon())
                return Amazon.IsSignedIn();
            else
                return PlayGameServices.IsSignedIn; 
#else
            return false; 
#endif
        }
    }

    public static void UpdateLeaderboardScore(string leaderboardId, int score)
    {
#if UNITY_ANDROID
        if(AJavaTools.Properties.IsBuildAmazon())
            Amazon.SubmitScore(leaderboardId, score);
        else
            PlayGameServices.SubmitScore(leaderboardId, score);
#endif
    }

    public static void ShowLeaderboards()
    {
#if UNITY_ANDROID
        if(AJavaTools.Properties.IsBuildAmazon())
            Amazon.ShowLeaderBoards();
        else
            PlayGameServices.ShowLeaderboards();
#endif
    }

    public static void UpdateAchievementProgress(string achievementId, float progress)
    {
#if UNITY_ANDROID
        if(AJavaTools.Properties.IsBuildAmazon())
            Amazon.UpdateProgress(achievementId, progress);
        else
            PlayGameServices.UpdateProgress(achievementId, progress);
#endif
    }

    public static void ShowAchievements()
    {
#if UNITY_ANDROID
        if(AJavaTools.Properties.IsBuildAmazon())
            Amazon.ShowAchievements();
        else
            PlayGameServices.ShowAchievements();
#endif
    }
    public static bool isPGSSupported {
        get {
            return AJavaTools.Properties.IsBuildGoogle() || AJavaTools.Properties.IsBuildTStore();
        }
    }


}
