/*
 * Static helpers around the Facebook plugin: logging in, opening a page, granting a one-time
 * hard-currency reward for the first login, and posting localized mission or level messages to the
 * wall. Login, Chat and the wall posts first check network reachability and do nothing when
 * offline. The reward depends on the persisted facebookLoggedInOnce flag in player stats, which
 * WasLoggedIn also reads.
 */
using UnityEngine;

public class FacebookManager
{
    public static bool WasLoggedIn()
    {
        return Singleton.playerInfo.stats.facebookLoggedInOnce;
    }

    public static void Login()
    {
        if (!CheckNetworkConnection())
        {
            return;
        }

        // A login is started only when no session exists, so calling this while already logged in
        // does nothing.
        if (!Zenmetor.Plugins.ASocial.Facebook.IsLoggedIn())
        {
            Zenmetor.Plugins.ASocial.Facebook.Login();
        }
    }

    public static void Chat()
    {
        if (!CheckNetworkConnection())
        {
            return;
        }

        if (Zenmetor.Plugins.ASocial.Facebook.IsLoggedIn())
        {
            Application.OpenURL(" http://facebook.com/gamestudio");
        }
    }

    public static int GetRewardAmountForFirstLogin()
    {
        return 11;
    }

    public static void CheckRewardForFirstLogin()
    {
        // While no session exists this returns without granting anything, so a later call can
        // still pay the reward once the login has completed.
        if (!Zenmetor.Plugins.ASocial.Facebook.IsLoggedIn())
            return;

        // The flag is set before the credit is made, so any later call stops here and the reward
        // is paid at most once per saved stats.
        if (Singleton.playerInfo.stats.facebookLoggedInOnce)
            return;

        //grant user hard currency once
        Singleton.playerInfo.stats.facebookLoggedInOnce = true;
        Singleton.playerInfo.stats.EarnMoney("hard", GetRewardAmountForFirstLogin(), "FacebookFirstLogin", "Reward", "CREDIT_FACEBOOK_AWARD");
    }
    public static bool PostMissionResultMessageToWall(int score, string mission)
    {
        // Both wall-post helpers use the same title and description keys and differ only in the
        // caption, whose placeholders the format call fills.
        return PostMessageToWall(
             Zenmetor.Localization.Strings.GetParticularString("Facebook", "Robocop"),
             Zenmetor.Localization.Strings.GetParticularStringFormat("Facebook", "Got  {0} score in {1}", score, mission),
                Zenmetor.Localization.Strings.GetParticularString("Facebook", "Sneak your way in, shoot your way out!"));
    }

    public static bool PostLevelUpMessageToWall(int level)
    {
        return PostMessageToWall(
             Zenmetor.Localization.Strings.GetParticularString("Facebook", "Robocop"),
             Zenmetor.Localization.Strings.GetParticularStringFormat("Facebook", "Completed a mission and reached Level {0}", level),
                Zenmetor.Localization.Strings.GetParticularString("Facebook", "Sneak your way in, shoot your way out!"));
    }
    private static bool ChallengeFriends(string request, string notification, string dataFirst, string dataSecond)
    {
        request = string.Format(request, dataFirst, dataSecond);
        notification = string.Format(notification, dataFirst, dataSecond);

        Zenmetor.Plugins.ASocial.Facebook.Request(
            new System.Collections.Generic.Dictionary<Zenmetor.Plugins.ASocial.Facebook.AppRequestType, string> {
                    { Zenmetor.Plugins.ASocial.Facebook.AppRequestType.RequestSent, request },
                });

        return Zenmetor.Plugins.ASocial.Facebook.IsLoggedIn();
    }

    private static bool PostMessageToWall(string name, string caption, string description)
    {
        if (!CheckNetworkConnection())
        {
            return false;
        }

        GameAnalytics.LogPostMessageToWall();

        Zenmetor.Plugins.ASocial.Facebook.Post(
            new System.Collections.Generic.Dictionary<Zenmetor.Plugins.ASocial.Facebook.FeedType, string> {
                        {Zenmetor.Plugins.ASocial.Facebook.FeedType.Name, name},
                        {Zenmetor.Plugins.ASocial.Facebook.FeedType.Caption, caption},
                        {Zenmetor.Plugins.ASocial.Facebook.FeedType.Description, description},
                        {Zenmetor.Plugins.ASocial.Facebook.FeedType.Picture, "http://cdn.gamestudio.example/plugins/test.png"},
						{Zenmetor.Plugins.ASocial.Facebook.FeedType.Link, "https://play.google.com/apps/details?id=com.zenmetor.robocop"}
                    }, true);

        // The result is the plugin's login state after the post call, not proof that the post was
        // delivered. False also comes back early when offline.
        return Zenmetor.Plugins.ASocial.Facebook.IsLoggedIn();
    }

    private static bool CheckNetworkConnection()
    {
        // Any reachability other than NotReachable, such as a carrier or local network, counts as
        // connected.
        bool available = App.Instance.GetNetworkReachability() != NetworkReachability.NotReachable;

        if (!available)
            return false;

        return true;
    }
}
