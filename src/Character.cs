/*
 * Defines the base unit that moves, fights, takes damage, dies and ragdolls, driven by a state
 * machine whose states are the nested FullState subclasses. Init must run before the first Update,
 * because it sets up the data, the nav mesh agent and the state machine that Update and most
 * queries use. The machine calls OnEnter, OnUpdate and OnLeave, which test the current state with
 * "is", so a state also matches every check for its base classes. Damage goes from OnDamage
 * through ModifyDamage into health, then to OnHurt, or to OnDying, which queues Dying and Dead;
 * the NotAlive states then ragdoll, dissolve and destroy the object. PlanShooting sets a per-turn
 * damage budget and shot count, and ProjectileDamage draws on them once per shot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Zenmetor.Localization;
using UnityEngine;
using Debug = UnityEngine.Debug;

// active unit that can move and battle
public class Character : MonoBehaviourExt {
    /// <summary>
    /// Crossfade length that the PlayAnimation family uses whenever a caller passes a negative fade
    /// duration.
    /// </summary>
    const float defaultFade = 0.3f;
    /// <summary>
    /// Init sets Friend for Player, Hostage or data whose name contains "friend", and Enemy for
    /// every other unit; IsFriend, IsEnemy, IsSameGroupAs and the projectile rules compare it.
    /// </summary>
    private enum Group {Friend, Enemy};
    /// <summary>
    /// Init overwrites this with data.health, multiplied by the mission health modifier for every
    /// unit except the Player.
    /// </summary>
    public float healthTotal = 500.0f;

    /// <summary>
    /// Used as a fraction, not a percent: ModifyDamage keeps health at or above minHealthPercent *
    /// healthTotal, so 0.2 with 500 total gives a floor of 100. A value of 0 turns the floor off.
    /// </summary>
    public float minHealthPercent = 0.0f;
    /// <summary>
    /// Fraction of healthTotal restored each second while Alive: 0.01 with 500 total gives 5 health
    /// per second, capped at healthTotal.
    /// </summary>
    public float regenerationPerSecond = 0.0f;
    public float speedBase = 1.0f;
    /// <summary>
    /// Passed with speedBase to Util.ApplyRandomness, and only for the two agent movement types.
    /// </summary>
    public float speedMaxRandomness = 0.0f;
    public float acceleration = 10.0f;
    /// <summary>
    /// Degrees per second, used as the agent's angularSpeed, as the turn rate in Rotate and as the
    /// rate for smoothing the animator angle.
    /// </summary>
    protected float _rotationSpeed = 360.0f;
    public GameObject deathEffect;
    public string hitSound = String.Empty;
    public string exclamationSound = String.Empty;
    public string dyingSound = String.Empty;
    public string deathSound = String.Empty;
    public Action<Character> onCurrentCoverDestroyed = delegate {};
    [NonSerialized]
    public WaveData originalWave;
    protected Hive.EnemyInfo enemyInfo;
    /// <summary>
    /// Created lazily on the first Alive update for a time-based morph, and set back to null once
    /// it has run out.
    /// </summary>
    CountdownTimer morphTimer;
    protected CapsuleCollider _capsuleCollider;
    protected CharacterVisual _visual;
    protected CharacterStatus _status;
    /// <summary>
    /// Created at the end of Init; state, IsAlive and every state callback read it, so calling them
    /// before Init throws a NullReferenceException.
    /// </summary>
    protected StateMachine<FullState> states { get; private set; }
    protected FullState state { get { return states.current; } }
    private Group group { get; set; }
    /// <summary>
    /// Each event starts with an empty delegate, so it can be raised without a null check.
    /// </summary>
    public event Action<Character, DamageInfo> onDamage = delegate {};
    public event Action<Character> onDying = delegate {};
    public event Action<Character> onPreDestroy = delegate {};
    public event Action<Character> onDestroy = delegate {};
    public float health { get; set; }
    /// <summary>
    /// While Moving, OnUpdate measures this from the actual distance moved since the last frame;
    /// StopMovement sets it to zero for the agent types.
    /// </summary>
    public float speed { get; protected set; }
    public Vector3 direction { get; set; }

    /// <summary>
    /// Set in Init when the object's name still ends with "(Clone)".
    /// </summary>
    protected bool preplaced { get; private set; }

    /// <summary>
    /// Added to the per-frame displacement while Moving; Init sets it to Physics.gravity.
    /// </summary>
    protected Vector3 affectedByGravity { get; set; }
    public bool localHitEffects { get; protected set; }
    public bool isInvulnerable { get; set; }

    /// <summary>
    /// Running total of the damage this character caused as a source, added to in OnDamage of its
    /// victims.
    /// </summary>
    [NonSerialized]
    public float dealtDamage;
    [NonSerialized]
    public float dealtDamageCover;

    public CapsuleCollider capsuleCollider {
        get {
            return _capsuleCollider;
        }
    }

    protected bool _isStrafe;
    protected bool _isRotatedByAnimation = true;
    protected float _animatorAngle;
    protected float _animatorAngleSmoothed;
    float _animatorSpeed;
    float _animatorSpeedSmoothed;
    float _isStrafeSmoothed;
    /// <summary>
    /// Horizontal arrival radius for Moving; it is compared squared, so 0.25 becomes 0.0625.
    /// </summary>
    protected float _minDistanceToReachPoint = 0.25f;
    /// <summary>
    /// Angle in degrees beyond which AgentAnimator movement turns the body in code even when the
    /// animation is expected to turn it.
    /// </summary>
    protected float _minAbsAngleToAutorotate = 45.0f;
    /// <summary>
    /// Exists only for the Agent and AgentAnimator movement types; the CharController type never
    /// gets one.
    /// </summary>
    protected NavMeshAgent agent { get; private set; }
    /// <summary>
    /// A subclass may set this before Init; Init turns Unknown into CharController after the agent
    /// setup, so Unknown never receives an agent.
    /// </summary>
    protected MovementType movementType { get; set; }
    protected Animator animator { get; private set; }
    protected AnimatorHelper animatorHelper { get; private set; }
    protected Collider _headCollider;
    protected DamageInfo lastDamageInfo { get; private set; }
    public Transform headBone { get; private set; }
    /// <summary>
    /// Multicast delegates: GismoText and OnDrawGizmos call every entry in the invocation list and
    /// drop empty strings.
    /// </summary>
    protected Func<Character, String> gizmoBase { get; set; }
    protected Func<Character, String> gizmoText { get; set; }
    protected Func<Character, String> gizmoSelected { get; set; }
    public EnemyData data { get; protected set; }

    /// <summary>
    /// CharController moves the transform directly, Agent moves through agent.Move with root motion
    /// off, and AgentAnimator lets Animator root motion place the body through OnAnimatorMove while
    /// the agent only plans the path.
    /// </summary>
    protected enum MovementType {
        Unknown,
        CharController, Agent, AgentAnimator
    }

    /// <summary>
    /// Surrender makes GetDyingDuration 7 instead of 3 and stops MaybeRagdoll; the value is also
    /// sent to the animator as the deathType integer.
    /// </summary>
    protected enum DeathType {
        Casual, Surrender
    }

    protected DeathType _deathType;

    /// <summary>
    /// The state tree is FullState, then Alive (Staying, Moving, Jumping) and NotAlive (Dying,
    /// Dead, Appearing); IsAlive and IsNotAlive check membership in the two branches.
    /// </summary>
    protected class CharState : State {
    }

    // can fire or be fired
    protected class FullState : CharState {
        public FullState()
        {
        }

    }

    // can fire and be fired, but can't move
    protected class UpperState : CharState {
    }


    protected class NotAlive : FullState {
    }

    protected class Alive : FullState {
    }

    protected class Staying : Alive {
    }

    /// <summary>
    /// to is the target; with stayOnEnd the agent types finish the state inside the arrival radius;
    /// speed -1 means speedBase, and OnEnter fills that in.
    /// </summary>
    protected class Moving : Alive {
        public Vector3 to;
        public bool stayOnEnd = true;
        public float speed = -1.0f;

        public Moving(Vector3 to)
        {
            this.to = to;
        }

        public Moving(Vector3 to, bool stayOnEnd, float speed = -1.0f)
        {
            this.to = to;
            this.stayOnEnd = stayOnEnd;
            this.speed = speed;
        }
    }

    /// <summary>
    /// OnUpdate adds gravity to velocity and moves the body while move is true; whatever the path,
    /// OnLeave snaps the character to "to".
    /// </summary>
    protected class Jumping : Alive {
        public enum State {
            Start,
            Middle,
            End
        }

        public Vector3 to;
        public float gravity;
        public Vector3 velocity;
        public State state = State.Start;
        public bool move = true;

        public Jumping(Vector3 to)
        {
            this.to = to;
        }
    }

    /// <summary>
    /// Set by OnBaseLayerStateChanged when the base layer enters a state tagged "Dying"; after that
    /// OnUpdate clears the animator's isDying bool.
    /// </summary>
    protected class Dying : NotAlive {
        public bool animationStarted;
    }

    protected class Dead : NotAlive {
    }
    protected class Appearing : NotAlive {
    }

    /// <summary>
    /// For each child named as the lamp-glow position, spawns a LampGlow flare under it and records
    /// the flare's starting brightness, so Update scales brightness relative to that value and not
    /// to a value it has already changed.
    /// </summary>
    protected virtual void Awake() {
        foreach (GameObject o in Util.FindCustomChildren(
            this, o => o.name == Const.Names.LampGlowPos)) {
            var lampGlow = (Instantiate(Resources.Load(Const.ResourceFolder.Items + "LampGlow")) as GameObject).GetComponent<LensFlare>();
            lampGlow.transform.SetParentAndReset(o.transform);

            float brightness = lampGlow.brightness;
            flares[lampGlow] = brightness;
        }
    }

    public virtual void Init(Hive.EnemyInfo newEnemyInfo) {
        LogTo("Char.Base");

        ProcessName();

        // A null info means the unit was placed in the scene, not spawned, so PrePlaced builds the
        // info from the game object.
        enemyInfo = newEnemyInfo != null ? newEnemyInfo : Hive.EnemyInfo.PrePlaced(gameObject);
        data = enemyInfo.data;

        // Passing null tells OnDataChanged that this is the first assignment and not a morph.
        OnDataChanged(null);

        // Example: data.health 200 with a mission HealthMod of 1.5 gives a non-player 300 total
        // health.
        healthTotal = data.health * (this is Player ? 1.0f : Scene.Mission.HealthMod());

        speedBase = data.speed;
        // A small lift on spawn; Update adds a further 0.1 once, on the first frame.
        transform.position += Vector3.up * 0.05f;

        if (name.EndsWith("(Clone)")) {
            preplaced = true;
        }
        Util.RemoveClonePostfix(gameObject);

        health = healthTotal;
        affectedByGravity = Physics.gravity;
        localHitEffects = true;
        isInvulnerable = false;

        // These empty entries stay first in the delegate lists after the later += lines; GismoText
        // filters their empty results out.
        gizmoBase     = c => String.Empty;
        gizmoText     = c => String.Empty;
        gizmoSelected = c => String.Empty;

        originalWave = (Scene.Mission ? Scene.Mission.GetCurrentWave() : Singleton.data.waves.Values.First());

        animator = GetComponent<Animator>();

        // The four transition and state-change handlers are hooked up only when an Animator
        // exists, so those virtual methods never run for units without an Animator.
        if (animator != null) {
            animatorHelper = gameObject.GetOrAddComponent<AnimatorHelper>();
            animatorHelper.onBaseLayerTransitionStarted += OnBaseLayerTransitionStarted;
            animatorHelper.onSecondLayerTransitionStarted += OnSecondLayerTransitionStarted;
            animatorHelper.onBaseLayerStateChanged += OnBaseLayerStateChanged;
            animatorHelper.onSecondLayerStateChanged += OnSecondLayerStateChanged;
        }

        // Only humanoid rigs have a head bone through the Animator; a Chicken falls back to a
        // child found by name.
        headBone = animator != null && animator.isHuman ? animator.GetBoneTransform(HumanBodyBones.Head) : null;

        if (!headBone && this is Chicken) {
            headBone = Util.FindCustomChild(this, n => n.name.EndsWith("Object010")).transform;
        }

        // Eyes prefers the bounds of this collider, then the head bone, then 85 % of the capsule
        // height.
        _headCollider = headBone != null ? headBone.GetComponent<Collider>() : null;

        _capsuleCollider = GetComponent<CapsuleCollider>();

        // The object is snapped onto the nav mesh before the agent is added, and the agent takes
        // its size from the capsule and its speed from the randomized speedBase.
        if (movementType == MovementType.Agent || movementType == MovementType.AgentAnimator) {
            Util.PlaceOnNavMesh(gameObject);
            agent = gameObject.AddComponent<NavMeshAgent>();
            agent.radius = _capsuleCollider.radius;
            // The randomness is stored in speedBase itself, so MoveTo without a speed and Moving's
            // -1 default both use the randomized value.
            speedBase = Util.ApplyRandomness(speedBase, speedMaxRandomness);

            agent.speed = speedBase;
            agent.acceleration = acceleration;
            agent.angularSpeed = _rotationSpeed;
            agent.radius = Radius();
            agent.height = Height();
            agent.obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
            agent.autoRepath = true;
        }

        // Added for every movement type, with twice the capsule radius, so nav agents of other
        // units keep their distance from this one.
        var obstacle = gameObject.AddComponent<NavMeshObstacle>();
        obstacle.radius = _capsuleCollider.radius * 2.0f;
        obstacle.height = _capsuleCollider.height;

        if (movementType == MovementType.Unknown) {
            movementType = MovementType.CharController;
        }

        if (movementType == MovementType.Agent) {
            // With root motion off, agent.Move in OnUpdate is the only thing that moves an Agent
            // unit.
            animator.applyRootMotion = false;
        }

        if (movementType == MovementType.AgentAnimator) {
            // The agent neither moves nor turns the transform here; OnAnimatorMove applies root
            // motion instead, and the agent only gives the path and velocity.
            agent.updatePosition = agent.updateRotation = false;
        }

        // Bosses get a KillBoss component; IsBoss checks the same "boss" mod.
        group = (this is Player || this is Hostage || data.name.Contains("friend")) ? Group.Friend : Group.Enemy;
        if (data.HasMod("boss")) {
            gameObject.AddComponent<KillBoss>();
        }

        // The machine starts in Staying; Specify is the hook that turns a generic state request
        // into a concrete one before it is entered.
        states = new StateMachine<FullState>(new Staying(), OnEnter, this.OnUpdate, OnLeave,
                                         s => (FullState) Specify(s));

        gizmoBase = c => data.id;
        gizmoText += c => Util.ToStringShort(state);

        gizmoSelected += c => "plan: " + states.planStr;
        gizmoSelected += c => "history: " + states.historyStr;

        // Registers the unit with the scene; OnDestroy removes it again.
        Scene.AddChar(this);
    }

    /// <summary>
    /// The visual and status helpers are created here, so Outline, Report, SetStatus and Dissolve
    /// need Start to have run first. A boss shows a 15-second banner and status.
    /// </summary>
    protected virtual void Start()
    {
        _visual = gameObject.GetOrAddComponent<CharacterVisual>();
        _status = gameObject.GetOrAddComponent<CharacterStatus>();

        UpdateColliderSizes();

        if (IsBoss())
        {
            SetStatusText("[FFD571]" + Strings.GetString("BOSS") + "[-], [FF0000]" + Strings.GetString("DANGER!") + "[-]", 15.0f);
            SetStatus(CharacterStatus.Status.IsBoss, 15.0f);
        }
    }

    /// <summary>
    /// Unregisters from the scene before raising onDestroy, so listeners no longer find this unit
    /// in the scene's list.
    /// </summary>
    protected virtual void OnDestroy() {
        Scene.RemoveChar(this);
        onDestroy(this);
    }

    /// <summary>
    /// Makes the one-time 0.1 lift in Update happen only on the first frame.
    /// </summary>
    bool shiftedUp;

    protected virtual void Update() {

        if (!shiftedUp) {
            transform.position += Vector3.up * 0.1f;
            shiftedUp = true;
        }

        foreach (var flare in flares) {
            // t = 1 - clamp01(dot(-flare.up, camera.forward)) and brightness = lerp(1.5 *
            // original, 0, t): facing the camera straight on gives 1.5 times the original, a dot
            // of 0.5 gives 0.75 times, and side-on or away gives 0.
            flare.Key.brightness = Mathf.Lerp(1.5f * flare.Value, 0.0f, 1.0f - Mathf.Clamp01(Vector3.Dot(-flare.Key.transform.up, Scene.Camera.transform.forward)));
        }

        // Runs OnUpdate for the current state and handles any pending transitions.
        states.Update();
    }

    StringBuilder statesDebug = new StringBuilder();
    /// <summary>
    /// The Conditional attributes remove every call to this method unless RBC_CHEATS or
    /// UNITY_EDITOR is defined; it appends one line per call to statesDebug.
    /// </summary>
    [Conditional("RBC_CHEATS"), Conditional("UNITY_EDITOR")]
    protected void StatesDebug(string action, State state) {
        string state_name = state.GetType().Name;
        string stDebug = String.Format("{0} {1} {2}", action, state_name, Util.ToStringShort(state.GetType().Name));
        statesDebug.Append(stDebug + "\n");
        if (action == "update" && Util.DoRarely(state, state_name + "_update", 1.0f)) {
        }
    }


    /// <summary>
    /// Runs after animation has posed the bones, so the capsule follows the posed head and the bone
    /// scale changes in UpdateHiddenBones are set after the pose.
    /// </summary>
    protected virtual void LateUpdate() {
        UpdateColliderSizes();
        UpdateDismemberment();
        UpdateHiddenBones();
    }

    /// <summary>
    /// Only a request of exactly type Alive becomes Staying; subclasses of Alive pass through
    /// unchanged, and subclasses override this to choose their own states.
    /// </summary>
    protected virtual CharState Specify(CharState state) {
        if (state.GetType() == typeof(Alive)) {
            return new Staying();
        }
        return state;
    }

    protected virtual void OnEnter(CharState state) {
        if (state is Moving) {
            // Starting previousPos at the entry position keeps the first speed reading in OnUpdate
            // to the distance moved inside this state.
            previousPos = transform.position;
            _animatorSpeedSmoothed = 0.0f;
            _animatorAngleSmoothed = 0.0f;
            _animatorSpeed = 0.0f;

            if (movementType == MovementType.Agent || movementType == MovementType.AgentAnimator) {
                Moving moving = state as Moving;

                // -1 is the marker for "use speedBase".
                if (moving.speed == -1.0f) {
                    moving.speed = speedBase;
                }

                // A failed plan only draws a red debug line for 60 seconds; the unit stays in
                // Moving, and OnUpdate's path-status and timeout checks teleport it.
                var planned = PlanMovementTo(moving.to, moving.speed);
                if (!planned) {
                    Debug.DrawLine(transform.position, moving.to, Color.red, 60f);
                }
            }
        }

        // The collider is off and the shadow hidden for the whole jump; OnLeave turns both back
        // on.
        if (state is Jumping) {
            _capsuleCollider.enabled = false;
            ShowShadow(false);
        }

        if (state is Staying && movementType == MovementType.AgentAnimator) {
            _animatorSpeed = 0.0f;
        }

        // Plays on every entry into Staying, including the initial one, when hit sounds are
        // enabled in the quality settings.
        if (state is Staying && Singleton.quality.HitSoundsOnScene && exclamationSound != string.Empty) {
            Scene.EffectsManager.PlayCachedSound(exclamationSound, transform.position);
        }

        // Shared by Dying, Dead and Appearing: movement stops, the collider is disabled and the
        // agent stops avoiding other units until OnLeave restores it.
        if (state is NotAlive) {
            StopMovement();

            _capsuleCollider.enabled = false;
            if (agent) {
                agent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
            }

            // Non-robot, non-player units start dissolving; an explosion adds 0.5 to the delay. A
            // tutorial Chicken reports its death at once and detaches from its parent.
            if (state is Dying) {
                if (!IsRobot() && !(this is Player)) {
                    Dissolve(GetDisappearanceTime(), disappearanceDelay + (lastDamageInfo is ExplosionInfo ? 0.5f : 0.0f), disappearanceColor);
                }

                if (Tutorial.IsRunning() && this is Chicken) {
                    ReportUpwards("OnCharacterDying", this);
                    gameObject.SetParent(null);
                }
            }
            // Both messages are sent here, so a receiver sees OnCharacterDying even when the Dying
            // branch did not send it. Non-players are destroyed, and the return skips Animate.
            if (state is Dead) {
                ReportUpwards("OnCharacterDying", this);
                ReportUpwards("OnCharacterDead", this);

                OnDead();
                if (!(this is Player)) {
                    DestroyMyself();
                    return;
                }
            }
        }

        // Animate is called with firstRun true on each state entry; OnUpdate calls it with false
        // every frame.
        if (state is FullState) {
            Animate(true);
        }
    }

    /// <summary>
    /// With a parent, the message climbs the hierarchy; with no parent, it goes to the mission
    /// object; with neither, it is dropped. DontRequireReceiver avoids an error when nothing
    /// handles it.
    /// </summary>
    void ReportUpwards(string method, object arg) {
        if (transform.parent != null) {
            SendMessageUpwards(method, arg, SendMessageOptions.DontRequireReceiver);
        } else if (Scene.Mission != null) {
            Scene.Mission.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Branches in turn for morphing, regeneration and delayed death, then movement, jumping, death
    /// handling and animator parameters; the Done calls return early so nothing else runs that
    /// frame.
    /// </summary>
    protected virtual void OnUpdate(CharState state) {
        if (state is Alive) {
	        // With "hp", morphValue is a percent: with morphValue 30 and health 140 of 500 (0.28 ≤
	        // 0.30) the unit morphs. With "time", a CountdownTimer of morphValue starts on the
	        // first Alive update and triggers the morph when it stops.
	        if (data.morph != string.Empty) {
		        bool needMorph = false;

		        if (data.morphCond == "hp") {
			        if (health/healthTotal <= data.morphValue/100) {
				        needMorph = true;
			        }
		        } else if (data.morphCond == "time") {
			        if (morphTimer == null) {
				        morphTimer = new CountdownTimer( data.morphValue );
			        }
			        if (!morphTimer.IsRunning()) {
				        needMorph = true;
				        morphTimer = null;
			        }
		        }

		        if (needMorph) {
			        EnemyData dataOld = data;

			        // Only data is swapped; healthTotal, health and speedBase keep their old
			        // values here.
			        data = Singleton.data.enemies[data.morphTo];

			        OnDataChanged(dataOld);
		        }
	        }

            // Example: total 500, rate 0.02 and a frame of 0.02 add 0.2 health.
            if (health < healthTotal) {
                health = Mathf.Min(healthTotal, health + healthTotal * Time.deltaTime * regenerationPerSecond);
            }

            // When OnDamage killed the unit while dying was disabled, the death is replayed here
            // on the first Alive update after _dyingEnabled becomes true again.
            if (_dyingEnabled && _delayedDying)
            {
                _delayedDying = false;
                OnDying();
            }
        }

        if (state is Moving) {
            Moving moving = state as Moving;

            if (movementType == MovementType.Agent || movementType == MovementType.AgentAnimator) {
                if (moving.stayOnEnd) {
                    // Arrival ignores height; within the radius the state is done, and the early
                    // return skips this frame's move.
                    if (Util.ZeroY(transform.position - moving.to).sqrMagnitude < _minDistanceToReachPoint * _minDistanceToReachPoint) {
                        states.Done();
                        return;
                    }
                }
            }

            // The step uses speed and direction from the previous measurement, before the lines
            // below refresh them.
            Vector3 Δp = speed * direction * Time.deltaTime;
            Δp += affectedByGravity * Time.deltaTime;

            // Measured speed: 0.05 moved in a 0.02 frame gives 2.5.
            speed = (transform.position - previousPos).magnitude/ Time.deltaTime;
            direction = (transform.position - previousPos).normalized;
	        previousPos = transform.position;

            // CharController moves the transform by the full step, gravity included; Agent passes
            // only the horizontal part to agent.Move.
            if (movementType == MovementType.CharController) {
                transform.position += Δp;
            }

            if (movementType == MovementType.Agent) {
                agent.Move(Util.ZeroY(Δp));
            }

            if (movementType == MovementType.AgentAnimator) {
                // The agent's horizontal velocity is turned into local space, and atan2(x, z)
                // gives the yaw: 0 straight ahead, +90 to the right. A local (1, 0, 1) gives 45°,
                // which is over 4°, so the speed parameter becomes 0.5.
                var vel = Util.ZeroY(agent.velocity).normalized;

                var rot = Quaternion.Inverse(transform.rotation);
                var localVelocity = rot * vel;

                _animatorAngle = Mathf.Atan2(localVelocity.x, localVelocity.z) * Mathf.Rad2Deg;
                _animatorSpeed = Mathf.Abs(_animatorAngle) > 4.0f ? 0.5f : 1.0f;

                // The body turns in code when the animation does not turn it or the yaw exceeds
                // the auto-rotate angle, but never while strafing; the yaw then eases toward 0 at
                // the rotation speed.
                if (!_isRotatedByAnimation || Mathf.Abs(_animatorAngle) > _minAbsAngleToAutorotate) {
                    if (!_isStrafe) {
                        Rotate(Quaternion.Euler(0.0f, _animatorAngle, 0.0f)*transform.forward, _rotationSpeed);
                        _animatorAngle = Mathf.MoveTowardsAngle(_animatorAngle, 0.0f, Time.deltaTime * _rotationSpeed);
                    }
                }
            }

            if (movementType == MovementType.Agent || movementType == MovementType.AgentAnimator) {
                // Once the agent has finished computing the path, a partial or invalid path
                // teleports the unit to its target while it stays in Moving.
                if (!agent.pathPending) {
                    if (agent.pathStatus != NavMeshPathStatus.PathComplete) {
                        TeleportTo(false, moving.to, transform.forward);
                    }
                }

                // If the time in this Moving state passes 30 (onslaught missions or a Chicken) or
                // 15 otherwise, the unit is teleported to its target.
                var limit = Scene.Mission.mission.IsOnslaught() || this is Chicken ? 30 : 15;  
                if (moving.time > limit) {
                    TeleportTo(false, moving.to, transform.forward);
                }
            }

        }

        if (state is Jumping) {
            Jumping jumping = state as Jumping;

            if (jumping.move) {
                // Velocity is updated before position; gravity is a signed scalar along up, so
                // -9.8 with a 0.02 frame removes 0.196 of upward speed each frame.
                jumping.velocity += Vector3.up * jumping.gravity * Time.deltaTime;

                transform.position += jumping.velocity * Time.deltaTime;
            }
        }

        // A duration of 0 means no ragdoll yet. When MaybeRagdoll succeeds, duration becomes the
        // disappearance time and the Animator is switched off so physics moves the bones; while it
        // returns false, this is tried again every frame.
        if (state is NotAlive) {
            if (state.duration == 0.0f) {
                if (MaybeRagdoll()) {
                    state.duration = GetDisappearanceTime();
                    if (animator) {
                        animator.enabled = false;
                    }
                }
            }
            // Dying ends at GetDyingDuration (3, or 7 on surrender) or when a ragdoll's duration
            // runs out, whichever comes first; Done lets the machine move on to the Dead state
            // that OnDying queued.
            if (state is Dying) {
                if (state.time > GetDyingDuration()) {
                    states.Done();
                    return;
                }

            }
            if (state is Dying && state.duration != 0.0f && state.progress >= 1.0f) {
                states.Done();
                return;
            }

            // isDying stays true only until the dying animation has started, so the animator does
            // not re-enter it.
            if (animator != null) {
                animator.SetBool(_isDyingHash, state is Dying && !(state as Dying).animationStarted);
                animator.SetInteger(_deathTypeHash, (int)_deathType);
            }
        }

        // Smoothing rates: yaw at the rotation speed, speed at 1 per second (0 to 1 takes a
        // second) and strafe blend at 4 per second (a full switch in 0.25 s).
        if (state is FullState) {
            if (movementType == MovementType.AgentAnimator) {
                _animatorAngleSmoothed = Util.NormAngle(Mathf.MoveTowardsAngle(_animatorAngleSmoothed, _animatorAngle, Time.deltaTime * _rotationSpeed * 1.0f));
                _animatorSpeedSmoothed = Mathf.MoveTowards(_animatorSpeedSmoothed, _animatorSpeed, Time.deltaTime * 1.0f);
                _isStrafeSmoothed = Mathf.MoveTowards(_isStrafeSmoothed, _isStrafe ? 1.0f : 0.0f, Time.deltaTime * 4.0f);

                animator.SetFloat(_speedHash, _animatorSpeedSmoothed);
                animator.SetFloat(_moveYawHash, _animatorAngleSmoothed);
                animator.SetFloat(_isStrafeHash, _isStrafeSmoothed);
            }

            Animate(false);
        }
    }

    protected virtual void OnLeave(CharState state) {
        if (state is Moving) {
            StopMovement();
        }

        // The jump always ends exactly at its target, whatever the integration reached; then the
        // shadow and collider come back.
        if (state is Jumping) {
            TeleportTo(false, (state as Jumping).to, transform.forward);
            ShowShadow(true);
            _capsuleCollider.enabled = true;
        }
        // Leaving NotAlive, as from Appearing, undoes what OnEnter turned off for NotAlive.
        if (state is NotAlive) {
            _capsuleCollider.enabled = true;
            if (agent) {
                agent.obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
            }
        }
    }

    public virtual void OnDamage(DamageInfo info) {

        // Units that are not Alive or are invulnerable ignore the hit completely: no health
        // change, no events, no statistics.
        if (!CanBeHurt()) {
            return;
        }

        lastDamageInfo = info;

        // Infinite damage kills outright and skips ModifyDamage and the health floor; actualDamage
        // keeps whatever value the info already carried.
        if (info.damage == float.PositiveInfinity) {
            health = 0.0f;
        } else {
            // The modified amount is stored on the info, so listeners and the damage totals below
            // see it and not the raw damage.
            info.actualDamage = ModifyDamage(info.damage, info);
            health -= info.actualDamage;
        }

        onDamage(this, info);
        Singleton.events.onDamage(info.source, this, info);

	    // dealtDamage for Hive
	    if (IsFriend()) {
		    Scene.Hive.realDamage += lastDamageInfo.actualDamage;
	    } else {
		    Scene.Hive.dealtDamage += lastDamageInfo.actualDamage;
	    }

        // Credits the attacker's running dealtDamage total, when there is a source.
        if (info.source != null)
        {
            info.source.dealtDamage += info.actualDamage;
        }

        // A survivor only gets OnHurt; a kill updates the active scanners, may start the bullet
        // camera and then dies now or later.
        if (health > 0.0f) {
            OnHurt();

        }
        else
        {
            // point scan
            Singleton.nui.hud.hudScan.UpdateActiveScanners();

            // bullet cam
            if (!BulletCamera.isBulletCameraExists && 
                    info.source is Player)
            {
                // The bullet camera starts only when none exists, a Player that is shooting at a
                // character kills a Bot, and the victim is a boss or the point-shooting tutorial
                // case with no enemies left.
                Player player = info.source as Player;
                if (player.shootingToCharacter && this is Bot)
                {
                    if (IsBoss()
                        || (Tutorial.pointShootingBulletCameraEnabled && Singleton.nui.hud.IsPlayerShootingWithPointShooting()
                            && Scene.Enemies.Count == 0))
                    {
                        Scene.MainCamera.gameObject.AddComponent<BulletCamera>().Init(player.GetMuzzle(player.inventory.weapon, 0).position,
                                                                                      player.shootingTo);
                    }
                }
            }

            // With dying disabled, the death is only flagged, and OnUpdate replays it later.
            if (_dyingEnabled)
            {
                OnDying();
            }
            else
            {
                _delayedDying = true;
            }
        }
    }

    /// <summary>
    /// Subclasses can clear this to put off OnDying; OnDamage and OnUpdate work together through
    /// _delayedDying.
    /// </summary>
    protected bool _dyingEnabled = true;
    bool _delayedDying;

    /// <summary>
    /// Gate at the top of OnDamage.
    /// </summary>
    protected virtual bool CanBeHurt() {
        return IsAlive() && !isInvulnerable;
    }

    protected virtual bool CanBePained(DamageInfo info) {
        return IsAlive();
    }

    protected virtual bool CanBeStunned(DamageInfo info) {
        return IsAlive() && (info.stunned || info.pained);
    }

    /// <summary>
    /// Hits on a SphereCollider are multiplied by the hit's critical modifier and hits on a
    /// CharacterController are not; then the health floor applies. Example: health 150, floor 100,
    /// damage 80 gives 50; with health 90 the result is -10, and the subtraction raises health back
    /// to 100.
    /// </summary>
    protected virtual float ModifyDamage(float damage, DamageInfo info) {
        {
            if (info is HitInfo) {
                HitInfo hit = (info as HitInfo);
                if (hit.hitObject && !(hit.hitObject.collider is CharacterController)) {
                    if (hit.hitObject.collider is SphereCollider) {
                        damage *= hit.criticalMod;
                    } else if (hit.hitObject.collider is CapsuleCollider) {
                    }
                }
            }

            if (minHealthPercent != 0.0f && health - damage < minHealthPercent * healthTotal) {
                damage = health - minHealthPercent * healthTotal;
            }

            return damage;
        }
    }

    /// <summary>
    /// Hit sound is played only when hit sounds are enabled in the quality settings.
    /// </summary>
    protected virtual void OnHurt() {
        if (Singleton.quality.HitSoundsOnScene && hitSound != string.Empty) {
            Scene.EffectsManager.PlayCachedSound(hitSound, transform.position);
        }
    }

    /// <summary>
    /// Plays the dying sound, raises the local onDying and the global onKill (with a null killer
    /// when no damage was recorded), then queues Dying followed by Dead.
    /// </summary>
    protected virtual void OnDying() {

        if (Singleton.quality.HitSoundsOnScene && dyingSound != string.Empty) {
            Scene.EffectsManager.PlayCachedSound(dyingSound, transform.position);
        }

        onDying(this);
        Singleton.events.onKill(lastDamageInfo != null ? lastDamageInfo.source : null , this, lastDamageInfo);
        states.Change(new Dying(), new Dead());
    }

    /// <summary>
    /// Runs when Dead is entered; unlike the hit and dying sounds, the death sound does not check
    /// the quality setting.
    /// </summary>
    protected virtual void OnDead() {
        PlayDeathEffect();
        if (deathSound != string.Empty) {
            Scene.EffectsManager.PlayCachedSound(deathSound, transform.position);
        }
    }

    /// <summary>
    /// The effect is placed at the chest bone when there is one, otherwise at the root, turned -90°
    /// about X, and destroyed after 10 seconds.
    /// </summary>
    protected void PlayDeathEffect() {
        if (deathEffect) {
            GameObject bone = (Util.FindChildInHierarchy(this, "chest_Bone"));

            var ob = Instantiate(deathEffect,
                            bone ? bone.transform.position : transform.position,
                            Quaternion.AngleAxis(-90, Vector3.right) * Quaternion.identity) as GameObject;

            Destroy(ob, 10.0f);
        }
    }

    /// <summary>
    /// Read by OnUpdate to end Dying and by Surrender to set the dissolve delay.
    /// </summary>
    virtual protected float GetDyingDuration()
    {
        return _deathType == DeathType.Surrender ? 7 : 3;
    }

    bool _isScanned;

    public bool IsScanned() {
        return _isScanned;
    }

    /// <summary>
    /// The base version only sets the flag that IsScanned returns; damageModifier is not used here.
    /// </summary>
    public virtual void Scan(float damageModifier)
    {
        _isScanned = true;
    }

	/// <summary>
	/// The base unit has no weak spot; IsWeakSpotHit returns false for a null collider.
	/// </summary>
	public virtual Collider GetWeakSpot() {
		return null;
	}

	public virtual int GetWeakSpotHits()
    {
        return 0;
    }

    /// <summary>
    /// Sets the agent speed and target, then asks the agent for a path. The target is replaced only
    /// when it is at least 0.1 away from the current one (0.05 away keeps it). Returns false when
    /// an unchanged target has no path and none pending, or when the path is invalid.
    /// </summary>
    protected bool PlanMovementTo(Vector3 point, float desiredSpeed) {
        agent.speed = desiredSpeed;
		agent.autoRepath = true;
	    Moving moving = state as Moving;
	    var newDest = (moving == null || Vector3.Distance(point, moving.to) >= 0.1f);
	    if (newDest) {
		    moving.to = point;
	    }
        agent.SetDestination(moving.to);

	    if (!newDest && !agent.hasPath && !agent.pathPending) {
		    return false;
	    }

        if (agent.pathStatus == NavMeshPathStatus.PathInvalid) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Clears the agent's path and velocity; CharController units are not touched, so their speed
    /// keeps its last value.
    /// </summary>
    protected void StopMovement() {
        if (movementType == MovementType.Agent || movementType == MovementType.AgentAnimator) {
            agent.Stop();
            agent.ResetPath();
            agent.velocity = Vector3.zero;

            speed = 0.0f;
        }
    }

    protected void RotateTo(Vector3 point, float angularSpeed) {
        Vector3 direction = Util.ZeroY(point - transform.position);
        Rotate(direction, angularSpeed);
    }

    /// <summary>
    /// Turns only around the vertical axis, by at most angularSpeed * deltaTime degrees per frame:
    /// 360 with a 0.02 frame gives 7.2°.
    /// </summary>
    protected void Rotate(Vector3 direction, float angularSpeed) {
        direction.y = 0.0f;

        bool instantly = true;
        if (!instantly) {
            transform.rotation = Quaternion.LookRotation(direction);
        } else {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction),
                                                          Time.deltaTime * angularSpeed);
        }
    }

    /// <summary>
    /// Unity calls this when the CharacterController runs into something. Non-kinematic rigidbodies
    /// are pushed horizontally along the move direction with a force of 700, unless the move points
    /// mostly down (y below -0.3), as when standing on them.
    /// </summary>
    void OnControllerColliderHit(ControllerColliderHit hit) {
        Rigidbody body = hit.collider.attachedRigidbody;

        if (body == null || body.isKinematic) {
            return;
        }

        if (hit.moveDirection.y < -0.3f) {
            return;
        }

        Vector3 pushDir = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z);
        pushDir *= 700.0f;
        body.AddForce(pushDir);
    }

    Vector3 previousPos;

    /// <summary>
    /// Called from Start and from every LateUpdate; subclasses override it to pass their own head
    /// margin and radius.
    /// </summary>
    protected virtual void UpdateColliderSizes() {
	    SetColliderSizes(0.25f, 0.2f);
    }

    /// <summary>
    /// Skipped without an Animator or head bone. World sizes are divided by the local Y scale: a
    /// head 1.6 above the root with a 0.25 margin at scale 1 gives height 1.85 and center 0.955
    /// (half plus 0.03).
    /// </summary>
    protected void SetColliderSizes(float headHeight, float radius) {
        if (!animator || !headBone) {
            return;
        }

	    float capsuleHeight = (Mathf.Max(0.0f, headBone.position.y - transform.position.y) + headHeight) / transform.localScale.y;
        _capsuleCollider.center = new Vector3(_capsuleCollider.center.x, capsuleHeight / 2.0f + 0.03f, _capsuleCollider.center.z);
        _capsuleCollider.height = capsuleHeight;
        _capsuleCollider.radius = radius / transform.localScale.y;
    }

    /// <summary>
    /// Gap between surfaces: centre distance minus both radii. A target without a Character uses
    /// its renderer bounds or 0.1. Example: 5 apart with radii 0.2 and 0.3 gives 4.5; overlapping
    /// units give a negative value.
    /// </summary>
    protected float GetIntermediateRange(GameObject target) {
        Character targetCharacter = target.GetComponent<Character>();
        float targetRadius = targetCharacter ? targetCharacter.Radius() : target.renderer ? target.renderer.bounds.extents.magnitude : 0.1f;
        return (target.transform.position - transform.position).magnitude - Radius() - targetRadius;
    }

    // experimental
    protected void DestroyMyself() {
        // onPreDestroy fires now; onDestroy follows later from OnDestroy, when Unity actually
        // destroys the object.
        onPreDestroy(this);
        Destroy(gameObject);
    }

    /// <summary>
    /// Sets the dissolve for a surrender: 1.2 seconds long, starting after 7 - 1.2 - 0.15 = 5.65,
    /// with a green tint.
    /// </summary>
    public virtual void Surrender()
    {
        _deathType = DeathType.Surrender;
        disappearanceTime = 1.2f;
        disappearanceDelay = GetDyingDuration() - disappearanceTime - 0.15f;
        disappearanceColor = new Color(0.25f, 0.75f, 0.25f, 0.0f);

	    // deathType has to be set before OnDying()
        OnDying();
    }

    protected virtual void ProcessName() {
        Util.RemoveClonePostfix(gameObject);
    }

    protected bool IsWeakSpotHit(Rigidbody weakSpot, Vector3 hitPoint) {
        return IsWeakSpotHit(weakSpot != null ? weakSpot.collider : null, hitPoint);
    }

    /// <summary>
    /// The offset's part along the camera's view is removed, so only the on-screen offset counts;
    /// it must be under 0.3 (0.09 squared) from the weak spot's bounds centre. An offset of (0.2,
    /// 0.2) across the view gives 0.08, a hit.
    /// </summary>
    protected bool IsWeakSpotHit(Collider weakSpot, Vector3 hitPoint) {
        if (weakSpot == null) {
            return false;
        }

        Vector3 heightCorrection = hitPoint - weakSpot.bounds.center;
        heightCorrection -= Vector3.Project(heightCorrection, Scene.Camera.transform.forward);

        return heightCorrection.sqrMagnitude < 0.09f;
    }
	#region animations


    /// <summary>
    /// Replays the first-run animation setup.
    /// </summary>
    protected virtual void OnActivate() {
        Animate(true);
    }


    /// <summary>
    /// The PlayAnimation overloads fill in speed 1, fade -1 (defaultFade) and queued false, and
    /// they work on the legacy Animation component.
    /// </summary>
    protected string PlayAnimationAndAddTime(params string[] animations) {
        return PlayAnimationAndAddTime(1.0f, animations);
    }

    protected string PlayAnimationAndAddTime(float speed, params string[] animations) {
        return PlayAnimationAndAddTime(-1.0f, speed, animations);
    }

    protected string PlayAnimationAndAddTime(float fadeDuration, float speed, params string[] animations) {
        return PlayAnimationAndAddTime(false, fadeDuration, speed, animations);
    }

    /// <summary>
    /// Adds the clip's real length to the state's duration: a 2-second clip at speed 0.5 adds 4;
    /// queued with a 0.3 fade it adds 3.7, because the crossfade overlaps the earlier clip.
    /// </summary>
    protected string PlayAnimationAndAddTime(bool queued, float fadeDuration, float speed, params string[] animations) {
        if (fadeDuration < 0.0f) {
            fadeDuration = defaultFade;
        }

        string choice = PlayAnimation(queued, fadeDuration, speed, animations);

        if (choice == string.Empty) {
            return string.Empty;
        }

        // Abs makes a negative playback speed still add a positive time.
        float time = Mathf.Abs(animation[choice].length / animation[choice].speed);
        state.duration += time - (queued ? Mathf.Min(fadeDuration, time) : 0.0f);

        return choice;
    }

    protected string PlayAnimation(params string[] animations) {
        return PlayAnimation(1.0f, animations);
    }

    protected string PlayAnimation(float speed, params string[] animations) {
        return PlayAnimation(-1.0f, speed, animations);
    }

    protected string PlayAnimation(float fadeDuration, float speed, params string[] animations) {
        return PlayAnimation(false, fadeDuration, speed, animations);
    }

    /// <summary>
    /// Picks one of the names at random and returns the choice, or an empty string when the
    /// Animation has no such state.
    /// </summary>
    protected string PlayAnimation(bool queued, float fadeDuration, float speed, params string[] animations) {
        if (fadeDuration < 0.0f) {
            fadeDuration = defaultFade;
        }

        string choice = animations.RandomFrom();

        if (!animation[choice]) {
            return string.Empty;
        }

        animation[choice].speed = speed;

        // A clip that is already playing is rewound, so a non-queued request restarts it instead
        // of doing nothing.
        if (!queued && animation[choice].weight > 0.0f) {
            animation.Rewind(choice);
        }

        // A zero fade plays at once; any other value crossfades.
        if (fadeDuration != 0.0f) {
            if (!queued) {
                animation.CrossFade(choice, fadeDuration);
            } else {
                animation.CrossFadeQueued(choice, fadeDuration);
            }
        } else {
            if (!queued) {
                animation.Play(choice);
            } else {
                animation.PlayQueued(choice);
            }
        }

        return choice;
    }

    protected string PlayAnimationQueued(params string[] animations) {
        return PlayAnimation(true, -1.0f, 1.0f, animations);
    }

    protected string PlayAnimationQueuedAndAddTime(params string[] animations) {
        return PlayAnimationAndAddTime(true, -1.0f, 1.0f, animations);
    }

    /// <summary>
    /// Hook for subclasses: called with true on each state entry and false on every update.
    /// </summary>
    protected virtual void Animate(bool firstRun) {

    }

    #endregion

    /// <summary>
    /// Compares the state's tag, not its name, with "Dying"; this is the hash that ends the isDying
    /// bool in OnUpdate.
    /// </summary>
    protected virtual void OnBaseLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to) {
	    if (to.tagHash == _DyingHash && state is Dying) {
		    (state as Dying).animationStarted = true;
	    }
    }

    protected virtual void OnSecondLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to) {
    }

    protected virtual void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo) {
    }

    protected virtual void OnSecondLayerTransitionStarted(AnimatorTransitionInfo transitionInfo) {
    }

    /// <summary>
    /// Having this callback makes the script apply root motion itself; during a jump OnUpdate moves
    /// the body instead.
    /// </summary>
    protected virtual void OnAnimatorMove() {
        if (!(state is Jumping)) {
            PlaceOnNavMesh();
        }
    }

    /// <summary>
    /// While the agent moves vertically (more than 0.01), the root position gets that vertical step
    /// and is sampled back onto the nav mesh; otherwise the root position is used as it is.
    /// Rotation always comes from root motion.
    /// </summary>
    protected virtual void PlaceOnNavMesh() {

        if (Mathf.Abs(agent.velocity.y) > 0.01f) {
            var pos = animator.rootPosition;
            pos.y += agent.velocity.y * Time.deltaTime;
            transform.position = Util.SamplePosition(pos);
        } else {
            transform.position = animator.rootPosition;
        }
        transform.rotation = animator.rootRotation;
    }

    /// <summary>
    /// Base text, then ": " only when the base is not empty, then every non-empty gizmoText result
    /// joined with ", ", as in "id: Moving".
    /// </summary>
    public string GismoText() {
        return gizmoBase(this) + (gizmoBase(this) != String.Empty ? ": " : String.Empty) + String.Join(", ", gizmoText.GetInvocationList().Select(f => ((Func<Character, string>) f)(this)).Where(s => s != String.Empty).ToArray());
    }

    /// <summary>
    /// Labels are drawn only in play mode, above the unit at its height; a selected unit also shows
    /// one line per gizmoSelected entry (plan and history).
    /// </summary>
    protected virtual void OnDrawGizmos() {
        if (!Application.isPlaying || this == null) {
            return;
        }

        var text = GismoText();
        Util.LabelInEditor(transform.position + transform.up * Height(), text);

        if (Util.IsSelectedInEditor(gameObject)) {
            var textDebug = "\n" + String.Join("\n", gizmoSelected.GetInvocationList().Select(f => ((Func<Character, string>) f)(this)).Where(s => s != String.Empty).ToArray());
            Util.LabelInEditor(transform.position + transform.up * Height(), textDebug);
        }
    }

    protected void OnDataChanged(EnemyData dataOld) {
        if (this is Player) {
            return;
        }

        if (dataOld == null && Scene.Mission) {

        }

        if (Scene.Mission && Scene.Mission.mission.IsOnslaught()) {

        }
    }

    /// <summary>
    /// Adds the capsule's local centre offset to the position without rotating or scaling it.
    /// </summary>
    public Vector3 Center() {
        return transform.position + _capsuleCollider.center;
    }

    /// <summary>
    /// Point at a fraction of the capsule height straight above the root; Eyes uses 0.85 as its
    /// last fallback.
    /// </summary>
    public Vector3 PartialHeight(float progressToTop) {
        return transform.position + Vector3.up * _capsuleCollider.height * progressToTop;
    }

    public Vector3 Eyes() {
	    return _headCollider != null ? _headCollider.bounds.center : headBone != null ? headBone.position : PartialHeight(0.85f);
    }

    public virtual float Height() {
        return _capsuleCollider.height;
    }

    public float Radius() {
        return _capsuleCollider.radius;
    }

    public bool IsAlive() {
        return state is Alive;
    }

    public bool IsNotAlive() {
        return state is NotAlive;
    }

    public bool IsFriend() {
        return group == Group.Friend;
    }

    public bool IsEnemy() {
        return group == Group.Enemy;
    }

    /// <summary>
    /// Friends and enemies are the only groups, so this is true for any two friends or any two
    /// enemies.
    /// </summary>
    public bool IsSameGroupAs(Character character) {
        return group == character.group;
    }

    public void MoveTo(Vector3 point) {
        MoveTo(point, speedBase);
    }

    /// <summary>
    /// The target is sampled onto the nav mesh before Moving is entered, and OnEnter then plans the
    /// path with the given speed.
    /// </summary>
    public virtual void MoveTo(Vector3 point, float speed) {
	    point = Util.SamplePosition(point);
        states.Change(new Moving(point, true, speed));
        Util.PlaceOnNavMesh(gameObject);
    }

    /// <summary>
    /// Only a moving unit is switched to Staying; any other state is left alone.
    /// </summary>
    public void Stop() {
        if (state is Moving) {
            states.Change(new Staying());
        }
    }

    public bool IsMoving() {
        return state is Moving;
    }

    /// <summary>
    /// Needs an Animator, since it interrupts target matching first. The agent is disabled while
    /// the transform is set, so the agent does not keep its old position; a unit still Moving gets
    /// its path planned again.
    /// </summary>
    public void TeleportTo(bool stay, Vector3 position, Vector3 forward) {
        animator.InterruptMatchTarget(false);

        if (stay) {
            states.Change(new Staying());
        }

        if (movementType == MovementType.Agent || movementType == MovementType.AgentAnimator) {
            agent.enabled = false;
        }

        transform.position = Util.SamplePosition(position);
        transform.forward = forward;

        if (movementType == MovementType.Agent || movementType == MovementType.AgentAnimator) {
            agent.enabled = true;
        }

        Moving moving = state as Moving;
        if (moving != null) {

            if (movementType == MovementType.Agent || movementType == MovementType.AgentAnimator) {
                PlanMovementTo(moving.to, moving.speed);
            }
        }
    }

    /// <summary>
    /// chicken: average of the three damage values weighted by the three counts, so counts (2, 1,
    /// 1) and damage (10, 20, 40) give 80 / 4 = 20. sniper: shot damage over the full shot cycle.
    /// grenade: blend by throw chance, so 25 gives 0.75 * dps + 0.25 * the grenade rate. The sniper
    /// and grenade cases read Scene.Mission.
    /// </summary>
    public static float GetDps(EnemyData e) {
        if (e.HasMod("chicken")) {
            float n1 = e.GetParam<float>("chicken", 0, 1.0f);
            float n2 = e.GetParam<float>("chicken", 1, 1.0f);
            float n3 = e.GetParam<float>("chicken", 2, 1.0f);

            float d1 = e.GetParam<float>("chicken", 3, 1.0f);
            float d2 = e.GetParam<float>("chicken", 4, 1.0f);
            float d3 = e.GetParam<float>("chicken", 5, 1.0f);

            return (d1 * n1 + d2 * n2 + d3 * n3)/(n1 + n2 + n3);
        }
        if (e.HasMod("sniper")) {
            return e.GetParam<float>("sniper", 0, 100.0f)
				/ (e.rBeforeShoot + e.tPreShoot * (1.0f + Scene.Mission.PreShootTimeMod(true)) + e.tShoot + e.tPostShoot + e.tAfterShoot + e.tCovered);
        }
        if (e.HasMod("grenade")) {
            float threwChance = e.GetParam<float>("grenade", 1, 100.0f) / 100.0f;

            float threwDps = e.GetParam<float>("grenade", 0, 100.0f)
                    / (e.GetParam<float>("grenade", 3, e.tPreShoot * (1.0f + Scene.Mission.PreShootTimeMod(false))) + e.GetParam<float>("grenade", 4, e.tShoot) + e.GetParam<float>("grenade", 5, e.tPostShoot) + e.tCovered);

            return e.dps * (1.0f - threwChance) + threwDps* threwChance;
        }

        return e.dps;
    }

    /// <summary>
    /// These wrappers pass calls to the helpers created in Start.
    /// </summary>
    public void Outline(float duration, Color color) {
        _visual.Outline(duration, color, true);
    }

    protected virtual void Report(string text)
    {
        _status.Report(text);
    }

    protected void ReportQuick(string text)
    {
        _status.ReportQuick(text);
    }

    protected void SetStatus(CharacterStatus.Status status, float duration)
    {
        _status.SetStatus(status, duration);
    }

    protected void SetStatusText(string text, float duration)
    {
        _status.SetStatusText(text, duration);
    }

    /// <summary>
    /// Parameter IDs are hashed once, so the per-frame animator calls avoid string lookups.
    /// </summary>
    static readonly int _isDyingHash = Animator.StringToHash ("isDying");
    static readonly int _speedHash = Animator.StringToHash ("speed");
    static readonly int _moveYawHash = Animator.StringToHash ("moveYaw");
    static readonly int _isStrafeHash = Animator.StringToHash ("isStrafe");

    static readonly int _DyingHash = Animator.StringToHash ("Dying");
    static readonly int _deathTypeHash = Animator.StringToHash ("deathType");

    protected void Dissolve(float disappearanceTime, float delay, Color color) {
        _visual.Dissolve(disappearanceTime, delay, color);
    }

    protected void Dissolve<R>(float disappearanceTime, float disappearanceDelay, Color color) where R : Renderer {
        _visual.Dissolve<R>(disappearanceTime, disappearanceDelay, color);
    }

    protected void SetShadowAdaptiveMode(bool flag) {
        _visual.SetShadowAdaptiveMode(flag);
    }

    protected void ShowShadow(bool show) {
        _visual.ShowShadow(show);
    }

    /// <summary>
    /// Maps each flare made in Awake to its starting brightness.
    /// </summary>
    protected Dictionary<LensFlare, float> flares = new Dictionary<LensFlare, float>();

    public string GetName() {
        return data.uiName;
    }

    public bool IsRobot() {
        return data.HasMod("robot");
    }

    /// <summary>
    /// Checked by the object's name, not by a data mod like IsRobot.
    /// </summary>
    public bool IsRobotHeavy() {
        return name.Contains("Robot2");
    }

    public bool IsBoss() {
        return data.HasMod("boss");
    }

    public bool IsSniper() {
        return data.HasMod("sniper");
    }

    /// <summary>
    /// Start time of the last entry in the machine's history; TimeLived measures from it.
    /// </summary>
    public float TimeStarted() {
        return states.xhistory.Last().startTime;
    }


    public float TimeLived() {
        return Time.time - TimeStarted();
    }

    public bool HasLaserSight() {
        return IsSniper();
    }

    #region damage logic
    /// <summary>
    /// Non-sniper damage is auto-balanced first. plannedDamage includes the transferred damage, but
    /// the Hive's plan adds only the new damage; shotsLeft is the sum of the shots expected from
    /// every weapon.
    /// </summary>
    protected void PlanShooting(float damage, float damageTransfered, params Weapon[] arms) {
        if (IsSniper()) {

        } else {
            damage = Scene.Mission.AutoBalance(damage);
        }

        plannedDamage = damage + damageTransfered;
        Scene.Hive.plannedDamage += damage;

		shotsLeft = 0;
		// Non-sniper shot count is floor(tShoot / (1/rateOfFire + (burst - 1)/burstRate)): tShoot
		// 3, rate 2, a burst of 3 at rate 10 gives 3 / 0.7, floored to 4 shots. Snipers use the
		// burst size.
		foreach (var arm in arms) {
			int tshotCount = 1;

			Firearm firearm = arm as Firearm;

			if (IsSniper()) {
				tshotCount = (firearm != null ? firearm.burstNumShots : 1);
			} else {
				//actually not the best way
				tshotCount = Mathf.FloorToInt(data.tShoot / ( 1.0f / arm.rateOfFire + (firearm != null && firearm.burstRateOfFire != 0.0f ? (firearm.burstNumShots - 1.0f) / firearm.burstRateOfFire : 0.0f)));
			}
			shotsLeft += tshotCount;
		}
    }

    /// <summary>
    /// Remaining damage budget for the current turn; each ProjectileDamage call removes one shot's
    /// share.
    /// </summary>
    protected float plannedDamage {
        get; // damage-damagedToCover // remaining damage in given case (character is thrown, etc)
        private set;
    }

    int shotsLeft { get; set; }

    public bool IsBallisticsUsed() {
        return !(this is Player);
    }

    /// <summary>
    /// Returns false when the shot should not count: same-group targets, covers in the list for the
    /// filter chosen from this unit's group, destroyed covers, obstacles not on the anti-projectile
    /// layer, and friendly covered Humans behind destructibles unless a sniper, drone or
    /// cannon-firing Chicken is shooting.
    /// </summary>
    public bool ProjectileHit(RaycastHit hit, Character toCharacter, Destructible toCover, GameObject toObstacle) {
        if (toCharacter) {
            if (IsEnemy() && toCharacter.IsEnemy() || IsFriend() && toCharacter.IsFriend()) {
                return false;
            }
        }

        if (toCover) {
            bool coveredInto = Scene.Mission.GetCovers(IsEnemy() ? Mission.CoverFilter.Friend : Mission.CoverFilter.Enemy).Any(c => c.GetDestructibles().Contains(toCover));

            if (coveredInto) {
                return false;
            }
        }

        if (toCover && toCover.IsDestroyed()) {
            return false;
        }

        if (toObstacle && toObstacle.layer != Const.LayerAntiProjectile) {
            return false;
        }

        //friendly robot (drone allready excluded due to self penetration)
        if (!IsSniper() && !(this is Drone)) {
            if (!(this is Chicken && (this as Chicken).IsShootingWithCannon())) {
                if (toCharacter is Human && toCharacter.IsFriend() &&
                          ((toCharacter as Human).IsCoveredIn() && (toCharacter as Human).GetCover().GetDestructibles().Any())) {

                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Shots go through cover only for snipers and for friendly drones.
    /// </summary>
    public bool ProjectilePiercing(RaycastHit hit, Character toCharacter, Destructible toCover, GameObject toObstacle) {
        if (IsSniper() && toCover) {
            return true;
        }
        //drone
        if (this is Drone && IsFriend() && toCover) {
            return true;
        }
        return false;
    }

    //Distribute ideal damage (plannedDamage) between different cases
    //1. Attacking from behind cover to non covered opposite unit: Amount of damage inflicted to target (correctDamage) is distributed between all shots which made this move (shotsLeft).
    //2. Attacking from any place to moving target: Amount of damage inflicted to target is then increased or decreased. Sniper ignores this condition. 
    //3. Attacking from any place to covered target: Attack is passed to cover (damage as well). Sniper ignores this condition.
    //4, Attacking from any place to non moving (standing) target: Amount of damage inflicted to target is equal to correct damage (damage ignoring non counting conditions or omitting attack while it is to much weak). Sniper ignores this condition.
    //5 . Special logic (drone boss).
    
    public float ProjectileDamage(Character toCharacter, Destructible toCover, bool toObstacle = false) {
        
        // Example: plannedDamage 100 and shotsLeft 4 give 25 for this shot, leaving 75 for 3
        // shots; the moving-target coefficient scales only the value returned, not the amount
        // removed from the budget.
        float correctDamage = 0.0f;
        float coefficient = 1.0f; // coefficient to multiply with
       	bool plannedDamageConsiderEnabled = true; // if we should subtract value of damage has been counted from plannedDamage right away
        
        //5.
        if (this is Drone && IsFriend() && toCharacter && toCharacter.data.HasMod("boss")) {
            // A friendly drone deals two-thirds of a boss's data health on its first hit and 0 on
            // later hits, outside the damage budget and shot count.
            if (!(this as Drone).damagedBosses.Contains(toCharacter)) {
                (this as Drone).damagedBosses.Add(toCharacter);
                return toCharacter.data.health * 2.0f / 3.0f / 1.0f;
            } else {
                return 0.0f;
            }
        }
        
        // 3.
        if (toCover) {
            // A cover found in the filtered list gets 0 damage but still uses up a shot; a sniper
            // hitting cover leaves the budget and shot count unchanged.
            coefficient = 1.0f;
            correctDamage = plannedDamage;
            bool coveredInto = Scene.Mission.GetCovers(IsEnemy() ? Mission.CoverFilter.Friend : Mission.CoverFilter.Enemy).Any(c => c.GetDestructibles().Contains(toCover));
            if (coveredInto) {
                correctDamage = 0;
            }
            if (IsSniper()) {
                plannedDamageConsiderEnabled = false;
            }
        } else if (toCharacter) {
            //2.

            correctDamage = plannedDamage;

            // The coefficient depends on the Hive's target being a moving Player, not on whether
            // toCharacter is that target.
            Character target = Hive.GetTarget(this);
            if (target is Player && target.IsMoving()) {
                coefficient = IsRobot() ? EnemyOption.damageToMovingRatioRobot : EnemyOption.damageToMovingRatio;
            }

        } else {

        }

        // With no shots left the result is 0; the cap keeps one shot from taking more than the
        // budget left.
        correctDamage = shotsLeft > 0 ? correctDamage / (float)shotsLeft : 0.0f; // distribution
        correctDamage = Mathf.Min(correctDamage, plannedDamage);

        // Budget and shot count are reduced before the coefficient is applied, so they track base
        // damage.
        if (plannedDamageConsiderEnabled) {
            plannedDamage -= correctDamage;
            --shotsLeft;
        }

        correctDamage *= coefficient;
        
        return correctDamage;
    }

    #endregion damage logic

    /// <summary>
    /// A time that was set explicitly wins; otherwise snipers get 5, robots 1.75 and everything
    /// else 1.
    /// </summary>
    float GetDisappearanceTime() {
        return disappearanceTime != 0.0f
            ? disappearanceTime
                : IsSniper()
                    ? 5.0f
                        : IsRobot()
                            ? 1.75f
                                : 1.0f;
    }

    /// <summary>
    /// Can only raise the time, never lower it.
    /// </summary>
    public void DisappearanceTimeAtLeast(float duration) {
        disappearanceTime = Mathf.Max(disappearanceTime, duration);
    }
    #region dismemberment logic

    /// <summary>
    /// Takes a random rigidbody and removes it only when Util finds a Rigidbody parent for it and
    /// no child with a Rigidbody, so only end limbs come off; otherwise it returns null.
    /// </summary>
    GameObject DismemberRandomRagdollLimb() {
        Rigidbody[] bodies = GetComponentsInChildren<Rigidbody>();
        if (bodies.Length == 0) {
            return null;
        }

        Rigidbody body = bodies[UnityEngine.Random.Range(0, bodies.Length)];
        Rigidbody bodyParent = Util.FindComponentInParents<Rigidbody>(body.gameObject);
        GameObject childWithBody = Util.FindChildWithComponent<Rigidbody>(body.gameObject);

        if (bodyParent && !childWithBody) {
            GameObject limb = body.gameObject;
            DismemberRagdollLimb(limb);

            return limb;
        }

        return null;
    }

    /// <summary>
    /// Physics for the limb and its children are removed, the bone is shrunk through the
    /// hidden-bones list, and robots also get a dismemberment effect aimed at the camera.
    /// </summary>
    void DismemberRagdollLimb(GameObject limb) {
        DisableRagdollLimb(limb);
        HideBone(limb.transform);
        if (IsRobot() && Scene.Exists()) {
            Scene.EffectsManager.OnRobotDismemberment(limb.transform.position, (Scene.MainCamera.transform.position - limb.transform.position).normalized);
        }
    }

    /// <summary>
    /// Recursively destroys the joint, rigidbody, colliders and flare on the limb and on each of
    /// its descendants.
    /// </summary>
    void DisableRagdollLimb(GameObject limb) {
        if (limb) {

            if (limb.GetComponent<CharacterJoint>()) {
                Destroy(limb.GetComponent<CharacterJoint>());
            }
            if (limb.GetComponent<Rigidbody>()) {
                Destroy(limb.GetComponent<Rigidbody>());
            }
            if (limb.GetComponent<SphereCollider>()) {
                Destroy(limb.GetComponent<SphereCollider>());
            }
            if (limb.GetComponent<BoxCollider>()) {
                Destroy(limb.GetComponent<BoxCollider>());
            }
            if (limb.GetComponent<CapsuleCollider>()) {
                Destroy(limb.GetComponent<CapsuleCollider>());
            }
            if (limb.GetComponent<LensFlare>()) {
                Destroy(limb.GetComponent<LensFlare>());
            }

            int childCount = limb.transform.GetChildCount();
            for (int i = 0; i < childCount; ++i) {
                DisableRagdollLimb(limb.transform.GetChild(i).gameObject);
            }
        }
    }

    void HideBone(Transform t) {
        // The array grows by one for each hidden bone.
        Array.Resize(ref _hiddenBones, _hiddenBones != null ? _hiddenBones.Length + 1 : 1);
        _hiddenBones[_hiddenBones.Length - 1] = t;
    }

    Transform[] _hiddenBones;
    static Vector3 InvisibleScale = Vector3.one * 0.005f;

    void UpdateHiddenBones() {
        if (_hiddenBones != null) {
            for (int i = 0; i < _hiddenBones.Length; i++) {
                // Destroyed bones test false and are skipped; the scale is set again each
                // LateUpdate.
                if (_hiddenBones[i]) {
                    _hiddenBones[i].localScale = InvisibleScale;
                }
            }
        }
    }

    /// <summary>
    /// Set in MaybeRagdoll, and only for robots.
    /// </summary>
    bool _isDismembermentAllowed;

    /// <summary>
    /// 0 means "not set", which makes GetDisappearanceTime use its defaults.
    /// </summary>
    [NonSerialized]
    float disappearanceTime = 0.0f;
    [NonSerialized]
    float disappearanceDelay = 0.0f;
    [NonSerialized]
    protected Color disappearanceColor = new Color(0.25f, 0.25f, 0.75f, 0.0f);

    void UpdateDismemberment() {
        if (_isDismembermentAllowed && Util.DoRarely(this, "UD", Util.Range(0.5f, 1.0f))) {
            // The condition runs the dismember call before checking i, so with i starting at 3 a
            // frame tries up to four limbs and stops at the first success.
            for (int i = 3; !DismemberRandomRagdollLimb() && i > 0; --i) {}
        }
    }

    /// <summary>
    /// Gravity is turned off and an upward force of mass * 0.125 is added, so each body gains 0.125
    /// of upward acceleration against drag 1.25, which makes the body rise slowly.
    /// </summary>
    void AscendRagdoll() {
        Rigidbody[] bodies = GetComponentsInChildren<Rigidbody>();
        if (bodies.Length > 0) {
            foreach (Rigidbody body in bodies) {
                body.useGravity = false;
                body.drag = 1.25f;
                ConstantForce force = body.gameObject.AddComponent<ConstantForce>();
                force.force = Vector3.up * body.mass * 0.125f;
            }
        }
    }

    /// <summary>
    /// A FixedJoint with no connected body fixes the hips to the world, pinning them until the
    /// joint is destroyed after the given time.
    /// </summary>
    protected void AddFixedJoint(float fixedJointLifeTime) {
        GameObject hips = Util.FindChildInHierarchy(this, "HIP_Bone");
        if (hips) {
            FixedJoint fixedJoint = hips.AddComponent<FixedJoint>();
            Destroy(fixedJoint, fixedJointLifeTime);
        }
    }

    protected void ApplyForces() {
        if (lastDamageInfo == null) {
            return;
        }

        Vector3 fromSourceDir = (lastDamageInfo.source ? transform.position - lastDamageInfo.source.transform.position : Vector3.zero);
        // A victim at least 2 above the source gets weakened limbs, a 0.75-second push on the hips
        // and chest away from the camera and upward, and a 1.75-second lift on the legs.
        if (fromSourceDir.y >= 2.0f) {

            string[] weakedBodyParts = new string[] { "L_thigh_Bone", "R_thigh_Bone", "L_shoulder_Bone", "R_shoulder_Bone" };
            foreach (string bodyPartName in weakedBodyParts) {
                GameObject bodyPart = Util.FindChildInHierarchy(this, bodyPartName);
                if (bodyPart) {
                    bodyPart.rigidbody.useGravity = false;
                    bodyPart.rigidbody.drag = 0.25f;
                }
            }

            string[] bodies = new string[] { "HIP_Bone", "chest_Bone" };
            foreach (string bodyName in bodies) {
                GameObject body = Util.FindChildInHierarchy(this, bodyName);
                if (body) {
                    ConstantForce force = body.AddComponent<ConstantForce>();
                    force.force = (-Scene.Camera.transform.forward + Vector3.up).normalized * 250.0f;
                    Destroy(force, 0.75f);
                }
            }

            string[] multed = new string[] { "L_leg_Bone", "R_leg_Bone" };
            foreach (string legName in multed) {
                GameObject bodyPart = Util.FindChildInHierarchy(this, legName);
                if (bodyPart) {
                    ConstantForce force = bodyPart.AddComponent<ConstantForce>();
                    force.force = Vector3.up * 50.0f;
                    Destroy(force, 1.75f);
                }
            }
        } else {
            // Otherwise a single impulse along up plus the camera's forward hits the chest or the
            // head with equal odds, sized mass times 5–10 for robots and 10–20 for others.
            float force = IsRobot() ? UnityEngine.Random.Range(5.0f, 10.0f) : UnityEngine.Random.Range(10.0f, 20.0f);
            GameObject ter;
            if (Util.Chance(50.0f)) {
                ter = Util.FindChildInHierarchy(this, "chest_Bone");
            } else {
                ter = Util.FindChildInHierarchy(this, "head_Bone");
            }
            if (ter && ter.rigidbody) {
                ter.rigidbody.AddForce((Vector3.up + Scene.Camera.transform.forward) * ter.rigidbody.mass * force, ForceMode.Impulse);
            }
        }
    }

    void ExplosionRagdoll() {
        if (lastDamageInfo is ExplosionInfo) {
            ExplosionInfo info = (lastDamageInfo as ExplosionInfo);

            Vector3 dir = transform.position - info.epicenter;
            float dis = dir.magnitude;
            // Force falls linearly from 50 at the epicentre to 0 at 10 away: distance 4 gives
            // InverseLerp 0.6 and a force of 30; the push direction is weighted three units
            // upward.
            float force = 50.0f * Mathf.InverseLerp(10.0f, 0.0f, dis);
            GameObject ter = Util.FindChildInHierarchy(this, "chest_Bone");
            if (ter && ter.rigidbody) {
                
               ter.rigidbody.AddForce((Vector3.up * 3.0f + dir).normalized * ter.rigidbody.mass * force, ForceMode.Impulse);
            }
        }
    }

    /// <summary>
    /// Returns false for the Player, a surrender or a unit with no rigidbodies; otherwise it
    /// switches bodies to physics on the ragdoll layer, picks a force style, hides overlays, drops
    /// a Human's weapon and returns true.
    /// </summary>
    protected bool MaybeRagdoll() {
        if (this is Player) {
            return false;
        }

        if (_deathType == DeathType.Surrender) {
            return false;
        }

        Rigidbody[] bodies = GetComponentsInChildren<Rigidbody>();
        if (bodies.Length == 0) {
            return false;
        }

        foreach (Rigidbody body in bodies) {
            body.isKinematic = false;
            Util.SetLayer(body.gameObject, Const.LayerRagdoll);
        }

        // Movement carries over only above speed 2: a unit moving at 4 along X gives each body a
        // velocity of 3.
        Vector3 bodyMoveDir = direction * speed;
        if (bodyMoveDir.magnitude > 2.0f) {
            foreach (Rigidbody body in bodies) {
                body.velocity = bodyMoveDir * 0.75f;
            }
        }

        // Explosions take priority; a scanned informant Bot that is not a robot floats upward;
        // every other unit gets the hit forces, and robots are also pinned and allowed to
        // dismember.
        if (lastDamageInfo is ExplosionInfo) {
            ExplosionRagdoll();
        } else if (!IsRobot() && this is Bot && (this as Bot).IsScanned() && (this as Bot).IsInformant()) {
            AscendRagdoll();
        } else {
            _isDismembermentAllowed = IsRobot();
            if (_isDismembermentAllowed) {
                AddFixedJoint(0.5f);
            }
            ApplyForces();
        }

        // Overlays are hidden and the shadow switched to adaptive mode once the body is a ragdoll.
        Singleton.visual.HideOverlays(gameObject);

        Human human = (this as Human);
        if (human && human.humanWeapon) {
            human.humanWeapon.DropWeapon();
        }

        SetShadowAdaptiveMode(true);

        if (disappearanceTime != 0.0f) {
	        disappearanceTime = 5.0f;
            if (this is Human && (this as Human).IsRobot()) {
                disappearanceTime = 1.5f;
            }
        }

        return true;
    }

    #endregion dismemberment logic
}
