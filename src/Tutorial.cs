using System;
using System.Linq;
using UnityEngine;
using Zenmetor.Localization;

// The first-time tutorial. It is a chain of parts played in order: a part in a mission, a part in the menus, and so
// on, then CompleteTutorial. Each part runs its tutorial scripts, starting from the first one; a script hands over to
// the next with TutorialScript.Next. A mission part starts when a game level has started with a mission of its class
// (the menu part before it leads the player there) and is over when that mission is completed; a menu part starts
// when the Home level has started and is over when its last script has finished. The name of the current part is kept
// in the player's stats, so a restarted game goes on from there.
public class Tutorial : MonoBehaviour
{
    public const string FinalStateName = "CompleteTutorial";

    public enum Speakers
    {
        Kim,
        Maddox,
    }

    // steps reported to the analytics, in the order they are played
    public enum Step
    {
        Mission1FirstTimeAiming,
        Mission1FirstTimeShooting,
        Mission1FocusMode,
        Menu1LevelUpReceived,
        Menu1InvestmentReceived,
        Menu1MissionSelected,
        Mission2DronesUsed,
        Mission2ED209Error,
        Mission2ScanMode,
        Mission2ED209Destroyed,
        Menu2WeaponUpgraded,
        Menu2MissionSelected,
        Mission3SniperAppeared,
        Mission3CoverChanged,
        Completed,
    }

    // what the running scripts allow the game to do
    public static bool playerCanShoot = true;
    public static bool aimingTipEnabled = true;
    public static bool pointShootingBulletCameraEnabled = false;
    public static bool missionStartingShowIsPaused = false;

    // called once the tutorial is finished
    public static Action OnFinsh;

    public class TutorialState : State
    {
        // the script a part starts with
        public virtual Type FirstScript() { return null; }

        // the class of the mission a mission part is played in; null for a part played in the menus
        public virtual string MissionClass() { return null; }

        public bool IsMissionPart() { return MissionClass() != null; }
    }

    class HowToPlay : TutorialState
    {
        public override Type FirstScript() { return typeof(TutorialScript_HowToPlay_Welcome); }
        public override string MissionClass() { return "escalation"; }
    }

    class HowToUseMenu : TutorialState
    {
        public override Type FirstScript() { return typeof(TutorialScript_HowToUseMenu_LevelUpPart1); }
    }

    class HowToPlayPart2 : TutorialState
    {
        public override Type FirstScript() { return typeof(TutorialScript_HowToPlayPart2_HowToUseDroneStrikePart0); }
        public override string MissionClass() { return "escalation"; }
    }

    class HowToUseMenuPart2 : TutorialState
    {
        public override Type FirstScript() { return typeof(TutorialScript_HowToUseMenuPart2_UpgradeWeaponPart1); }
    }

    class HowToPlayPart3 : TutorialState
    {
        public override Type FirstScript() { return typeof(TutorialScript_HowToPlayPart3_HowToAvoidSnipersPart0); }
        public override string MissionClass() { return "story"; }
    }

    class HowToUseMenuPart3 : TutorialState
    {
        public override Type FirstScript() { return typeof(TutorialScript_HowToUseMenuPart3_Congratulations); }
    }

    class CompleteTutorial : TutorialState
    {
    }

    private static Tutorial _instance;

    private StateMachine<TutorialState> _states;
    private TutorialTip _tip;
    private GameObject _scriptsHost;

    public static bool IsRunning()
    {
        return _instance != null && _instance._states != null && _instance.state.name != FinalStateName;
    }

    public static string GetSpeakerName(Speakers speaker)
    {
        return speaker == Speakers.Kim ? Strings.GetString("Jae Kim") : Strings.GetString("Jae Mattox");
    }

    public State state
    {
        get { return _states.current; }
    }

    // the tip bubble the scripts point at things with (made when first asked for: the interface comes after the tutorial)
    public TutorialTip tip
    {
        get
        {
            if (_tip == null)
            {
                _tip = TutorialTip.Create();
                _tip.Hide();
            }
            return _tip;
        }
    }

    public void Init()
    {
        _instance = this;

        TutorialState[] parts = new TutorialState[]
        {
            new HowToPlay(),
            new HowToUseMenu(),
            new HowToPlayPart2(),
            new HowToUseMenuPart2(),
            new HowToPlayPart3(),
            new HowToUseMenuPart3(),
        };

        string saved = Singleton.playerInfo.stats.tutorialState;
        int first = Array.FindIndex(parts, p => p.name == saved);
        if (saved == FinalStateName)
        {
            first = parts.Length;
        }
        else if (first < 0)
        {
            first = 0;
        }

        _states = new StateMachine<TutorialState>(new CompleteTutorial(), OnEnter, s => {}, OnLeave, null, parts.Skip(first).ToArray());

        Singleton.loader.onLevelLoaded += OnLevelLoaded;
        Singleton.loader.onLevelStarted += OnLevelStarted;
        Singleton.events.onMissionFinished += OnMissionFinished;
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
        if (Singleton.Exists())
        {
            Singleton.loader.onLevelLoaded -= OnLevelLoaded;
            Singleton.loader.onLevelStarted -= OnLevelStarted;
            Singleton.events.onMissionFinished -= OnMissionFinished;
        }
    }

    void OnEnter(TutorialState part)
    {
        Singleton.playerInfo.stats.tutorialState = part.name;
    }

    void OnLeave(TutorialState part)
    {
        StopScripts();
    }

    // skips what is left of the tutorial
    public void Finish()
    {
        if (!IsRunning())
        {
            return;
        }

        _states.Change(new CompleteTutorial());
        ResetPermissions();
        if (_tip != null)
        {
            _tip.Hide();
        }
        Singleton.playerInfo.Save();

        GameAnalytics.LogTutorialStepCompleted(Step.Completed);

        if (OnFinsh != null)
        {
            OnFinsh();
        }
    }

    void Update()
    {
        if (IsMenuPartOver())
        {
            _states.Done();
            Singleton.playerInfo.Save();
        }
    }

    // a menu part is over when its last script has finished (the scripts outlive a level change so that this is
    // known when the last one finishes as the player leaves the menus)
    bool IsMenuPartOver()
    {
        return IsRunning() && _scriptsHost != null && !((TutorialState)state).IsMissionPart()
            && _scriptsHost.GetComponent<TutorialScript>() == null;
    }

    // the scripts of a part belong to the level they were started in
    void OnLevelLoaded(string level)
    {
        if (IsMenuPartOver())
        {
            _states.Done();
            Singleton.playerInfo.Save();
        }
        StopScripts();
    }

    void OnLevelStarted(string level)
    {
        if (!IsRunning())
        {
            return;
        }

        var part = (TutorialState)state;
        if (part.IsMissionPart())
        {
            if (Loader.IsGameScene(level) && Scene.Exists() && Scene.Mission && Scene.Player
                && Scene.Mission.mission != null && Scene.Mission.mission.@class == part.MissionClass())
            {
                RunScripts(part);
            }
        }
        else if (level == "Home")
        {
            RunScripts(part);
        }
    }

    // the scripts of a mission part end with its mission; the part is done when the mission is completed
    void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        var part = (TutorialState)state;
        if (!IsRunning() || !part.IsMissionPart() || mission.@class != part.MissionClass())
        {
            return;
        }

        if (Mission.IsSuccess(reason))
        {
            _states.Done();
            Singleton.playerInfo.Save();
        }
        else
        {
            StopScripts();
        }
    }

    void RunScripts(TutorialState part)
    {
        StopScripts();
        ResetPermissions();

        _scriptsHost = new GameObject("TutorialScripts");
        DontDestroyOnLoad(_scriptsHost);
        _scriptsHost.AddComponent(part.FirstScript());
    }

    void StopScripts()
    {
        if (_scriptsHost != null)
        {
            Destroy(_scriptsHost);
            _scriptsHost = null;
        }
        if (_tip != null)
        {
            _tip.Hide();
        }
    }

    static void ResetPermissions()
    {
        playerCanShoot = true;
        aimingTipEnabled = true;
        pointShootingBulletCameraEnabled = false;
        missionStartingShowIsPaused = false;
    }
}
