/*
 * Runs a hovering shooter character that builds a graph of hover points around the mission's
 * covers, flies between them and cycles through aiming, shooting, recovering and waiting. Start
 * fills and prunes `places`, links each point to reachable neighbours, and picks the weapons. The
 * Waiting branch of OnUpdate plans the next sequence of states, OnEnter chooses a destination and
 * plans damage, OnUpdate steers, tilts and spins the body every frame, and OnLeave seeds the
 * velocity used for falling after death. These methods share `place`, `speed`, `velocity`,
 * `shootingTo`, `aimSaved` and `enemies` across frames.
 */
using Zenmetor.Localization;
using Zenmetor.SoundManager;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Implements IShooter through IsActuallyShooting, ShootingTo, GetMuzzle and IsInCover; the nested
/// state classes let OnEnter, OnUpdate and OnLeave branch on the concrete state type.
/// </summary>
public class Drone : Character, IShooter {
    protected class Flying : Moving {
        public Flying() : base(Vector3.zero) {}
    }
    /// <summary>
    /// Carries a destination; a null place tells OnEnter to pick one from the hover graph instead.
    /// </summary>
    protected class MovingToPlace : Flying {
        public Place place;
        public MovingToPlace(Place place) { this.place = place; }
        /// <summary>
        /// Wraps a raw position in a standalone Place with no neighbours, as used for spawn
        /// waypoints and FlyAway.
        /// </summary>
        public MovingToPlace(Vector3 position) { this.place = new Place() { place = position }; }
    }
    protected class Waiting : Flying {}
    protected class PreShoot : Flying {}
    protected class Shoot : Flying {}
    protected class PostShoot : Flying {}
    protected class Vanishing : Flying {}

    /// <summary>
    /// A hover point plus the places reachable from it; after Start, `nearby` only holds members of
    /// `places`.
    /// </summary>
    protected class Place {
        public Vector3 place;
        public HashSet<Place> nearby = new HashSet<Place>();
    }

    /// <summary>
    /// Current travel speed computed in OnUpdate each frame and copied into base.speed.
    /// </summary>
    private float speed;
    protected Place place;
    private HashSet<Place> places;
    /// <summary>
    /// Cleared on entering an uninterrupted PreShoot and set once an enemy captures `shootingTo`;
    /// while set, the look direction uses the frozen aim instead of the live one.
    /// </summary>
    private bool aimSaved;
    protected bool isShooting;
    protected Vector3 shootingTo;
    /// <summary>
    /// Per-frame rates of speed change, capped at the last 10, averaged to tilt the body.
    /// </summary>
    private Queue<float> accelerations = new Queue<float>();
    /// <summary>
    /// Characters in this set are removed from `enemies` each frame, so a friendly drone stops
    /// targeting them.
    /// </summary>
    [System.NonSerialized]
    public HashSet<Character> damagedBosses = new HashSet<Character>();

    private GameObject muzzleLeft, muzzleRight;
    private Weapon weaponLeft, weaponRight;
    private Visual.Laser laser;
    /// <summary>
    /// Free-fall velocity integrated while not alive; seeded when a MovingToPlace state is left.
    /// </summary>
    private Vector3 velocity;
    /// <summary>
    /// Shuffled target list for a friendly drone, built on its first Shoot; its first element is
    /// the target, and once it empties the drone flies away.
    /// </summary>
    private List<Character> enemies;
    /// <summary>
    /// Set by a controller hit while Dying and consumed in OnUpdate to end the Dying state.
    /// </summary>
    private bool collidedWithSomething;
    private ISoundEffectInstance _iEngineSound;
    private Collider _weakSpot;
    /// <summary>
    /// Weak-spot damage multiplier; stays 1 until Scan stores the scanner's modifier.
    /// </summary>
    private float _weakSpotDamageModifier = 1.0f;
    private int _weakSpotHits;

    /// <summary>
    /// Sets the movement type ahead of base.Init and zeroes gravity so the drone hovers; falling
    /// after death is integrated by hand in OnUpdate.
    /// </summary>
    public override void Init(Hive.EnemyInfo newEnemyInfo) {
        movementType = MovementType.CharController;
        base.Init(newEnemyInfo);
        this.LogTo("Char.Drone");
        this.affectedByGravity = Vector3.zero;
        // Paired with the unsubscribe in OnDestroy.
        Singleton.events.onStageCompleted += OnStageCompleted;
        Util.SetParentAndReset(new GameObject("LampGlowPos"), Util.FindChildInHierarchy(this, "LocatorLaser"));
        // Only the effect handle is disposed here; the spawned instance is kept and is stopped and
        // disposed in OnDestroy.
        using (var effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("drone_engine")) {
            _iEngineSound = effect.SpawnInstance();
        }

        _headCollider = _capsuleCollider;
    }

    /// <summary>
    /// Builds the hover graph once: generate up to 80 candidate points, prune them by spacing,
    /// cover distance, view angle and line of sight, cap them at 40, then link neighbours and drop
    /// isolated points.
    /// </summary>
    protected override void Start() {
        base.Start();
        if (_iEngineSound != null) {
            _iEngineSound.Play();
        }

        places = new HashSet<Place>();
        // Source points are cover interiors, excluding sniper enemy covers; a friendly drone's
        // points are pushed 4 units along the fighting direction.
        var fireFrom = Scene.Mission.GetCovers(IsEnemy() ? Mission.CoverFilter.Enemy : Mission.CoverFilter.Player)
            .Where(c => c is EnemyCover ? !(c as EnemyCover).sniper : true)      // Dirty hack, Drone has often been used as sniper
            .Select(c => c.inside.position + (IsFriend() ? 4 * Scene.Mission.FightingDir() : Vector3.zero))
            .ToList();
        var range = IsEnemy() ? 5 : 3;
        var tooCloseRange = IsEnemy() ? 2f : 1.5f;
        // Makes repeated shuffled passes over the cover points, one new place per point per pass,
        // until 80 exist; for example, 6 covers give 13 full passes (78 places) plus 2 more. An
        // empty cover list skips the loop.
        while (fireFrom.Any() && places.Count() < 80) {
            foreach (var f in fireFrom.Shuffle()) {
                if (places.Count() >= 80) {
                    break;
                }

                var p = new Place();
                var fMin = 2.5f;
                var fMax = 4.5f;
                if (IsFriend()) {
                    fMin = 2f;
                    fMax = 2.5f;
                }

                // Height is 2.5 to 4.5 above the cover point (2 to 2.5 for friends), plus a random
                // circle offset scaled by up to `range`, which is 5 for enemies and 3 for friends.
                p.place = f + Vector3.up * Util.Range(fMin, fMax) + Util.RandomInCircle() * Util.Range(0f, range);
                places.Add(p);
            }
        }
        // Captured before any filtering as the last-resort fallback; with no places at all it is
        // the drone's current position.
        var firstPlace = places.FirstOrDefault() ?? new Place() { place = transform.position };

        // Iterates over a copy because `places` shrinks inside the loop; since each test runs
        // against the remaining set, of two close points the one visited first is removed and the
        // other survives.
        foreach (var place in new HashSet<Place>(places)) {
            if (places.Any(p => p != place && Vector3.Distance(p.place, place.place) < tooCloseRange)) {
                places.Remove(place);
            }
        }

        // The largest of the child colliders' bound extents, the capsule radius and half the
        // capsule height; used as the clearance radius for paths between neighbours.
        var objectRadius = GetComponentsInChildren<Collider>()
            .Select(c => c.bounds.extents.magnitude)
            .Max();
        var radius = 1.0f * Mathf.Max(objectRadius, _capsuleCollider.radius, _capsuleCollider.height / 2);
        // Enemy points within 4 units horizontally of any player cover are dropped.
        if (IsEnemy()) {
            var playerCovers = Scene.Mission.GetCovers(Mission.CoverFilter.Player);
            places = places
                .Where(c => !playerCovers.Any(cover => (c.place - cover.inside.position).ZeroY().magnitude < 4))
                .ToHashSet();
        }
        // For enemies this keeps only points inside every player cover's aiming limits; friends
        // keep all points.
        places = places.Where(c => IsWithinShooting(c)).ToHashSet();

        var fireTargets = IsEnemy()
            ? Scene.Mission.GetCovers(Mission.CoverFilter.Player)
                .Select(c => c.inside.position + 1 * Vector3.up)
                .ToList()
            : new List<Vector3> { Scene.Mission.FightingPos(Mission.CoverFilter.Enemy) };
        // A point survives only if the segment between it and the spot 60% of the way to each fire
        // target is free of obstacles for a 0.1 sphere, for every target.
        places = places
            .Where(c => fireTargets.All(f => !Util.AnyObstaclesSphere(Vector3.Lerp(c.place, f, 0.6f), c.place, 0.1f)))
            .ToHashSet();
        // Taking 40 from a HashSet keeps whichever 40 the enumeration yields first.
        places = places.Take(40).ToHashSet();


        // Neighbours are other points within 15 units whose connecting path is clear for a sphere
        // of the drone's radius.
        places.ToList().ForEach(c => {
            c.nearby = places
                .Where(cc => cc != c && Vector3.Distance(c.place, cc.place) < 15 && !Util.AnyObstaclesSphere(c.place, cc.place, radius))
                .ToHashSet();
        });
        // Kept so the fallback below can still pick from the pre-isolation set.
        var last = places;

        // Points with no neighbour are removed; if nothing remains, one random point from the
        // previous set is used, or else `firstPlace`.
        places = places.Where(c => c.nearby.Any()).ToHashSet();
        // so many bugs caused by empty places...
        if (!places.Any()) {
            places = last.Any()
                ? last.Shuffle().Take(1).ToHashSet()
                : new HashSet<Place>() { firstPlace };
        }
        // Drops links to removed points so OnEnter never chooses a place outside `places`; a point
        // may be left with no links, and OnEnter then falls back to the full set.
        places.ToList().ForEach(c => c.nearby.RemoveWhere(n => !places.Contains(n)));

        // An empty weapon list falls back to "DroneGun"; otherwise one name is drawn by weight and
        // used for both muzzles.
        string weapon = data.weapons != string.Empty ? Util.HumanListToDict(data.weapons).RandomByWeights() : "DroneGun";
        muzzleLeft = Util.FindChildInHierarchy(gameObject, "MuzzleLeft");
        muzzleRight = Util.FindChildInHierarchy(gameObject, "MuzzleRight");
        weaponLeft = Singleton.data.weapons[weapon].Create();
        Util.SetParentAndReset(weaponLeft.transform, muzzleLeft.transform);
        weaponLeft.SetOwner(this);
        weaponRight = Singleton.data.weapons[weapon].Create();
        Util.SetParentAndReset(weaponRight.transform, muzzleRight.transform);
        weaponRight.SetOwner(this);

        // Add engines.
        Util.AttachInstantiated(Util.FindChildInHierarchy(this, "RotorLeft"), "DroneEngine02");
        Util.AttachInstantiated(Util.FindChildInHierarchy(this, "RotorRight"), "DroneEngine02");
        var engine = Util.AttachInstantiated(Util.FindChildInHierarchy(this, "JetEngine"), "DroneEngine02");
        // Negating the start speed reverses the direction of the jet engine's particles.
        engine.particleSystem.startSpeed *= -1;

        if (IsEnemy()) {
            // color of laser depends on tier
            var color = data.tier <= 1 ? Color.red 
                : data.tier <= 3 ? Color.green 
                : Color.blue;
            // Only enemies get a laser; OnUpdate skips laser updates while it is null.
            laser = Visual.CreateLaser(gameObject, color, false);
            laser.barrel = Util.FindChildInHierarchy(this, "LocatorLaser").transform;
        }
    }

    /// <summary>
    /// Stops and frees the engine sound, and unsubscribes only while the Singleton still exists.
    /// </summary>
    protected override void OnDestroy() {
        if (_iEngineSound != null) {
            _iEngineSound.Stop();
            _iEngineSound.Dispose();
        }

        if (Singleton.Exists()) {
            Singleton.events.onStageCompleted -= OnStageCompleted;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Only an exact Staying is replaced, so its subclasses pass through; the Staying set after a
    /// 7-unit MovingToPlace timeout becomes Waiting here.
    /// </summary>
    protected override CharState Specify(CharState state) {
        if (state.GetType() == typeof(Staying)) {
            return new global::Drone.Waiting();
        }

        return base.Specify(state);
    }

    protected override void OnEnter(CharState state) {
        if (state is MovingToPlace movingToPlace) {
            // An explicit destination, such as a waypoint or the FlyAway point, is taken as is.
            if (movingToPlace.place != null) {
                this.place = movingToPlace.place;
            }
            else {
                // Candidates are the current place's neighbours, or the whole graph when there is
                // no current place or it has no neighbours.
                var candidatePlaces = place != null && place.nearby.Any()
                    ? place.nearby
                    : places;
                // The "close" mod keeps candidates no farther from the player's fighting position
                // than the candidates' centroid; if none qualify, the set is unchanged.
                if (IsEnemy() && data.HasMod("close")) {
                    var center = candidatePlaces.VectorsAverage(p => p.place);
                    var pos = Scene.Mission.FightingPos(Mission.CoverFilter.Player);
                    var closer = candidatePlaces.Where(p => Vector3.Distance(p.place, pos) <= Vector3.Distance(center, pos));
                    if (closer.Any()) {
                        candidatePlaces = closer.ToHashSet();
                    }
                }

                // With other drones present, this picks the candidate whose nearest other drone is
                // farthest away. For example, nearest-drone distances of 2 and 6 select the second
                // candidate. Another drone's position is its place, or its centre if it has none.
                var otherDrones = Scene.Chars.OfType<Drone>().Where(d => d != this);
                if (otherDrones.Any()) {
                    this.place = candidatePlaces
                        .OrderByDescending(c => otherDrones.Select(d => Vector3.Distance(d.place != null ? d.place.place : d.Center(), c.place)).Min())       // essentially a nearest neighbor algo
                        .First();
                }
                else {
                    this.place = candidatePlaces.RandomFrom();
                }
            }
        }

        // A fresh PreShoot clears the saved aim; non-friends register with the Hive for its
        // duration, and OnLeave of PreShoot unregisters them.
        if (state is PreShoot && !state.interrupted) {
            aimSaved = false;
            if (!IsFriend()) {  // player can be sniped anywhere anytime
                Scene.Hive.StartSnipering(this, state.duration);
            }
        }
        if (state is Shoot) {
            if (IsFriend() && enemies == null) {
                enemies = Scene.Enemies.Shuffle().ToList();
            }

            var allowedDamage = plannedDamage;
            float estimatedDuration;
            // With no Shoot in history, the estimate covers the first approach: 3 + tBeforeShoot +
            // tPreShoot*(1+mod) + tShoot. Later shots cover a full cycle that also includes the
            // post-shoot, after-shoot and covered times.
            if (this.states.xhistory.FirstOfType<Shoot, FullState>() == null) {
                estimatedDuration = 3 + data.tBeforeShoot + data.tPreShoot * (1 + Scene.Mission.PreShootTimeMod()) + data.tShoot;
            }
            else {
                estimatedDuration = data.tPostShoot + data.tAfterShoot + data.tCovered + data.tBeforeShoot + data.tPreShoot * (1 + Scene.Mission.PreShootTimeMod()) + data.tShoot;
            }
            // For example, dps 10 with tBeforeShoot 1, tPreShoot 2, mod 0 and tShoot 2 on a first
            // shot gives 8 s, possibleDamage 80 and singleDamage min(40, plannedDamage).
            var possibleDamage = data.dps * estimatedDuration;
            var singleDamage = Mathf.Min(possibleDamage * 0.5f, allowedDamage);
            PlanShooting(possibleDamage, singleDamage, weaponLeft, weaponRight);
        }
        if (state is Dying) {
            // Each spawned effect gets a MiniScript whose completion callback destroys it.
            var explosion = Util.AttachInstantiated(Util.FindChildInHierarchy(this, "Frame"), "FxExplosion01");
            explosion.AddComponent<MiniScript>().Charge(3, null, null, null, s => { Destroy(s.gameObject); });
            Util.AttachInstantiated(Util.FindChildInHierarchy(this, "Frame"), "DroneDying");

            foreach (var flare in flares) {
                Destroy(flare.Key.gameObject);
            }
            flares.Clear();

            // The rotors are detached and turned into physics debris on the ragdoll layer,
            // inheriting the drone's velocity.
            new[] { "RotorLeft", "RotorRight" }.ToList().ForEach(r => {
                var res = Util.FindChildInHierarchy(this, r);
                Util.SetParent(res, null);
                res.AddComponent<MiniScript>().Charge(3, null, null, null, s => { Destroy(s.gameObject); });

                var rb = res.AddComponent<Rigidbody>();
                rb.mass = 30;
                rb.drag = 0.1f;
                rb.angularDrag = 2;
                var col = res.AddComponent<SphereCollider>();
                res.layer = Const.LayerRagdoll;

                // The 5-unit kick is the up vector tilted by 0 to 90 degrees of pitch toward a
                // random heading.
                rb.velocity = this.velocity
                    + Quaternion.Euler(Util.Range(0, 90), Util.PlusMinus(180), 0) * Vector3.up * 5;
                rb.angularVelocity = 180 * Random.insideUnitSphere;
            });
        }

        if (state is Dead) {
            var frame = Util.FindChildInHierarchy(this, "Frame");
            var explosion = Util.AttachInstantiated(frame, "FxExplosion03", frame.transform.position, Quaternion.LookRotation(Vector3.up));
            Util.SetParent(explosion, null).AddComponent<MiniScript>().Charge(3, null, null, null, s => { Destroy(s.gameObject); });

            Scene.Camera.Flinch(0.2f, new Vector3(Util.Range(-1, 1), Util.Range(-5, 5), 0));

            // The explosion's filter passes only characters for which IsEnemy() is true.
            Util.ExplosionDealsDamage(10, 0, 0.1f, Center(), 3, 0, this, null, 100, c => c.IsEnemy());
        }
        if (state is Vanishing) {
            // Destroys the drone at once; FlyAway plans this state after the final MovingToPlace.
            Destroy(gameObject);
        }

        base.OnEnter(state);
    }

    protected override void OnUpdate(CharState state) {
        if (_iEngineSound != null) {
            _iEngineSound.position = transform.position;
        }
        if (laser != null) {
            // The laser shows during the shooting states only while there is a target; its
            // strength ramps up with PreShoot progress, holds at 1 in Shoot and fades out in
            // PostShoot.
            Visual.UpdateLaser(laser,
                (state is PreShoot || state is Shoot || state is PostShoot) && GetTarget() != null,
                state is PreShoot ? state.progress
                    : state is PostShoot ? 1 - state.progress
                    : 1,
                shootingTo);
        }
        if (state is Waiting) {
            // Waiting acts as the planner when there is no place yet or its duration is zero, then
            // ends itself.
            if (this.place == null || state.duration == 0) {
                // The first time with no place, an enemy flies through its spawn waypoints and
                // then to a place chosen from the graph.
                if (place == null && enemyInfo.spawn.waypoints.Any() && IsEnemy()) {
                    foreach (var waypoint in enemyInfo.spawn.waypoints) {
                        states.Plan(new MovingToPlace(waypoint));
                    }
                    states.Plan(new MovingToPlace(null));
                }
                else if (!(states.xhistory.FirstOrDefault() is MovingToPlace)) {
                    if (this.place == null || Util.Chance(data.recoverChance)) {
                        states.Plan(new MovingToPlace(null));
                    }
                }
                else {
                    // Right after arriving, a randomised aim, shoot and recover sequence is
                    // planned when the drone is a friend, has "rage", or the Hive allows it; a
                    // randomised wait is always planned after it.
                    var preShoot = new PreShoot();
                    preShoot.duration = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot) * (1 + Scene.Mission.PreShootTimeMod());

                    var shoot = new Shoot();
                    shoot.duration = Util.ApplyRandomness(data.tShoot, data.rShoot);
                    
                    var postShoot = new PostShoot();
                    postShoot.duration = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot);

                    var wait = new Waiting();
                    wait.duration = Util.ApplyRandomness(data.tCovered, data.rCovered);

                    if (IsFriend() || data.HasMod("rage") || Scene.Hive.AskForDroning(this)) {
                        states.Plan(preShoot, shoot, postShoot);
                    }
                    states.Plan(wait);
                }
                // Ending the Waiting state starts the planned states; the return skips the rest of
                // this frame.
                states.Done();
                return;
            }
        }

        // A move whose duration exceeds 7 is abandoned for Staying, which Specify turns into
        // Waiting.
        if (state is MovingToPlace && state.duration > 7) {
            states.Change(new Staying());
            return;
        }

        if (state is Alive) {
            // The circling period is derived per instance from the hash: its sign comes from
            // parity and its size is 10*(1+0.7*m), where m = hash*677%100/100. For example, hash 3
            // gives m 0.31 and a period of -12.17.
            int hash = Mathf.Abs(GetHashCode());
            float placeCircleTime = 10 * (Mathf.Abs(GetHashCode()) % 2 == 0 ? 1 : -1);
            var timeModifier = hash * 677 % 100 / 100.0f;
            placeCircleTime *= 1 + timeModifier * 0.7f;
            var time = Time.time / placeCircleTime * 2 * Mathf.PI;
            var timeOffset = timeModifier * 2 * Mathf.PI;
            // The target is the place itself while moving. Otherwise a small figure-eight offset
            // (0.5 sideways, 0.25 vertical at double frequency) is rotated into the drone's facing
            // and faded in over 1 s after the last MovingToPlace ended. This relies on `place`
            // being set and on such a state being in history.
            var preferredOffset = place.place
                + (state is MovingToPlace ? Vector3.zero
                    : Quaternion.FromToRotation(Vector3.forward, transform.forward) * (Mathf.Clamp01((Time.time - states.xhistory.FirstOfType<MovingToPlace, FullState>().endTime) / 1) * new Vector3(0.5f * Mathf.Cos(time + timeOffset), 0.25f * Mathf.Sin(2 * time + timeOffset), 0)));
            Debug.DrawLine(transform.position, preferredOffset, Color.green);
            var wanted = preferredOffset - transform.position;
            direction = wanted.normalized;
            // A smaller coefficient gives a faster approach: 2 units away yields speed 4 with 0.5,
            // or 6.67 with 0.3 when the second planned state is another move.
            var slowDownCoef = (states.xplan.Skip(1).FirstOrDefault() as MovingToPlace) == null ? 0.5f : 0.3f;

            // Beyond 3 units the drone accelerates toward 9; within 3 units, the unlimited
            // MoveTowards step sets speed directly to distance divided by the coefficient, and
            // arrival within 0.05 ends the move.
            var hasToMove = wanted.magnitude > 3;
            var prevSpeed = speed;
            if (hasToMove) {
                speed = Mathf.MoveTowards(speed, 9.0f, 6 /* full speed in 1.5 s */ * Time.deltaTime);
            }
            else {
                speed = Mathf.MoveTowards(speed, wanted.magnitude / slowDownCoef, float.MaxValue);
                if (wanted.magnitude <= 0.05f && state is MovingToPlace) {
                    states.Done();
                    return; // otherwise crashes
                }
            }

            base.speed = speed;
            var delta = speed - prevSpeed;
            accelerations.Enqueue(delta / Time.deltaTime);
            if (accelerations.Count > 10) {
                accelerations.Dequeue();
            }

            // The drone looks from its target point toward the aim, raised by Height(); once the
            // aim is saved in a shooting state, it uses the frozen `shootingTo`.
            var lookDir = (AimTo() - preferredOffset + Height() * Vector3.up).normalized;
            if (state is PreShoot || state is Shoot || state is PostShoot) {
                if (aimSaved) {
                    lookDir = (shootingTo - preferredOffset + Height() * Vector3.up).normalized;
                }
            }
            // While far from the target point, the drone faces its travel direction instead.
            var rotTo = wanted.magnitude > 3 ? wanted.normalized : lookDir;
            Debug.DrawRay(transform.position, Quaternion.LookRotation(rotTo) * Vector3.forward, Color.red);

            // do some rough physics simulation
            var upVector = Vector3.up;

            // The mean acceleration divided by 6, clamped to ±1, leans the up vector along the
            // horizontal travel direction by up to 1.5: forward when speeding up and backward when
            // braking.
            var accelerationVector = direction.ZeroY().normalized * Mathf.Clamp(accelerations.Average() / 6 / 1, -1 , 1);
            Debug.DrawRay(transform.position, accelerationVector, Color.magenta);
            upVector += 1.5f * accelerationVector;
            Debug.DrawRay(transform.position, upVector, Color.white);
            // Rotating the tilted up vector 90 degrees about its cross product with `rotTo` gives
            // a forward axis perpendicular to it that points toward `rotTo`.
            var rotTo2 = Quaternion.LookRotation(
                Quaternion.AngleAxis(90, Vector3.Cross(upVector, rotTo)) * upVector, 
                upVector);
            Debug.DrawRay(transform.position, rotTo2 * Vector3.forward, Color.black);

            // constant swinging motion
            var angle = 9f;
            // Adds a wobble of up to 9 degrees on x and z, at different frequencies.
            var rotOffset = Quaternion.Euler(angle * Mathf.Sin(5 * Time.time / 1.5f + Mathf.PI / 2), 0, angle * Mathf.Cos(4 * Time.time / 1.5f));
            Debug.DrawLine(transform.position, transform.position + rotOffset * transform.forward, Color.gray);
            var turnSpeed = state is MovingToPlace ? 90 : 45;
            // Yaw always follows `rotTo` and roll follows the tilted frame; pitch comes from
            // `rotTo` when nearly stopped and from the tilted frame otherwise. The turn step is 90
            // per second while moving and 45 otherwise.
            transform.rotation = Util.MoveTowards(transform.rotation,
                rotOffset * Quaternion.Euler(speed < 0.1f ? Quaternion.LookRotation(rotTo).eulerAngles.x : rotTo2.eulerAngles.x, 
                    Quaternion.LookRotation(rotTo).eulerAngles.y,
                    rotTo2.eulerAngles.z),
                turnSpeed * Time.deltaTime);
            // For example, speed 9 spins the rotors at 90 + 1620 = 1710 per second.
            var rotorSpeed = 90 + 180 * speed;
            new[] { "RotorLeft", "RotorRight" }.ToList().ForEach(r => {
                Util.FindChildInHierarchy(this, r).transform.Rotate(Vector3.forward, rotorSpeed * Time.deltaTime);
            });
        }

        // Targets that fail the scene filter or are in `damagedBosses` are dropped from the list.
        System.Func<Character, bool> filter = c => Scene.FilterChar(c) && !damagedBosses.Contains(c);
        if (enemies != null && enemies.Any(e => !filter(e))) {
            enemies = enemies.Where(e => filter(e)).ToList();
        }

        // A friend whose targets are all gone leaves; checking for a planned Vanishing stops this
        // from re-triggering every frame.
        if (IsFriend() && state is Alive && enemies != null && !enemies.Any() && states.xplan.FirstOfType<Vanishing, FullState>() == null) {
            FlyAway();
            return;
        }

        // The timed states end once their progress reaches 1.
        if (state is PreShoot || state is Shoot || state is PostShoot || state is Waiting) {
            if (state.progress >= 1) {
                states.Done();
                return;
            }
        }

        if (state is Dying && collidedWithSomething) {
            states.Done();
            collidedWithSomething = false;
            return; // otherwise crashes...
        }

        // After death, the drone falls under 0.2 of normal gravity with its collider re-enabled,
        // and tumbles at 45 per second while Dying.
        if (state is NotAlive) {
            if (state is Dying) {
                transform.rotation = Quaternion.AngleAxis(Time.deltaTime * 45, Util.InCircle(transform.position.ZeroY().magnitude / 0.5f % 360)) * transform.rotation;
            }
            _capsuleCollider.enabled = true;
            velocity += 0.2f * Physics.gravity * Time.deltaTime;
            transform.position += velocity * Time.deltaTime;
        }

        if (state is PreShoot || state is Shoot || state is PostShoot) {
            var target = GetTarget();
            isShooting = state is Shoot && target != null;

            // Enemies recapture the aim every PreShoot frame and fire at once if the targeted
            // Human leaves cover during PreShoot; friends re-aim in every shooting state.
            if (IsEnemy()) {
                if (state is PreShoot) {
                    shootingTo = AimTo();
                    aimSaved = true;
                }
                if (state is PreShoot && aimSaved && (target is Human) && !(target as Human).IsInCoverAny()) {
                    state.duration = 0; // player exited cover during preShoot. Instant shooting
                }
            }
            else {
                shootingTo = AimTo();
            }
        }
        else {
            isShooting = false;
        }

        base.OnUpdate(state);
    }

    protected override void OnLeave(CharState state) {
        if (state is MovingToPlace) {
            // The speed along the travel direction, or a random unit vector if it is zero, becomes
            // the starting velocity for a later fall.
            velocity = speed * direction; // stops and falls if same as transform.forwatd?
            velocity = velocity.magnitude == 0 ? 1 * Util.RandomInCircle() : velocity;
        }

        isShooting = false;

        if (state is PreShoot) {
            Scene.Hive.StopSnipering(this);
        }

        base.OnLeave(state);
    }

    /// <summary>
    /// Aims at the target's centre, or 0.9 above the opposing side's fighting position when there
    /// is no target.
    /// </summary>
    private Vector3 AimTo() {
        var target = GetTarget();
        return target != null 
            ? target.Center()
            : Scene.Mission.FightingPos(IsEnemy() ? Mission.CoverFilter.Player : Mission.CoverFilter.Enemy) + Vector3.up * 0.9f;
    }

    /// <summary>
    /// Enemies get their target from the Hive; friends use the head of their shuffled list.
    /// </summary>
    private Character GetTarget() {
        return IsEnemy() ? Hive.GetTarget(this) : (enemies != null ? enemies.FirstOrDefault() : null);
    }

    public virtual void OnWeaponShot() {
    }

    public bool IsActuallyShooting(Weapon weapon) {
        return isShooting;
    }
    public Vector3 ShootingTo() {
        return shootingTo;
    }
    /// <summary>
    /// Ignores the barrel index; any weapon other than `weaponLeft` maps to the right muzzle.
    /// </summary>
    public Transform GetMuzzle(Weapon weapon, int barrel) {
        return weapon == weaponLeft ? muzzleLeft.transform : muzzleRight.transform;
    }
    public bool IsInCover() {
        return false;
    }
    /// <summary>
    /// "dodge" can fire only while the drone is not moving, while "superdodge" can fire at any
    /// time; either one interrupts the current state with Waiting.
    /// </summary>
    protected override void OnHurt() {
        if ((data.HasMod("dodge") && !(state is MovingToPlace) && Util.ChancePerTime(data.GetParam<float>("dodge", 0, 100), this, "dodge")) ||
            (data.HasMod("superdodge") && Util.ChancePerTime(data.GetParam<float>("superdodge", 0, 100), this, "superdodge"))) {
            states.Change(new Waiting());
        }
        base.OnHurt();
    }

    private void OnControllerColliderHit(ControllerColliderHit hit) {
        // After touching any obstacle or hitable layer, the capsule ignores that collider from
        // then on.
        if ((((1 << hit.collider.gameObject.layer) & (Const.MaskObstacles | Const.MaskAllHitable)) != 0)) {
            Physics.IgnoreCollision(_capsuleCollider, hit.collider);
        }
        if (state is Dying) {
            collidedWithSomething = true;
        }
    }

    private void OnStageCompleted(int stage) {
        if (IsFriend()) {
            FlyAway();
        }
    }

    /// <summary>
    /// Friends accept any point. For each player cover, the direction from 1.5 above the cover's
    /// outside to the point must lie between the cover's yaw limits and within the camera's pitch
    /// limits narrowed by 5 on each side. Failing any single cover rejects the point, and having no
    /// covers accepts it.
    /// </summary>
    private bool IsWithinShooting(Place place) {
        if (IsFriend()) {
            return true;
        }

        var offset = 1.5f * Vector3.up;
        foreach (var cover in Scene.Mission.GetCovers(Mission.CoverFilter.Player).Cast<PlayerCover>()) {
            // from left
            var inside = Quaternion.FromToRotation(Quaternion.Euler(0, cover.angleConstraintDirection, 0) * cover.outside.forward, place.place - cover.outside.position - offset);
            var constraints = cover.GetAngleYConstraints();
            var qMin = Quaternion.Euler(0, constraints.x, 0);
            var qMax = Quaternion.Euler(0, constraints.y, 0);

            var diffMin = inside * Quaternion.Inverse(qMin);
            var angleMinY = diffMin.eulerAngles.y;
            angleMinY = Util.NormAngle(angleMinY);
            if (angleMinY < 0) {
                return false;
            }

            var diffMax = inside * Quaternion.Inverse(qMax);
            var angleMaxY = diffMax.eulerAngles.y;
            angleMaxY = Util.NormAngle(angleMaxY);
            if (angleMaxY > 0) {
                return false;
            }

            var pitchMin = Quaternion.Euler(Scene.Camera.minPitchAngle.Min() + 5, 0, 0);
            var pitchMax = Quaternion.Euler(Scene.Camera.maxPitchAngle.Max() - 5, 0, 0);
            var anglePitchMin = (inside * Quaternion.Inverse(pitchMin)).eulerAngles.x;
            anglePitchMin = Util.NormAngle(anglePitchMin);
            if (anglePitchMin < 0) {
                return false;
            }
            var anglePitchMax = (inside * Quaternion.Inverse(pitchMax)).eulerAngles.x;
            anglePitchMax = Util.NormAngle(anglePitchMax);
            if (anglePitchMax > 0) {
                return false;
            }
        }

        return true;
    }

    protected override void OnDrawGizmos() {
        // Draws the hover graph in play mode only: a blue sphere for each point and a line to each
        // neighbour.
        if (!Application.isPlaying) {
            return;
        }

        if (places != null) {
            Gizmos.color = Color.blue;
            places.ToList().ForEach(c => {
                Gizmos.DrawSphere(c.place, 0.2f);
                c.nearby.ToList().ForEach(n => {
                    Gizmos.DrawLine(c.place, n.place);
                });
            });
        }

        base.OnDrawGizmos();
    }

    /// <summary>
    /// Targets 4 units behind the player, 2 up and 1.5 to one side. The first friendly drone goes
    /// to one side, and every other drone, including one missing from the list at index -1, goes to
    /// the other side.
    /// </summary>
    private void FlyAway() {
        var index = Scene.Friends.OfType<Drone>().ToList().IndexOf(this);
        var fightingDir = Scene.Mission.FightingDir();
        var flyTo = Scene.Player.transform.position
            - 4 * Scene.Mission.FightingDir()
            + (index == 0 ? -1 : 1) * 1.5f * (Quaternion.Euler(0, 90, 0) * fightingDir)
            + 2 * Vector3.up;
        states.Change(new MovingToPlace(flyTo), new Vanishing());
    }

    protected override float GetDyingDuration() {
        return 5;
    }

    /// <summary>
    /// True if a Shoot is planned or the most recent history entry is a Shoot.
    /// </summary>
    public bool WillShoot() {
        return states.xplan.FirstOfType<Shoot, FullState>() != null
            || states.xhistory.Take(1).FirstOfType<Shoot, FullState>() != null;
    }

    /// <summary>
    /// Runs once; the first BoxCollider among the children becomes the weak spot, and the modifier
    /// is kept for ModifyDamage.
    /// </summary>
    public override void Scan(float damageModifier) {
        if (IsScanned()) {
            return;
        }

        _weakSpot = GetComponentInChildren<BoxCollider>();
        _weakSpotDamageModifier = damageModifier;
        base.Scan(damageModifier);
    }

    public override Collider GetWeakSpot() {
        return _weakSpot;
    }

    public override int GetWeakSpotHits() {
        return _weakSpotHits;
    }

    /// <summary>
    /// Only hits with a hit object are tested; a weak-spot hit multiplies the damage, counts it for
    /// the drone and the mission, plays a sound and shows a status line before the base
    /// modification runs.
    /// </summary>
    protected override float ModifyDamage(float damage, DamageInfo info) {
        if (info is HitInfo) {
            var hitInfo = info as HitInfo;
            if (hitInfo.hitObject) {
                if (IsWeakSpotHit(_weakSpot, hitInfo.hitPoint)) {
                    damage *= _weakSpotDamageModifier;
                    ++_weakSpotHits;
                    ++Singleton.statistics.missionStatistics.weakSpotHits;

                    Scene.EffectsManager.PlayCachedSound("weak_spot");

                    var status = GetComponent<CharacterStatus>();
                    if (status) {
                        status.ReportQuick(UIUtil.ToNGUIString(Color.red) + Strings.GetString("Critical Hit!"));
                    }
                }
            }
        }

        return base.ModifyDamage(damage, info);
    }
}
