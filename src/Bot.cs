/*
 * Runs an enemy's combat AI on top of Human's character states (CoveredIn, CoveredOut, Moving,
 * Stunned and the like) by driving a second state machine of tactical statuses. Init equips a
 * weapon, sets animator layers and starts the status machine at ChangingCover. When a Covered
 * status is entered, OnEnterStatus either moves to another cover or, with Scene.Hive's permission,
 * plans the chain BeforeShoot, PreShoot, Shoot, PostShoot, AfterShoot, Covered. OnUpdateStatus
 * then steers aim and fire flags each frame and calls Done when a phase's progress reaches 1 and
 * the character state fits. The _will flags, aimPoint, aimSaved, attentionEffect and coverRuined
 * carry state between these callbacks.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;

public class Bot : Human {
    
    /// <summary>
    /// Holds the tactical statuses; status is a shortcut to the current one, so it can only be read
    /// after Init has built the machine.
    /// </summary>
    protected StateMachine<Status> statuses { get; private set; }
    protected Status status { get { return statuses.current; } }

    /// <summary>
    /// True while the rocket beacon exists: it is created when a rocket attack is planned and
    /// destroyed in CreateRockets, so it also marks rocket mode for the sniper-style aiming checks.
    /// </summary>
    public bool IsShootingRocket() {
        return attentionEffect != null;
    }

    /// <summary>
    /// PostShoot starts CoverIn once this many seconds remain, and IsLaserActive treats this
    /// opening span of Shoot as still aiming.
    /// </summary>
    private const float coverInDuration = 0.2f;
    
    /// <summary>
    /// Set when a sniper or rocket bot records the target's position while the target is in cover;
    /// cleared each time PreShoot is entered.
    /// </summary>
    private bool aimSaved = false;
    
    /// <summary>
    /// Snapshot of where the target was while in cover; when set, shots aim at the midpoint between
    /// it and the live aim point.
    /// </summary>
    private Vector3? aimPoint = null;
    
    /// <summary>
    /// Weapon choice: a precached weapon is used if one exists; otherwise one key is drawn by
    /// weight from data.weapons and matched first by weapon id, then by type name at tier 0, then
    /// against every weapon. For example a drawn "rifle" with no id match takes tier-0 weapons
    /// whose type string is "rifle".
    /// </summary>
    public override void Init(Hive.EnemyInfo newEnemyInfo) {
        base.Init(newEnemyInfo);
        LogTo("Char.Bot");
        _limbs = GetComponentsInChildren<Rigidbody>();
        
        // No weapon is given when the weapons string is empty.
        if (data.weapons != string.Empty) {
		    WeaponData precachedWeapon = Scene.inst.TryGetPrecachedWeapon(data);
		    if (precachedWeapon != null) {
			    SurvivorMod.GiveStartWeapons(this, new string[] { precachedWeapon.name });
		    }
		    else {
                string weaponType = Util.RandomByWeights(Util.HumanListToDict(data.weapons)).ToLower();
                List<WeaponData> weaponDatas = Singleton.data.weapons.Values.Where(w => w.id.ToLower() == weaponType).ToList();
                if (!weaponDatas.Any()) {
                    // Try type with lowest tier
                    weaponDatas = Singleton.data.weapons.Values.Where(w => w.type.ToString().ToLower() == weaponType && w.tier == 0).ToList();
                }
                if (weaponDatas.Count == 0) {
                    weaponDatas = Singleton.data.weapons.Values.ToList();
                }
                WeaponData randomWeapon = Util.RandomFrom(weaponDatas);
        
                SurvivorMod.GiveStartWeapons(this, new string[] { randomWeapon.name });
		    }
        }

        // Heavy robots use layers 1 and 3, other robots 0 and 2, and humans 0 and 2.
        if (IsRobot()) {
            bool isHeavy = IsRobotHeavy();

            // values from the Animator Controller Robot state
            animatorHelper.baseLayerIndex = isHeavy ? 1 : 0;
            animatorHelper.secondLayerIndex = isHeavy ? 3 : 2;

            _isRotatedByAnimation = false;
        }
        else {
            // values from the Animator Controller Human state
            animatorHelper.baseLayerIndex = 0;
            animatorHelper.secondLayerIndex = 2;
        }

        // The machine starts at a ChangingCover with no cover, which OnEnterStatus fills in. The
        // last argument is empty when Scene.Hive is present and holds a single Waiting otherwise.
        statuses = new StateMachine<Status>(
            new ChangingCover(),
            OnEnterStatus,
            OnUpdateStatus,
            OnLeaveStatus,
            null,
            Scene.Hive ? new Status[0] : new Status[] { new Waiting() }
        );

        // Debug gizmo text: current status and distance to the player, plus plan and history when
        // the bot is selected.
        gizmoText += (Character c) => { return Util.ToStringShort(status); };
        gizmoText += (Character c) => { return string.Format("{0:0} m", Vector3.Distance(Center(), Scene.Player.Center())); };
        gizmoSelected += (Character c) => { return "s-plan: " + statuses.planStr; };
        gizmoSelected += (Character c) => { return "s-history: " + statuses.historyStr; };

        // Flares are lit at spawn and dimmed on dying; the handler captures this same array.
        var flares = transform.GetComponentsInChildren<LensFlare>();
        for (int i = 0; i < flares.Length; i++) 
            flares[i].brightness = 1.0f;
        
        this.onDying += (obj) => {
            for (int i = 0; i < flares.Length; i++) 
                flares[i].brightness = 0.0f;
        };
    }

    // Use this for initialization
    protected override void Start() {
        base.Start();
        if (IsInformant()) {
            // The scan prompt stays up with an unlimited duration until Scan clears it for
            // informants.
            SetStatusText(string.Format("[FFDA81]{0}", Zenmetor.Localization.Strings.GetString("SCAN")), float.MaxValue);
        }
    }

    /// <summary>
    /// Clears the fire flags; called when leaving any character state or status and for statuses
    /// that do no aiming.
    /// </summary>
    private void Reset() {
        wantToShoot = false;
        isShooting = false;
    }

    // Update is called once per frame
    protected override void Update() {
        // Status callbacks run before the base character update in the same frame.
        statuses.Update();
        base.Update();
    }

    /// <summary>
    /// Links character states to statuses: reaching CoveredIn during ChangingCover completes the
    /// move as Covered, a stun interrupts with Waiting, and dying switches to a bare Status that
    /// none of the status checks react to.
    /// </summary>
    protected override void OnEnter(CharState state)
    {
        if (state is CoveredIn && status is ChangingCover) {
            statuses.Change(new Covered());
        }

        if (state is Stunned) {
            statuses.Interrupt(new Waiting());
        }

        if (state is Dying) {
            statuses.Change(new Status());
        }

        base.OnEnter(state);
    }

    protected override void OnUpdate(CharState state) {
        base.OnUpdate(state);
    }

    protected override void OnLeave(CharState state) {
        Reset();

        base.OnLeave(state);        
    }

    /// <summary>
    /// Every branch except ChangingCover skips interrupted statuses, so resuming after an interrupt
    /// does not re-plan or re-trigger actions.
    /// </summary>
    void OnEnterStatus(Status status) {
        if (status is Covered && !status.interrupted) {
            // A non-zero duration marks a timed wait, like the Covered planned at the end of an
            // attack; only a zero-duration Covered makes a decision.
            bool stayInCover = status.duration != 0;

            // Moving is allowed only after a cooldown since the last ChangingCover ended (1 s for
            // robots, 5 s otherwise) and a recoverChance roll. For example a human who reached
            // cover at t=10 cannot move again at t=14. With "rage" the cover is demanded instead
            // of asked for.
            float changeCoverCooldown = IsRobot() ? 1f : 5f;
            if (!stayInCover && Time.time - statuses.xhistory.FirstOfType<ChangingCover, Status>().endTime > changeCoverCooldown &&
                Util.Chance(data.recoverChance)) {
                Cover cover = data.HasMod("rage") ? Scene.Hive.DemandCover(this, null) : Scene.Hive.AskForCover(this);
                if (cover) {
                    statuses.Change(new ChangingCover(cover));
                    return;
                }
            }

            // go to attack
            if (stayInCover) {
                // The extra Covered has no set duration, so entering it makes the attack decision.
                statuses.Plan(new Covered());
            }
            else {
            
                // A grenade needs the mod, a roll against its param 1 and a target that is not a
                // Drone; "rage" skips the Hive's permission.
                bool wantThrowGrenade = false;
                if (data.HasMod("grenade") &&
                    Util.Chance(data.GetParam<float>("grenade", 1, 100)) &&
                    !(Hive.GetTarget(this) is Drone)
                    ) {
                    wantThrowGrenade = data.HasMod("rage") || Scene.Hive.AskForThrowingGrenade(this);
                }
                
                bool wantShootRocket = false;
                if (data.HasMod("rocket") &&
                    Util.Chance(data.GetParam<float>("rocket", 1, 100))) {
                    wantShootRocket = Scene.Hive.AskForShootRocket(this);
                }
                    
                bool wantShoot = false;
                // Ordinary shooting is only requested when no grenade is wanted; snipers ask for
                // sniping permission instead.
                if (!wantThrowGrenade) {
                    wantShoot = data.HasMod("rage") || (IsSniper() ? Scene.Hive.AskForSnipering(this) : Scene.Hive.AskForShooting(this));
                }
                
                if (wantThrowGrenade || wantShoot || wantShootRocket) {
                    // Each phase length is randomized from the data's base time and its randomness
                    // value.
                    var beforeShoot =  new BeforeShoot { duration = Util.ApplyRandomness(data.tBeforeShoot, data.rBeforeShoot)};
                    var preShoot =     new PreShoot    { duration = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot)};
                    var shoot =        new Shoot       { duration = Util.ApplyRandomness(data.tShoot, data.rShoot)};
                    var postShoot =    new PostShoot   { duration = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot)};
                    var afterShoot =   new AfterShoot  { duration = Util.ApplyRandomness(data.tAfterShoot, data.rAfterShoot)};
                    var covered =      new Covered     { duration = Util.ApplyRandomness(data.tCovered, data.rCovered)};

                    if (wantShoot) {
                        shoot.shoot = true;
                    }

                    // The rocket branch wins over the grenade branch, because ShootRocket clears
                    // the grenade flag and sets shoot. Rocket params 2 to 4 replace the PreShoot,
                    // Shoot and PostShoot lengths when present, and the before and after phases
                    // take no time.
                    if (wantShootRocket) {
                        shoot.ShootRocket();
                        beforeShoot.duration = 0;
                        data.DoWithParam("rocket", 2, (float t) => preShoot.duration = t);
                        data.DoWithParam("rocket", 3, (float t) => shoot.duration = t);
                        data.DoWithParam("rocket", 4, (float t) => postShoot.duration = t);
                        afterShoot.duration = 0;

						// The beacon sits at the muzzle; its presence switches on the sniper-style
						// aim snapshot and Hive sniping calls.
						attentionEffect = Instantiate(Resources.Load("RocketBeaconFx")) as GameObject;
						attentionEffect.transform.parent = GetMuzzle(inventory.weapon);
						attentionEffect.transform.localPosition = Vector3.zero;
                    }
                    else if (wantThrowGrenade) {
                        shoot.ThrowGrenade();
                        beforeShoot.duration = 0;
                        // Grenade params 3 to 5 replace the PreShoot, Shoot and PostShoot lengths.
                        data.DoWithParam("grenade", 3, (float t) => preShoot.duration = t);
                        data.DoWithParam("grenade", 4, (float t) => shoot.duration = t);
                        data.DoWithParam("grenade", 5, (float t) => postShoot.duration = t);
                        afterShoot.duration = 0;
                    }

                    // Published through WillShoot and the other getters and cleared when
                    // AfterShoot is left.
                    _willShoot = shoot.shoot;
                    _willThrowGrenade = shoot.grenade;
                    _willShootRocket = shoot.rocket;

                    // The mission modifier scales PreShoot; for example a 2 s PreShoot with a
                    // modifier of 0.5 becomes 3 s.
                    preShoot.duration = (1 + Scene.Mission.PreShootTimeMod(IsSniper())) * preShoot.duration;
                    
                    // The plan order is the attack sequence; the closing Covered is timed, so the
                    // bot waits and then decides again.
                    statuses.Plan(beforeShoot);
				    statuses.Plan(preShoot);
				    statuses.Plan(shoot);
				    statuses.Plan(postShoot);
				    statuses.Plan(afterShoot);
                    statuses.Plan(covered);
                }
                else {
                    // Without permission the current Covered waits 0.5 s, and the untimed Covered
                    // after it asks again.
                    status.duration = 0.5f;
                    statuses.Plan(new Covered());
                }
            }
        }
        else if (status is ChangingCover && !status.interrupted) {
            var changingCover = status as ChangingCover;
            
            // On the first cover move after a spawn set to jump, the bot walks to jumpFrom, jumps
            // to jumpTo and then heads to the demanded cover; the assignment inside the call also
            // stores the cover on the status.
            var hasHistory = states.xhistory.Any();
            if (!hasHistory && enemyInfo != null && enemyInfo.spawn != null && enemyInfo.spawn.jump) {
                states.Change(
                    new Moving(enemyInfo.spawn.jumpFrom),
                    new Jumping(enemyInfo.spawn.jumpTo),
                    new MovingToCover(changingCover.cover = Scene.Hive.DemandCover(this, enemyInfo.firstCover))
                );
            }
            else {
                if (!changingCover.cover) {
                    // The firstCover hint is used once and then cleared.
                    changingCover.cover = Scene.Hive.DemandCover(this, enemyInfo.firstCover);
                    enemyInfo.firstCover = null;
                }

                // Each new move starts with the ruined flag cleared, so damage to the old cover
                // does not trigger another move.
                coverRuined = false;
                
                if (!changingCover.cover) {
                    // If the Hive gives no cover, the bot falls back to the cover of its current
                    // state, then to that of the first entry in its state history.
                    var cover = GetCoverAny() ?? GetCoverAny(states.xhistory.First());
                    changingCover.cover = cover;
                }    

                MoveToCover(changingCover.cover);
            }

            // Shooting while moving needs the mod, a roll against param 0 and the Hive's
            // permission.
            if (data.HasMod("shootonmove") && Util.Chance(data.GetParam<float>("shootonmove",0,100))) {
                bool wantShootOnMove = Scene.Hive.AskForShootOnMove(this);
                if (wantShootOnMove) {
                    changingCover.shootOnMove = true;
                }
            }
        }
        
        if (status is PreShoot && !status.interrupted) {
            // Steps out at a random spot and drops any old aim snapshot before aiming begins.
            GetCover().PickRandomPlaceOut();
            CoverOut();
            aimSaved = false;
            aimPoint = null;

            if (IsSniper() || attentionEffect != null) {
                // Snipers and rocket bots register with the Hive for the length of PreShoot;
                // OnLeaveStatus unregisters them.
                Scene.Hive.StartSnipering(this, status.duration);
			}
        }

        if (status is Shoot && _willThrowGrenade) {
            // hide weapon
            humanWeapon.ShowWeapon(false);
        }

        // Damage is planned once on entering Shoot or an armed ChangingCover.
        var changingCoverShoot = status is ChangingCover && (status as ChangingCover).shootOnMove;
        if ((status is Shoot) || changingCoverShoot) {
            if (!status.interrupted) {
                var requiredDamage = plannedDamage;
                float additionalDamage = 0;
                if (!IsSniper()) {
                    float time;

                    // Non-snipers plan dps times a time window built from base data times, not the
                    // randomized ones. The first attack covers 3 s plus BeforeShoot, scaled
                    // PreShoot and Shoot; later attacks cover a full cycle from PostShoot. For
                    // example dps 10 with times 1, 1 and 2 and a modifier of 0 gives 10 × 7 = 70
                    // on the first attack.
                    if (changingCoverShoot) {
                        time = IsRobot() ? EnemyOption.damageOnMoveTimeRobot : EnemyOption.damageOnMoveTime;
                    }
                    else {
                        bool firstShoot = statuses.xhistory.FirstOfType<Shoot, Status>() == null;
                        if (firstShoot)
                            time = 3f +
                                data.tBeforeShoot +
                                data.tPreShoot * (1 + Scene.Mission.PreShootTimeMod(IsSniper())) +
                                data.tShoot;
                        else
                            time = data.tPostShoot + 
                                data.tAfterShoot + 
                                data.tCovered + 
                                data.tBeforeShoot + 
                                data.tPreShoot * (1 + Scene.Mission.PreShootTimeMod(IsSniper())) + 
                                data.tShoot;
                    }

                    additionalDamage = data.dps * time;
                }
                else {
                    // Snipers plan a flat amount from param 0 of the "sniper" mod, with 100 passed
                    // as the default.
                    additionalDamage = data.GetParam<float>("sniper", 0, 100);
                }

                var postShootMod = true;
                
                float limit = 0;
                // For non-snipers the limit is the smaller of half plannedDamage and
                // requiredDamage, which holds the same value read earlier; plannedDamage 40 gives
                // a limit of 20.
                if (postShootMod && !IsSniper()) {
                    limit = Mathf.Min(plannedDamage * 0.5f, requiredDamage);
                }

                PlanShooting(additionalDamage, limit, inventory.weapon);
            }
        }
    }
    
    /// <summary>
    /// Spawns one rocket at the muzzle using the launcher's data.
    /// </summary>
    void CreateRockets() {
		const string rocketName = "RocketLauncher";
		LauncherData p = Singleton.data.weapons[rocketName] as LauncherData;
		
		Transform h = GetMuzzle(inventory.weapon);

        var projectile = Instantiate(Resources.Load(p.modelPath)) as GameObject;
        projectile.transform.position = h.position;
        Rocket rocket;

		// Aims at the midpoint of the snapshot and the current aim point. The target lambda
		// returns this fixed position, so the rocket does not follow later movement.
		Vector3 targetPos = aimPoint.HasValue ? (aimPoint.Value + ShootingTo()) / 2 : ShootingTo();
		projectile.transform.forward = targetPos - h.position;
        rocket = projectile.GetComponent<Rocket>();
        rocket.source = this;
        rocket.data = p;
        rocket.target = () => targetPos;
        rocket.damage = rocket.data.damage;
        if (data.HasMod("rocket")) {
            // Rocket mod param 0 sets the damage and falls back to the launcher's own damage.
            rocket.damage = data.GetParam<float>("rocket", 0, rocket.data.damage);
        }

        // Removing the beacon ends rocket mode, so IsShootingRocket turns false.
        if (attentionEffect != null) {
            Destroy(attentionEffect);
            attentionEffect = null;
        }
        
        Scene.EffectsManager.PlayCachedSound("ED209_missiles", h.position);
    }
    
    /// <summary>
    /// Runs every frame for the current status; the aiming and Done checks are skipped once the bot
    /// is dead.
    /// </summary>
    void OnUpdateStatus(Status status) {
        var target = Hive.GetTarget(this);
        if (IsAlive()) {
            // A ruined cover forces a new ChangingCover unless the bot has "steadfast", which just
            // clears the flag.
            if (status is Covered && coverRuined) {
                if (GetCoverAny() != null) {
                    var cover = GetCoverAny();
                    if (data.HasMod("steadfast")) {
                        coverRuined = false;
                    }
                    else {
                        statuses.Change(new ChangingCover());
                        return;
                    }
                }
            }

            if (status is Covered && state is CoveredIn && !IsReloading()) {
                // need reload
                if (
                     inventory.weapon.GetAmmoClipSize() > 0 &&
                     inventory.weapon.GetAmmoInClip() < inventory.weapon.GetAmmoClipSize() * 0.25f &&
                     Util.ChancePerTime(40,this,"reload",5)
                 ||
                     Util.ChancePerTime(70,this,"reload",10))
                    WantToReload();
            }
            
            // While the target stays in cover, snipers and rocket bots keep updating the snapshot
            // and mark it saved.
            if (status is PreShoot || status is Shoot) {
                if (IsSniper() || attentionEffect != null) {
                    if (target is Human && (target as Human).IsInCoverAny()) {
                        aimPoint = ShootingTo(target);
                        aimSaved = true;
                    }
                }
            }
            
            // Once a saved target leaves cover, PreShoot ends at once so the shot comes while the
            // target is exposed.
            if (status is PreShoot && state is CoveredOut) {
                if (IsSniper() || attentionEffect != null) {
                    if (aimSaved && target is Human && !(target as Human).IsInCoverAny()) {
                        status.duration = 0;
                    }
                }
            }
            
            if (status is PreShoot) {
                wantToShoot = true;
                isShooting = false;
                if (!IsSniper()) {
                    shootingTo = ShootingTo(target);
                }
                else {
                    // Sniper sway shrinks as PreShoot runs: its size is 2 × (1 − progress), so it
                    // is up to 1 unit at half progress and 0 at the end, and it is rotated to face
                    // the target.
                    var shift = (1 - status.progress) * 2 * (Quaternion.LookRotation(target.Center() - Center()) * new Vector3(Mathf.Sin(5 * Time.time / 0.75f + Mathf.PI / 2), Mathf.Cos(4 * Time.time / 0.75f)));
                    shootingTo = (aimPoint ?? ShootingTo(target)) + shift;
                }
            }
            else if (status is Shoot) {
                var shoot = status as Shoot;
                wantToShoot = true;
                if (shoot.shoot) {
                    // A rocket fires once, only after the bot is covered out.
                    if (shoot.rocket && !shoot.made && IsCoveredOut()) {
						CreateRockets();
						shoot.made = true;
                    } 
                    else if (!IsSniper()) {
                        isShooting = true;
                        shootingTo = ShootingTo(target);
                        shoot.made = true;
                        Debug.DrawLine(ShootingFrom(), shootingTo, Color.red);
                        // The additive penalty is 15 against a covered target behind
                        // destructibles, 10 against a moving target and 0 otherwise; the post
                        // factor is sqrt(1 − progress), so 0.75 progress gives 0.5.
                        SetAccuracy(
                            1, 
                            target is Human && (target as Human).IsCoveredIn() && (target as Human).GetCover().GetDestructibles().Any() ? 15 : target.IsMoving() ? 10 : 0, 
                            Mathf.Pow(Mathf.Max(0, 1 - status.progress), 0.5f));
                    }
                    else {
                        // A sniper fires one exact shot at 80% progress, or earlier if the target
                        // has moved more than 1 unit from the snapshot.
                        if (!shoot.made && (status.progress >= 0.8f || aimPoint.HasValue && Vector3.Distance(ShootingTo(target), aimPoint.Value) > 1f)) {
                            isShooting = true;
                            SetAccuracy(0, 0, 0);
                            shoot.made = true;
                        }

                        shootingTo = aimPoint.HasValue ? (aimPoint.Value + ShootingTo(target)) / 2 : ShootingTo(target);
                    }
                }
                else if (shoot.grenade && !shoot.made && IsCoveredOut()) {
                    // The grenade is thrown once, after the bot is covered out.
                    Throw();
                    shoot.made = true;
                }
            }
            else if (status is PostShoot) {
                // Aim is held until the bot starts covering in.
                wantToShoot = !(state is CoveringIn);
                isShooting = false;
                shootingTo = aimPoint.HasValue ? (aimPoint.Value + ShootingTo(target)) / 2 : ShootingTo(target); ;
            }
            else {
                Reset();
            }

            // hide (cover in)
            if (status is PostShoot && state is CoveredOut && status.timeLeft <= coverInDuration) {
                CoverIn();
            }

            // Each phase ends at progress 1 only when its state condition holds: Covered needs
            // CoveredIn and no reload, PreShoot needs CoveredOut, Shoot needs its action made and
            // no throw still running, PostShoot needs CoveredIn. Progress can run past 1 while
            // waiting.
            if (status is Covered && status.progress >= 1 && state is CoveredIn && !wantToReload && !IsReloading()) {
                statuses.Done();
            }
            else if (status is BeforeShoot && status.progress >= 1) {
                statuses.Done();
            }
            else if (status is PreShoot && status.progress >= 1 && state is CoveredOut) {
                statuses.Done();
            }
            else if (status is Shoot && status.progress >= 1 && (status as Shoot).made && !(upperState is Throwing)) {
                statuses.Done();
            }
            else if (status is PostShoot && status.progress >= 1 && state is CoveredIn) {
                statuses.Done();
            }
            else if (status is AfterShoot && status.progress >= 1) {
                statuses.Done();
            }
        }

        // Waiting ends as soon as the stun is over, alive or not.
        if (status is Waiting && !(state is Stunned)) {
            statuses.Done();
        }
        
        if (status is ChangingCover) {
            Debug.DrawLine(transform.position, (status as ChangingCover).cover.inside.position, Color.blue);
            
            var chCover = status as ChangingCover;
            // Shooting on the move turns the upper animator layer on.
            if (chCover.shootOnMove && state is Moving) {
                animatorHelper.secondLayerWeight = 1;

                // Robots only fire within the mission's robotShootingDistance of the new cover, or
                // 4 units without a mission, and then strafe, turning toward the target at up to
                // 30 degrees per second. Other bots may fire the whole way.
                float maxDistance = Scene.Mission != null && Scene.Mission.mission != null ? Scene.Mission.mission.robotShootingDistance : 4f;
                var arrivalCondition = Vector3.Distance(transform.position, chCover.cover.inside.position) < maxDistance;
               
                bool near = true;
                if (IsRobot()) {
                    near = arrivalCondition;
                    if (near) {
                        _isStrafe = true;
                        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(target.transform.position - transform.position), 30 * Time.deltaTime);
                    }
                }

                // Fire is wanted only when the target lies within 90 degrees of the horizontal
                // facing, and only goes off if IsTargetSuitable finds the line clear.
                var correctDirection = Vector3.Angle(transform.forward.ZeroY(), (ShootingTo(target) - ShootingFrom()).ZeroY()) < 90;
                
                wantToShoot = correctDirection && near;
                isShooting = wantToShoot && IsTargetSuitable(target);
                SetAccuracy(1, IsRobot() ? EnemyOption.shootOnMoveAccuracyPenaltyRobot : EnemyOption.shootOnMoveAccuracyPenalty, 1);
                shootingTo = ShootingTo(target);
            }
        }
    }

    void OnLeaveStatus(Status status) {
        Reset();

        // Shows the weapon that entering a grenade Shoot hid.
        if (status is Shoot && _willThrowGrenade) {
            // reshow weapon
            humanWeapon.ShowWeapon(true);
        }

        if (status is AfterShoot) {
            _willShoot = false;
            _willThrowGrenade = false;
            _willShootRocket = false;
        }

        if (status is PreShoot) {
            if (IsSniper() || attentionEffect != null) {
                Scene.Hive.StopSnipering(this);
            }
        }

        // If PostShoot ends while the bot is still out, it is sent back into cover.
        if (status is PostShoot && state is CoveredOut) {
            CoverIn();
        }
    }

    Vector3 ShootingFrom() {
        return Eyes();
    }

    /// <summary>
    /// Snipers aim at 0.7 of the target's height. Others aim at a point moved by a time-driven
    /// Util.PingPong factor: toward the destructible of a covered target, or up and down the
    /// target's body.
    /// </summary>
    Vector3 ShootingTo(Character target) {
        if (IsSniper()) {
            return target.PartialHeight(0.7f);
        }
        else {
            var destructible = (target is Human && (target as Human).IsCoveredIn()) ? (target as Human).GetCover().GetDestructibles().FirstOrDefault() : null;
            
            if (destructible) {
                Vector3 pos = target.Center();
                Vector3 des = destructible.center;
                des.y = pos.y;
                return pos + (destructible.center - pos) * Util.PingPong(Time.time, 6, 0, 1);
            }
            else {
                return target.PartialHeight(Util.PingPong(Time.time, 6, 0.5f, 0.85f));
            }
        }
    }

    /// <summary>
    /// Sphere-casts a 0.1-radius ray from the eyes to the aim point and stops at the first blocking
    /// hit, in the order the hits are returned. Cover blocks unless it is a destructible of some
    /// PlayerCover, other obstacles always block, and a character blocks unless it is this bot or
    /// the target.
    /// </summary>
    bool IsTargetSuitable(Character target) {
        bool suitable = true;
        Vector3? pointOfObstruction = null;
        
        var dir = ShootingTo(target) - ShootingFrom();
        var toRay = Physics.SphereCastAll(Eyes(), 0.1f, dir, dir.magnitude, Const.MaskObstacles | Const.MaskAllHitable);
        foreach (var hit in toRay) {
            var hitObj = hit.collider.gameObject;
            pointOfObstruction = hitObj.transform.position;
            if ((1 << hitObj.layer & Const.MaskCover) != 0) {
                var destructible = Util.FindComponentUpwards<Destructible>(hitObj);
                if (destructible == null) {
                    suitable = false;
                    break;
                }

                var covers = Scene.Mission.GetCovers(Mission.CoverFilter.All).Where(c => {
                    return c.GetDestructibles().Contains(destructible);
                }).ToList(); 
                if (!covers.Any(c => c is PlayerCover)) {
                    suitable = false;
                    break;
                }
            }
            else if ((1 << hitObj.layer & Const.MaskObstacles) != 0) {
                suitable = false;
                break;
            }
            else if ((1 << hitObj.layer & Const.MaskAllHitable) != 0) {
                var hitTarget = Util.FindComponentUpwards<Character>(hitObj);
                if (hitTarget.gameObject != gameObject && hitTarget.gameObject != target.gameObject) {
                    suitable = false;
                    pointOfObstruction = hitTarget.Center();
                    break;
                }
            }
        }

        // Debug lines: green for a clear line, yellow for a blocked one, and magenta marks the
        // last hit point.
        Debug.DrawLine(ShootingFrom(), ShootingTo(target), suitable ? Color.green : Color.yellow);
        if (pointOfObstruction.HasValue)
        {
            Debug.DrawLine(pointOfObstruction.Value, Util.ClosestPointOnSegment(pointOfObstruction.Value, ShootingFrom(), ShootingTo(target)), Color.magenta);
            Debug.DrawRay(pointOfObstruction.Value, Vector3.up, Color.magenta);
        }

        return suitable;
    }

    /// <summary>
    /// Applies the same accuracy settings to every weapon in the inventory, not only the held one.
    /// </summary>
    void SetAccuracy(float multiplier, float additive, float postMultiplier) {
        foreach (var w in inventory.weapons) {
            w.GetComponent<Weapon>().accuracyMod = multiplier;
            w.GetComponent<Weapon>().accuracyAdd = additive;
            w.GetComponent<Weapon>().accuracyPostMod = postMultiplier;
        }
    }

    /// <summary>
    /// In a cover that is not covered, the bot faces the target on the horizontal plane instead of
    /// using the cover's rotation.
    /// </summary>
    protected override Quaternion GetCoverRotation(Cover cover) {
        var target = Hive.GetTarget(this);
        return cover.IsCovered() ?
            base.GetCoverRotation(cover) :
            Quaternion.LookRotation((target.transform.position - transform.position).ZeroY());
    }

    /// <summary>
    /// A weak-spot hit makes an informant surrender with unchanged damage; others take the
    /// multiplier set in Scan. Both count the hit, play a sound and show a popup.
    /// </summary>
    protected override float ModifyDamage(float damage, DamageInfo info) {
        if (info is HitInfo) {
            var hitInfo = info as HitInfo;
            if (hitInfo.hitObject && IsWeakSpotHit(_weakSpot, hitInfo.hitPoint)) {
                if (IsInformant()) {
                    Surrender();
                }
                else {
                    damage *= _weakSpotDamageModifier;
                }
                _weakSpotHits++;
                Singleton.statistics.missionStatistics.weakSpotHits++;
                Scene.EffectsManager.PlayCachedSound("weak_spot", Vector3.zero);
                var status = GetComponent<CharacterStatus>();
                if (status) {
					status.ReportQuick(UIUtil.ToNGUIString(Color.red) + Zenmetor.Localization.Strings.GetString("Critical Hit!"));
                }
            }
        }
        return base.ModifyDamage(damage, info);
    }

    protected override void OnHurt() {
        base.OnHurt();
    }

    protected override void OnDying() {
        // A boss's death makes every other non-boss Bot in Scene.Enemies surrender.
        if (IsBoss()) {
            foreach (var h in Scene.Enemies) {
                if (h == this) {
                    continue;
                }

                if (!(h is Bot)) {
                    continue;
                }

                if (h.IsBoss()) {
                    continue;
                }

                h.Surrender();
            }
        }

        base.OnDying();
    }

    protected override bool CanBeStunned(DamageInfo info) {
        return base.CanBeStunned(info);
    }

    public override void WantToReload() {
        // Each reload first adds one clip's worth to the reserve ammo.
        inventory.weapon.AddTotalAmmo(inventory.weapon.GetAmmoClipSize());
        base.WantToReload();
    }
    
    /// <summary>
    /// Set when this bot's current cover is uncovered; OnUpdateStatus acts on it while the bot is
    /// Covered.
    /// </summary>
    bool coverRuined = false;
    
    public override void OnCoverWasChanged(Cover cover, Cover.Change change) {
        // Only changes to the cover of the bot's current cover state count; for any other cover
        // the base handler is not called.
        if (!(state is CoverAny) || (state as CoverAny).cover != cover)
            return;
        if (change == Cover.Change.Uncovered)
            coverRuined = true;
        base.OnCoverWasChanged(cover, change);
    }
    
    protected override void PostActuallyThrow(GameObject projectile) {
        var explosive = projectile.GetComponent<ExplosiveProjectile>();
        // Grenade param 0 sets the maximum damage and is added to the Hive's planned damage; param
        // 2 sets the delay. Each applies only when present.
        data.DoWithParam("grenade", 0, (float d) => {
            explosive.MaxDamage = d;
            Scene.Hive.plannedDamage += d; 
        });
        data.DoWithParam("grenade", 2, (float a) => {
            explosive.ActionDelay = a;
        });

        base.PostActuallyThrow(projectile);
    }
    
    // Rigidbody's
    private Rigidbody[] _limbs;
    /// <summary>
    /// Weak spot chosen by Scan, with its damage multiplier and hit count.
    /// </summary>
    private Rigidbody _weakSpot;
    private int _weakSpotHits;
    private float _weakSpotDamageModifier = 1;

    public bool IsInformant() {
        return enemyInfo.isInformant;
    }
    
    /// <summary>
    /// Invulnerable bots ignore scans completely. The first scan picks the weak spot: the right arm
    /// bone for informants, which also clears their prompt, or otherwise a random limb that is not
    /// a thigh or leg. There are at most _limbs.Length draws, so no spot may be found.
    /// </summary>
    public override void Scan(float damageModifier) {
        if (isInvulnerable) {
            return;
        }

        if (!IsScanned()) {
            Transform weakSpotTransform = null;
            if (IsInformant()) {
                weakSpotTransform = transform.FindChild("HIP_Bone/spine_Bone/chest_Bone/R_clavicle_Bone/R_shoulder_Bone/R_arm_Bone");
                SetStatusText(string.Empty, 0);
            }
            else {
                var leftLimbsNames = new string[] { "L_thigh_Bone", "L_leg_Bone", "R_thigh_Bone", "R_leg_Bone" };
                var count = 0;
                while (!weakSpotTransform && count < _limbs.Length) {
                    count++;
                    weakSpotTransform = _limbs[UnityEngine.Random.Range(0, _limbs.Length)].transform;
                    if (leftLimbsNames.Any(s => s == weakSpotTransform.name))
                        weakSpotTransform = null;
                }
            }

            if (weakSpotTransform) {
                _weakSpot = weakSpotTransform.rigidbody;
                _weakSpotDamageModifier = damageModifier;
            }
        }

        base.Scan(damageModifier);
    }

    public override Collider GetWeakSpot() {
        // Returns no collider until the bot is scanned and has a weak spot.
        return IsScanned() && _weakSpot != null ? _weakSpot.collider : null;
    }

    public override int GetWeakSpotHits() {
        return _weakSpotHits;
    }
    
    bool _willShoot = false;
    
    bool _willThrowGrenade = false;

    bool _willShootRocket = false;

    public bool IsChangingCover() {
        return status is ChangingCover;
    }

    public bool WillShoot() {
        return _willShoot;
    }

    public bool WillThrowGrenade() {
        return _willThrowGrenade;
    }

    public bool WillShootRocket() {
        return _willShootRocket;
    }

    public bool WillShootOnMove() {
        // Guards against calls before Init has built the status machine.
        return (statuses != null && status is ChangingCover) && (status as ChangingCover).shootOnMove;
    }

    public bool IsLaserActive() {
        // True after 0.5 s of PreShoot while out, or during the first coverInDuration seconds of
        // Shoot.
        return (state is CoveredOut && status is PreShoot && status.time > 0.5f) || (status is Shoot && status.time < coverInDuration);
    }
    
    public bool WeakSpotWasHit() {
        return _weakSpotHits > 0;
    }
    
    private GameObject attentionEffect = null;
    
    /// <summary>
    /// The statuses carry no behaviour of their own; Bot's callbacks test their types, and Plan
    /// fixes their order.
    /// </summary>
    protected class Status : State {
    }

    protected class Waiting : Status {
    }

    protected class BeforeShoot : Status {
    }

    protected class PreShoot : Status {
    }

    /// <summary>
    /// ThrowGrenade and ShootRocket set the flags exclusively; a rocket also sets shoot, so it goes
    /// through the shooting branch. The made flag keeps one-off actions from repeating.
    /// </summary>
    protected class Shoot : Status {
        public bool shoot = false;
        public bool grenade = false;
        public bool rocket = false;
        public bool made = false;
        public Shoot ThrowGrenade() {
            grenade = true;
            shoot = false;
            rocket = false;
            return this;
        }
        public Shoot ShootRocket() {
            grenade = false;
            shoot = true;
            rocket = true;
            return this;
        }
    }

    protected class PostShoot : Status {
    }

    protected class AfterShoot : Status {
    }

    protected class Covered : Status {
    }

    /// <summary>
    /// cover stays null when built without one until OnEnterStatus assigns it; OnUpdateStatus reads
    /// cover.inside every frame.
    /// </summary>
    protected class ChangingCover : Status {
        public Cover cover;
        public bool shootOnMove = false;
        public ChangingCover() {
        }

        public ChangingCover(Cover cover) {
            this.cover = cover;
        }

    }
}
