/*
 * Drives the second how-to-play mission as a chain of tutorial steps. Each step is a
 * TutorialScript subclass that works in Start, Update or an event handler and then calls Next<T>()
 * with the following step. After two kills the chain teaches the drone strike, or skips it when
 * the player holds no drones. It then stages a simulation-overload sequence, makes the player scan
 * for and hit the Chicken character's weak spot, and ends with two chained popups that finish the
 * tutorial. Each event subscription here is paired with an onDestroyDelegate removal, and each
 * RunBulletTime with a later StopBulletTime.
 */
using UnityEngine;

public class TutorialScript_HowToPlayPart2_HowToUseDroneStrikePart0 : TutorialScript
{
    /// <summary>
    /// Counts every kill reported by Singleton.events.onKill while this step runs; neither the
    /// killer nor the victim is checked.
    /// </summary>
    int _numEnemiesNeutralized;

    void Start()
    {
        // Hides drone, repair, scan and point-shooting while leaving pause, both cover changes and
        // both touch zones usable, so only basic fighting is possible in this step.
        Singleton.nui.hud.isDroneButtonVisible = false;
        Singleton.nui.hud.isRepairButtonVisible = false;
        Singleton.nui.hud.isScanButtonVisible = false;
        Singleton.nui.hud.isPointShootingButtonVisible = false;
        Singleton.nui.hud.isPauseButtonVisible = true;
        Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
        Singleton.nui.hud.isChangeCoverRightButtonVisible = true;
        Singleton.nui.hud.hudTouch.isLeftZoneEnabled = true;
        Singleton.nui.hud.hudTouch.isRightZoneEnabled = true;
        HideTips();
        
        Scene.Player.minHealthPercent = 0.1f;
        
        // Removal goes through onDestroyDelegate; the Singleton.Exists check avoids touching
        // Singleton.events once the singleton no longer exists.
        Singleton.events.onKill += OnKill;
        onDestroyDelegate += () => {
            if (Singleton.Exists())
            {
                Singleton.events.onKill -= OnKill;
            }
        };
        
        Tutorial.playerCanShoot = true;
    }

    void OnKill(Character killer, Character victim, DamageInfo damageInfo)
    {
        _numEnemiesNeutralized++;
        // Example: the first kill makes the count 1 and nothing happens; the second makes it 2 and
        // advances with Init(3, true).
        if (_numEnemiesNeutralized >= 2)
        {
            Next<TutorialScript_HowToPlayPart2_HowToUseDroneStrikePart1>().Init(3, true);
        }
    }
}


/// <summary>
/// Adds no code of its own; all behaviour comes from TutorialScript_Base_WaitForEnemyTakeCover,
/// parameterised with Part2 as its step type.
/// </summary>
public class TutorialScript_HowToPlayPart2_HowToUseDroneStrikePart1 : 
    TutorialScript_Base_WaitForEnemyTakeCover<TutorialScript_HowToPlayPart2_HowToUseDroneStrikePart2>
{
}


public class TutorialScript_HowToPlayPart2_HowToUseDroneStrikePart2 : TutorialScript
{
    /// <summary>
    /// Decides in its first Update whether the drone lesson can run. With at least one
    /// DroneConsumable the player goes to Part3; otherwise the full combat HUD is restored and the
    /// chain jumps straight to ED209ErrorPart1.
    /// </summary>
    void Update()
    {
        int dronesCount = 0;
        // GetConsumable can give null when the player holds none, so the count stays 0 and the
        // skip branch is taken.
        if (Scene.Player.consumables.GetConsumable<DroneConsumable>() != null)
        {
            dronesCount = Scene.Player.consumables.GetConsumable<DroneConsumable>().count;
        }
        
        if (dronesCount > 0)
        {
            Next<TutorialScript_HowToPlayPart2_HowToUseDroneStrikePart3>();
        }
        else
        {
            Singleton.nui.hud.isDroneButtonVisible = true;
            Singleton.nui.hud.isRepairButtonVisible = false;
            Singleton.nui.hud.isScanButtonVisible = false;
            Singleton.nui.hud.isPointShootingButtonVisible = true;
            Singleton.nui.hud.isPauseButtonVisible = true;
            Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
            Singleton.nui.hud.isChangeCoverRightButtonVisible = true;
            Singleton.nui.hud.hudTouch.isLeftZoneEnabled = true;
            Singleton.nui.hud.hudTouch.isRightZoneEnabled = true;
            Next<TutorialScript_HowToPlayPart2_ED209ErrorPart1>();
        }
    }
}


public class TutorialScript_HowToPlayPart2_HowToUseDroneStrikePart3 : TutorialScript
{
    void Start()
    {
        // Only the drone button stays visible and both touch zones are disabled, leaving the drone
        // as the one control on offer while the tip points at it.
        Singleton.nui.hud.isDroneButtonVisible = true;
        Singleton.nui.hud.isRepairButtonVisible = false;
        Singleton.nui.hud.isScanButtonVisible = false;
        Singleton.nui.hud.isPointShootingButtonVisible = false;
        Singleton.nui.hud.isPauseButtonVisible = false;
        Singleton.nui.hud.isChangeCoverLeftButtonVisible = false;
        Singleton.nui.hud.isChangeCoverRightButtonVisible = false;
        Singleton.nui.hud.hudTouch.isLeftZoneEnabled = false;
        Singleton.nui.hud.hudTouch.isRightZoneEnabled = false;
        Singleton.tutorial.tip.SetTarget(Zenmetor.Localization.Strings.GetString(
            "Your lack of skill seems to land you into a lot of trouble Tin Man! Use my DRONES to take out multiple targets quickly."),
            Singleton.nui.hud.droneButton.transform, TutorialTip.Side.Left, 0.0f, 1200, 60 , Tutorial.Speakers.Maddox);

        Singleton.events.onConsumed += OnConsumed;
        onDestroyDelegate += () => {
            if (Singleton.Exists())
            {
                Singleton.events.onConsumed -= OnConsumed;
            }
        };

        // Bullet time started here is stopped in OnConsumed once the player uses a drone.
        Singleton.timeControl.RunBulletTime(3600.0f, 0.01f, 0.5f, 0.5f);
    }

    void OnConsumed(Character character, Consumable consumable)
    {
        // Only a DroneConsumable used by the player counts; anything else leaves the step waiting
        // in bullet time.
        if (character is Player && consumable is DroneConsumable)
        {
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission2DronesUsed);
            Singleton.timeControl.StopBulletTime();
            // Restores the controls hidden in Start; the drone button was already visible and is
            // left as it is.
            Singleton.nui.hud.isRepairButtonVisible = false;
            Singleton.nui.hud.isScanButtonVisible = false;
            Singleton.nui.hud.isPointShootingButtonVisible = true;
            Singleton.nui.hud.isPauseButtonVisible = true;
            Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
            Singleton.nui.hud.isChangeCoverRightButtonVisible = true;
            Singleton.nui.hud.hudTouch.isLeftZoneEnabled = true;
            Singleton.nui.hud.hudTouch.isRightZoneEnabled = true;
            HideTips();
            Singleton.tutorial.tip.Hide();
            Next<TutorialScript_HowToPlayPart2_ED209ErrorPart1>();
        }
    }
}


public class TutorialScript_HowToPlayPart2_ED209ErrorPart1 : TutorialScript
{
    /// <summary>
    /// Set by the onTaskCompleted handler. It can turn true before the Chicken is found and is
    /// acted on once the Chicken exists.
    /// </summary>
    bool _taskWasChanged;

    /// <summary>
    /// Unity's boolean test on this field also turns false if the Chicken object is destroyed,
    /// which makes Update search again.
    /// </summary>
    Chicken _chicken = null;

    void Awake()
    {
    }

    void Start()
    {
        Singleton.events.onTaskCompleted += OnTaskChanged;
        onDestroyDelegate += () => 
        {
            if (Singleton.Exists()) 
            {
                Singleton.events.onTaskCompleted -= OnTaskChanged;
            }
        };
    }

    void Update()
    {
        if (!_chicken)
        {
            // Scans the character list only when Util.DoRarelyReal with key WaitForChicken and
            // 0.25 allows it.
            if (Util.DoRarelyReal(this, "WaitForChicken", 0.25f))
            {
                foreach (var character in Scene.CharsAll)
                {
                    if (character is Chicken)
                    {
                        _chicken = character as Chicken;
                        // Invulnerable from the moment it is found; ED209ErrorPart5 clears this
                        // only after the player starts a scan.
                        _chicken.isInvulnerable = true;
                        break;
                    }
                }
            }
        }
        else
        {
            if (_taskWasChanged)
            {
                HideTips();
                Singleton.tutorial.tip.Hide();
                Next<TutorialScript_HowToPlayPart2_ED209ErrorPart2>();
            }
        }
    }

    /// <summary>
    /// Any completed task sets the flag; the task argument is not inspected.
    /// </summary>
    void OnTaskChanged(Task task)
    {
        _taskWasChanged = true;
    }
}


public class TutorialScript_HowToPlayPart2_ED209ErrorPart2 : TutorialScript
{
    const float ScriptDuration = 2.5f;

    GameObject _tutorialText;

    /// <summary>
    /// Measured in real time rather than game time, while bullet time runs for this whole step.
    /// </summary>
    StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);

    /// <summary>
    /// Strength of the overload color correction; Update eases it toward 1 and then back to 0.
    /// </summary>
    float _overloadedCCFactor = 0.0f;

    void Awake()
    {
    }

    void Start()
    {
        Singleton.timeControl.RunBulletTime(3600.0f, 0.01f, 0.5f, 0.5f);
        
        // The TutorialText instance is parented to the UI camera, and this step owns it: Update
        // destroys it when the timer expires.
        _tutorialText = UnityEngine.Object.Instantiate(Resources.Load("TutorialText") as GameObject) as GameObject;
        Util.SetParentAndReset(_tutorialText.transform, Singleton.nui.uiCamera.transform);
        // The [FF0000] prefix is an NGUI color tag that shows the warning in red; only the text
        // after it is localized.
        _tutorialText.GetComponentInChildren<UILabel>().text = "[FF0000]" + Zenmetor.Localization.Strings.GetString("WARNING! SIMULATION OVERLOAD!");

        _scriptTimer.Start();
        
        Scene.PostEffects.PlayAberration(ScriptDuration);

        GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission2ED209Error);
    }

    void Update()
    {
        if (Util.DoRarelyReal(this, "rare_noise", 0.5f))
        {
            Scene.PostEffects.PlayNoise(0.2f);
        }

        // On expiry the factor is forced to 0, so the easing below leaves no partial tint behind.
        if (_scriptTimer.time >= ScriptDuration)
        {
            Scene.PostEffects.SetOverloadedColorCorrectionFactor(0.0f);

            Object.Destroy(_tutorialText);

            Singleton.timeControl.StopBulletTime();
            HideTips();
            
            Next<TutorialScript_HowToPlayPart2_ED209ErrorPart3a>();
        }
        else
        {
            // Moves at most 1.0 per real second: toward 1 while the timer is under
            // MinTutorialScriptDuration, toward 0 after that. At 0.02 s per frame the factor rises
            // by 0.02 a frame and reaches 1 after 50 frames.
            _overloadedCCFactor = Mathf.MoveTowards(_overloadedCCFactor, _scriptTimer.time < MinTutorialScriptDuration ? 1.0f : 0.0f, 1.0f * TimeControl.realTimeDelta);
            Scene.PostEffects.SetOverloadedColorCorrectionFactor(_overloadedCCFactor);
        }
    }
}


public class TutorialScript_HowToPlayPart2_ED209ErrorPart3a : TutorialScript_ShowUnblockingMessage
{
    protected override void Start()
    {
        // Message text, speaker and the 3.0 value are set by Init before base.Start runs; the step
        // advances only from OnTimeout.
        Init(3.0f, Zenmetor.Localization.Strings.GetString("ED-209 has entered the simulation! Hold it off while I try to shut it down."), Tutorial.Speakers.Kim);
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void OnTimeout()
    {
        Singleton.tutorial.tip.Hide();
        Next<TutorialScript_HowToPlayPart2_ED209ErrorPart3b>();
    }
}


public class TutorialScript_HowToPlayPart2_ED209ErrorPart3b : TutorialScript_ShowUnblockingMessage
{
    protected override void Start()
    {
        // Same pattern as Part3a, with Maddox as speaker; OnTimeout moves on to Part4.
        Init(3.0f, Zenmetor.Localization.Strings.GetString("I don't think you stand a chance, Tin Man. This is gonna hurt..."), Tutorial.Speakers.Maddox);
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void OnTimeout()
    {
        Singleton.tutorial.tip.Hide();
        Next<TutorialScript_HowToPlayPart2_ED209ErrorPart4>();
    }
}


public class TutorialScript_HowToPlayPart2_ED209ErrorPart4 : TutorialScript
{
    Chicken _chicken = null;

    void Awake()
    {
    }

    void Start()
    {
        // Looks up the Chicken once. If none exists yet, _chicken stays null and Update never
        // advances.
        foreach (var character in Scene.CharsAll)
        {
            if (character is Chicken)
            {
                _chicken = character as Chicken;
                break;
            }
        }
    }

    void Update()
    {
        // Advances only once the Chicken fires its machine gun.
        if (_chicken && _chicken.IsShootingWithMachinegun())
        {
            Next<TutorialScript_HowToPlayPart2_ED209ErrorPart5>();
        }
    }
}


public class TutorialScript_HowToPlayPart2_ED209ErrorPart5 : TutorialScript
{
    /// <summary>
    /// Counted from the moment scanning starts, and the test uses &gt;, so 16 hits are needed. With
    /// a baseline of 4, GetWeakSpotHits() must reach 20.
    /// </summary>
    const int TargetWeakSpotHits = 15;

    Chicken _chicken = null;

    int _initialWeakSpotHits;
    bool _weakSpotHighlighted = false;

    /// <summary>
    /// True from Start until the first frame a scan is running, so StopBulletTime is called just
    /// once.
    /// </summary>
    bool _isBulletTimeActive = false;

    void Awake()
    {
        // Awake reveals the scan button and points the tip at it before Start begins bullet time.
        Singleton.nui.hud.isScanButtonVisible = true;

        Singleton.tutorial.tip.SetTarget(Zenmetor.Localization.Strings.GetString("Try SCAN! Maybe you can find a weak spot!"),
            Singleton.nui.hud.scanButton.transform, TutorialTip.Side.Top, 0.0f, 0,  60 , Tutorial.Speakers.Kim);
        
        foreach (var character in Scene.CharsAll)
        {
            if (character is Chicken)
            {
                _chicken = character as Chicken;
                break;
            }
        }
    }

    void Start()
    {
        Singleton.timeControl.RunBulletTime(3600.0f, 0.01f, 0.5f, 0.5f);
        _isBulletTimeActive = true;
    }

    void Update()
    {
        if (_isBulletTimeActive && Singleton.nui.hud.hudScan.isRunning)
        {
            _isBulletTimeActive = false;
            Singleton.timeControl.StopBulletTime();
        }

        
        if (_chicken)
        {
            if (!_chicken.isInvulnerable && !_weakSpotHighlighted && _chicken.GetWeakSpot())
            {
                _weakSpotHighlighted = true;
            }
            
            // Invulnerability from ED209ErrorPart1 still holds here. A running scan lifts it and
            // snapshots the hit count, so hits made before scanning do not count.
            if (_chicken.isInvulnerable)
            {
                if (Singleton.nui.hud.hudScan.isRunning)
                {
                    GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission2ScanMode);
                    _chicken.isInvulnerable = false;
                    _initialWeakSpotHits = _chicken.GetWeakSpotHits();
                    Singleton.tutorial.tip.Hide();
                }
            }
            else
            {
                // Either enough weak-spot hits or health below half of healthTotal ends the fight;
                // with healthTotal 1000, any health under 500 qualifies.
                if (_chicken.GetWeakSpotHits() - _initialWeakSpotHits > TargetWeakSpotHits || _chicken.health < 0.5f * _chicken.healthTotal)
                {
                    // Applies an infinite-damage ArmorPiercing hit at the weak spot's position,
                    // credited to Scene.Player; Part6 then polls until the Chicken is gone or not
                    // alive.
                    _chicken.OnDamage(
                        new HitInfo(float.PositiveInfinity, DamageInfo.Type.Bullet, WeaponData.AmmoType.ArmorPiercing, 
                            Scene.Player, Vector3.zero, 0, 0, 0, 0, 
                               _chicken.GetWeakSpot().transform.position, _chicken.GetWeakSpot().gameObject, 0));

                    Singleton.tutorial.tip.Hide();
                    Next<TutorialScript_HowToPlayPart2_ED209ErrorPart5a>();
                }
            }
        }
    }
}


public class TutorialScript_HowToPlayPart2_ED209ErrorPart5a : TutorialScript_ShowUnblockingMessage
{
    protected override void Start()
    {
        Init(3.0f, Zenmetor.Localization.Strings.GetString("Great job! Now I can disable him..."), Tutorial.Speakers.Kim);
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void OnTimeout()
    {
        Singleton.tutorial.tip.Hide();
        Next<TutorialScript_HowToPlayPart2_ED209ErrorPart6>();
    }
}


public class TutorialScript_HowToPlayPart2_ED209ErrorPart6 : TutorialScript
{
    void Update()
    {
        // Checks only when Util.DoRarely with key UPD and 0.25 allows it. Advances when no Chicken
        // is left in Scene.CharsAll or the one found is not alive.
        if (Util.DoRarely(this, "UPD",0.25f))
        {
            Character chicken = null;

            foreach (var c in Scene.CharsAll)
            {
                if (c is Chicken)
                {
                    chicken = c;
                    break;
                }
            }

            if (!chicken || (chicken && !chicken.IsAlive()))
            {
                Next<TutorialScript_HowToPlayPart2_ED209ErrorPart7>();
            }
        }
    }
}


public class TutorialScript_HowToPlayPart2_ED209ErrorPart7 : TutorialScript
{
    const float ScriptDuration = 2.5f;

    GameObject _tutorialText;

    StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);

    void Awake()
    {
    }

    void Start()
    {
        // destroy ED209
        foreach (var character in Scene.CharsAll)
        {
            if (character is Chicken)
            {
                // Damage of current health plus 1 always exceeds the remaining health; 120 health
                // gives a 121-point hit.
                character.OnDamage(new HitInfo(character.health + 1f, DamageInfo.Type.Bullet, WeaponData.AmmoType.Jacketed, 
                    Scene.Player, Vector3.zero, 0, 0, 0, 0, character.transform.position, character.gameObject, 0));
                break;
            }
        }

        Singleton.timeControl.RunBulletTime(3600.0f, 0.01f, 0.5f, 0.5f);
        _tutorialText = UnityEngine.Object.Instantiate(Resources.Load("TutorialText") as GameObject) as GameObject;
        Util.SetParentAndReset(_tutorialText.transform, Singleton.nui.uiCamera.transform);
        // [00FF00] is the NGUI tag for green, the counterpart of the red warning in
        // ED209ErrorPart2.
        _tutorialText.GetComponentInChildren<UILabel>().text = "[00FF00]" + Zenmetor.Localization.Strings.GetString("SIMULATION RESTORED!");

        Scene.PostEffects.PlayNoise(ScriptDuration);
        
        _scriptTimer.Start();

        GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.Mission2ED209Destroyed);
    }

    void Update()
    {
        // Same real-time 2.5 s pattern as ED209ErrorPart2: destroy the text, stop bullet time,
        // hide tips, then move to Part8.
        if (_scriptTimer.time >= ScriptDuration)
        {
            Object.Destroy(_tutorialText);

            Singleton.timeControl.StopBulletTime();
            HideTips();

            Next<TutorialScript_HowToPlayPart2_ED209ErrorPart8>();
        }
    }
}


public class TutorialScript_HowToPlayPart2_ED209ErrorPart8 : TutorialScript
{
    /// <summary>
    /// Counts down MinTutorialScriptDuration before the popups may open.
    /// </summary>
    GTCountdownTimer _delayTimer;
    
    bool _messageWasShown;

    void Start()
    {
        _delayTimer = new GTCountdownTimer(); 
        _delayTimer.Run(MinTutorialScriptDuration);
    }

    void Update()
    {
        if (_delayTimer.IsRunning())
        {
            return;
        }

        // Update keeps running after the popup opens; this flag stops it from opening another
        // popup every frame.
        if (_messageWasShown)
        {
            return;
        }
	    
        TutorialInfoPopup popup = TutorialInfoPopup.Open();
        // The first popup's callback opens the second. Only the second popup's callback calls
        // Finish and sends MissionCompleted, so completion needs both callbacks to run.
        popup.Init(Zenmetor.Localization.Strings.GetString("Lucky!"),
            Zenmetor.Localization.Strings.GetString("Just wait until you face the real thing. You're not even in the same league."),
            Zenmetor.Localization.Strings.GetString("NEXT"),
            Tutorial.Speakers.Maddox,
            () =>
            {
            TutorialInfoPopup popup2 = TutorialInfoPopup.Open();
            popup2.Init(Zenmetor.Localization.Strings.GetString("Phenomenal!"),
                Zenmetor.Localization.Strings.GetString("Don't listen to him. That disruption was just what I needed to regain control of the system. You're not even upgraded and you took out that grenade launcher!"),
                Zenmetor.Localization.Strings.GetString("NEXT"),
                Tutorial.Speakers.Kim,
                () =>
                {
                    Finish();
                    // Unity's SendMessage calls any method named MissionCompleted on the
                    // components of the Mission object's GameObject.
                    Scene.Mission.SendMessage("MissionCompleted");
                });
            });
        _messageWasShown = true;
    }
}
