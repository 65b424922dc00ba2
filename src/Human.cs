/*
 * Runs a cover-based humanoid fighter with two state machines: the inherited full-body machine,
 * and an upper-body machine for firing, reloading and throwing. Both machines send enter, update
 * and leave through the same OnEnter, OnUpdate and OnLeave overrides, which dispatch on the
 * state's type. Cover moves are planned as sequences, such as moving to cover, covering in,
 * covered in, covering out and covered out, and animator state and transition callbacks, matched
 * by hashed tags, finish each step. Each frame Update ticks the upper machine before the base, and
 * for non-players LateUpdate bends the spine and chest so the muzzle points at shootingTo, setting
 * the flag that CanActuallyShoot returns. A grenade throw first puts a beacon in the hand, then
 * either launches a real projectile on the release animation or, if the throw is cut short, drops
 * one with the hand's captured motion.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Bool = ReactedVariable<bool>;

public class Human : Character, IShooter
{
	/// <summary>
	/// Each event starts with a no-op handler, so it can be raised without a null check; this one
	/// fires when a Reloading upper state is left.
	/// </summary>
	public event Action<Character> onReloadingFinished = _ => {};
	/// <summary>
	/// Raised on entering any CoverAny state.
	/// </summary>
	public event Action<Character> onCoverStateChange = _ => {};
	public event Action<Character> onWeaponShot = _ => {};
	
	/// <summary>
	/// Ordered list of covers; left and right cover moves step to the entry at index minus or plus
	/// one from the current cover.
	/// </summary>
	protected List<Cover> covers;
	
	//----
	
	protected StateMachine<Character.UpperState> upperStates {get; private set;}
	protected Character.UpperState upperState {get {return upperStates.current;}}
	public HumanInventory inventory {get; private set;}
	public HumanWeapon humanWeapon {get; private set;}
	
	public bool wantToShoot {get; protected set;} // shortcut for IsInCover() && upperState is Firing
	protected bool isShooting {get; set;} // for what weapon is aiming to regardless of IsInCover()
	public Vector3 shootingTo {get; protected set;}
	public GameObject shootingToObject {get; protected set;}
	public Character shootingToCharacter {get; protected set;}
	protected bool wantToReload {get; private set;}
	protected float _aimingIKWeight;
	/// <summary>
	/// Blend weights from 0 to 1 for vertical (pitch) and horizontal (yaw) bone correction, moved
	/// each LateUpdate toward their targets at 5 per second up and 10 per second down.
	/// </summary>
	public float procAimingAnimWeightV {get {return _procAimingAnimWeightV;}}
	float _procAimingAnimWeightV;
	public float procAimingAnimWeightH {get {return _procAimingAnimWeightH;}}
	float _procAimingAnimWeightH;
	/// <summary>
	/// Last computed bone angles, reused instead of recomputed when the bone functions run in read
	/// mode.
	/// </summary>
	float _lastSpineAngleV;
	float _lastSpineAngleH;
	float _lastChestAngleV;
	float _lastChestAngleH;
	Transform _spine;
	Transform _chest;
	/// <summary>
	/// Set at the end of UpdateProceduralAimingAnimation once the required aiming weights reach
	/// 0.9.
	/// </summary>
	bool procAimingReadyToShoot;
	Cover _currentCover;
	/// <summary>
	/// Reset to float.MaxValue on every full-state update unless the character is moving to a
	/// cover, and fed to the animator as distanceToCover.
	/// </summary>
	float _distanceToCover = float.MaxValue;

	/// <summary>
	/// Hashes are computed once; each name must match a parameter, state or tag name in the
	/// animator controller.
	/// </summary>
	static int _actionHash = Animator.StringToHash("action");
	static int _aimingPlaceDistanceHash = Animator.StringToHash("aimingPlaceDistance");
	static int _coveredInHash = Animator.StringToHash("CoveredIn");
	static int _coveredOutHash = Animator.StringToHash("CoveredOut");
	static int _distanceToCoverHash = Animator.StringToHash("distanceToCover");
	static int _enterDirectionHash = Animator.StringToHash("enterDirection");
	static int _fearedHash = Animator.StringToHash("Feared");
	static int _isAimingHash = Animator.StringToHash("isAiming");
	static int _isAimingPlaceLowHash = Animator.StringToHash("isAimingPlaceLow");
	static int _isCoveredHash = Animator.StringToHash("isCovered");
	static int _isCoverLowHash = Animator.StringToHash("isCoverLow");
	static int _isCoverNakedHash = Animator.StringToHash("isCoverNaked");
	static int _isCoverRightHash = Animator.StringToHash("isCoverRight");
	static int _jumpHash = Animator.StringToHash("jump");
	static int _jumpingEndHash = Animator.StringToHash("Jumping.End");
	static int _jumpingMiddleHash = Animator.StringToHash("Jumping.Middle");
	static int _jumpingStartHash = Animator.StringToHash("Jumping.Start");
	static int _jumpRangeHash = Animator.StringToHash("jumpRange");
	static int _makeShotHash = Animator.StringToHash("makeShot");
	static int _matchCoverOutHash = Animator.StringToHash("MatchCoverOut");
	static int _randomPercentHash = Animator.StringToHash("randomPercent");
	static int _reloadedHash = Animator.StringToHash("reloaded");
	static int _returningInCoverHash = Animator.StringToHash("ReturningInCover");
	static int _shootingHash = Animator.StringToHash("Shooting");
	static int _stunHash = Animator.StringToHash("Stun");
	static int _takingCoverHash = Animator.StringToHash("TakingCover");
	static int _wasThrownHash = Animator.StringToHash("WasThrown");
	static int _winHash = Animator.StringToHash("Win");

	/// <summary>
	/// Written to the "action" integer parameter; FinishAnimatorAction writes 0, and the Feared
	/// state and Stun transition write -1.
	/// </summary>
	protected enum AnimatorActions {Reload = 1, ChangeWeapon = 2, Throw = 3, Stun = 4, Fear = 5, Win = 6, Pain = 7}
	
	//--
	
	public override void Init(Hive.EnemyInfo newEnemyInfo) {
		// Assigned before base.Init runs, so the base initialisation already sees the
		// agent-animator movement type.
		movementType = MovementType.AgentAnimator;
		
		base.Init(newEnemyInfo);
		LogTo("Char.Human");
		inventory = gameObject.GetOrAddComponent<HumanInventory>();
		humanWeapon = gameObject.GetOrAddComponent<HumanWeapon>();

		// The upper machine starts in UpperNone, and its specifier goes through Specify, so
		// full-body overrides also apply to upper states.
		upperStates = new StateMachine<Character.UpperState>(
			new UpperNone(),
			OnEnter, OnUpdate, OnLeave,
			s => (Character.UpperState)Specify((Character.CharState)s));
		// The gizmo label shows the upper state only when it is not UpperNone.
		gizmoText += c => upperState is UpperNone ? string.Empty : upperState.ToStringShort();
		gizmoSelected += c => "u-plan: " + upperStates.planStr;
		gizmoSelected += c => "u-history: " + upperStates.historyStr;
	}
	
	protected override void Start() {
		// The spine and chest bones are looked up by name once, and procedural aiming rotates them
		// on every LateUpdate.
		var spine = this.FindChildInHierarchy("spine_Bone");
		_spine = spine.transform;
		
		var chest = this.FindChildInHierarchy("chest_Bone");
		_chest = chest.transform;

		base.Start();
	}

	protected override void Update() {
		// The upper machine updates first, so a reload or throw started there is in place before
		// the base update runs.
		upperStates.Update();
		base.Update();
	}

	//--
	
	bool IsDuringShooting() {
		// True while either animator layer plays an animation tagged Shooting.
		return animatorHelper.IsFirstLayerPlayingAnimWithTag(_shootingHash) || animatorHelper.IsSecondLayerPlayingAnimWithTag(_shootingHash);
	}
	
	void MakeBoneOrthogonalToGround(Transform bone) {
		var bonePos = bone.position;
		var boneForward = bone.forward;
		var boneRight = bone.right * -1f;
		var boneUp = bone.up * -1f;

		var up = Vector3.up;
		var other = Vector3.Cross(boneRight, up);
		other.Normalize();

		var angleH = Firearm.GetAngle(up, boneRight , other);
		bone.Rotate(other, -angleH * (_procAimingAnimWeightV + _procAimingAnimWeightH)/2f, Space.World);
	}
	
	/// <summary>
	/// Computes the yaw angle between the barrel's aiming axis (its negative up) and the target
	/// direction projected onto the barrel's right/negative-up plane, then turns the bone about its
	/// negated right axis by angle × yawFactor × horizontal weight. In read mode it skips the
	/// computation and reuses lastAngleH.
	/// </summary>
	void YawBone(Transform barrel, Transform bone, float yawFactor, bool lastAngleReadMode, ref float lastAngleH) {
		var bonePos = bone.position;
		var boneForward = bone.forward;
		var boneRight = bone.right * -1f;
		var boneUp = bone.up * -1f;
		
		if (!lastAngleReadMode) {
			// следим за поворотом ствола по горизонтали
			var barrelPos = barrel.position;
			var barrelRight = barrel.right;
			var barrelForward = barrel.forward;
			var barrelForwardInv = -barrel.up; // yes, confusingly, "up" is the "inverse forward"
			var shootingToDir = shootingTo - barrel.position;
			var shootingToDirN = shootingToDir.normalized;
			// направленние из ствола на цель, проецируем на плоскость ствола, сделанную из правого и обратного forward ствола
			var projected = barrelRight * Vector3.Dot(barrelRight, shootingToDirN) + barrelForwardInv * Vector3.Dot(barrelForwardInv, shootingToDirN);
			projected.Normalize();
			
			// считаем с какой скоростью крутить кость, чтобы ствол смотрел на цель по горизонтали
			lastAngleH = Firearm.GetAngle(projected, barrelForwardInv , barrelForward); // ... "forward" is the up
			
			// In any cover state the yaw is capped at 45° and the whole body turns toward the
			// target at 180°/s. For example, 60° with deltaTime 0.02 is capped to 45, the body
			// turns 3.6° the other way, and the stored angle becomes 41.4.
			var r = state is CoverAny;
			if (r && Mathf.Abs(lastAngleH) > 45) {
				lastAngleH = Mathf.Sign(lastAngleH) * 45;
				var m = -Mathf.Sign(lastAngleH) * 180 * Time.deltaTime;
				transform.Rotate(Vector3.up, m, Space.World);
				lastAngleH += m;
			}
		}

		bone.Rotate(boneRight, -lastAngleH * yawFactor * _procAimingAnimWeightH, Space.World);
	}
	
	/// <summary>
	/// Same scheme as YawBone for pitch: the target direction is projected onto the barrel's
	/// forward/negative-up plane, so sideways rotation does not count, and the bone turns about its
	/// forward axis scaled by pitchFactor and the vertical weight.
	/// </summary>
	void PitchBone(Transform barrel, Transform bone, float pitchFactor, bool lastAngleReadMode, ref float lastAngleV) {
		var bonePos = bone.position;
		var boneForward = bone.forward;
		var boneRight = bone.right * -1f;
		var boneUp = bone.up * -1f;

		// следим за поворотом ствола по вертикали
		if (!lastAngleReadMode) {
			// считаем с какой скоростью крутить кость, чтобы ствол смотрел на цель по вертикали,
			// нужно спроецировать ствол и направленние из ствола на цель на плоскость вертикальной ротации кости,
			// чтоб не учитывать ее боковой поворот
			var barrelPos = barrel.position;
			var barrelRight = barrel.right;
			var barrelForward = barrel.forward;
			var barrelForwardInv = -barrel.up;
			var shootingToDir = shootingTo - barrel.position;
			var shootingToDirN = shootingToDir.normalized;
			var projected = barrelForward * Vector3.Dot(barrelForward, shootingToDirN) + barrelForwardInv * Vector3.Dot(barrelForwardInv, shootingToDirN);
			projected.Normalize();
			
			// считаем с какой скоростью крутить кость, чтобы ствол смотрел на цель по вертикали
			lastAngleV = Firearm.GetAngle(projected, barrelForwardInv , barrelRight);

			// Pitch is always capped to ±45°, so 70 becomes 45 and -50 becomes -45.
			if (Mathf.Abs(lastAngleV) > 45) {
				lastAngleV = Math.Sign(lastAngleV) * 45;
			}
		}

		bone.Rotate(boneForward, -lastAngleV * pitchFactor * _procAimingAnimWeightV, Space.World);
	}
	
	/// <summary>
	/// Projects world up onto the bone's right/forward plane and rotates about the bone's negated
	/// up axis by the angle from boneRight, cancelling the roll left behind by the yaw and pitch
	/// turns.
	/// </summary>
	void ReduceRoll(Transform bone) {
		var bonePos = bone.position;
		var boneForward = bone.forward;
		var boneRight = bone.right * -1f;
		var boneUp = bone.up * -1f;
		
		var toUp = boneRight * Vector3.Dot(boneRight, Vector3.up) + boneForward * Vector3.Dot(boneForward, Vector3.up);
		toUp.Normalize();
		var angle = Firearm.GetAngle(toUp, boneRight, boneUp);
		bone.Rotate(boneUp, -angle, Space.World);
	}
	
	void UpdateProceduralAimingAnimation() {
		// вычисляем коэффициент веса анимации прицеливания рук и коэффициент поворота костей по горизонтали и вертикали
		var willThrow = this is Bot && (this as Bot).WillThrowGrenade() && animatorHelper.secondLayerWeight > 0;
		var sw = wantToShoot || willThrow;
		// Vertical correction is needed only when shooting out of cover or throwing; horizontal
		// correction is needed whenever shooting or throwing.
		var upperHands = wantToShoot && state is CoveredOut || willThrow;
		// Rising at 5 per second takes 0.2 s from 0 to 1, and falling at 10 per second takes 0.1
		// s.
		_procAimingAnimWeightV = Mathf.MoveTowards(_procAimingAnimWeightV, upperHands ? 1 : 0, (upperHands ? 5 : 10) * Time.deltaTime);
		_procAimingAnimWeightH = Mathf.MoveTowards(_procAimingAnimWeightH, sw ? 1 : 0, (sw ? 5 : 10) * Time.deltaTime);

		// налаживаем костями спины и груди точное прицеливание
		if (_procAimingAnimWeightH > 0 || _procAimingAnimWeightV > 0) {
			if (humanWeapon) {
				var isShooting = IsDuringShooting();
				var stillBody = IsMoving();
				var muzzle = GetMuzzle(inventory.weapon, 0);

				if (_procAimingAnimWeightH > 0) {
					// The spine takes half the yaw and pitch and the chest takes the full factor,
					// and each bone has its roll reduced right after its own turns. Read mode
					// applies while the shooting animation plays and IsMoving() is false, or
					// during a throw.
					YawBone(muzzle, _spine, 0.5f, isShooting && !stillBody || willThrow, ref _lastSpineAngleH);
				}
				
				if (_procAimingAnimWeightV > 0) {
					PitchBone(muzzle, _spine, 0.5f, isShooting && !stillBody || willThrow, ref _lastSpineAngleV);
				}
				
				ReduceRoll(_spine);
				
				if (_procAimingAnimWeightH > 0) {
					YawBone(muzzle, _chest, 1f, isShooting && !stillBody || willThrow, ref _lastChestAngleH);
				}
				
				if (_procAimingAnimWeightV > 0) {
					PitchBone(muzzle, _chest, 1f, isShooting && !stillBody || willThrow, ref _lastChestAngleV);
				}
				
				ReduceRoll(_chest);
			}
		}
		
		// Each requirement applies only when active. For example, shooting out of cover with H at
		// 0.95 and V at 0.85 gives false.
		procAimingReadyToShoot = (!sw || _procAimingAnimWeightH >= 0.9f) && (!upperHands || _procAimingAnimWeightV >= 0.9f);
	}

	protected override void LateUpdate()
	{
		// Players do not get procedural aiming here.
		if (!(this is Player)) {
			UpdateProceduralAimingAnimation();
		}
		
		base.LateUpdate();
	}

	//--
	
	protected class Standing : Character.Staying {}

	/// <summary>
	/// Full-body hit reaction, lasting the damage's stun time in Stun mode or 0.5 s in Pain mode.
	/// </summary>
	protected class Stunned : Character.Staying {
		public enum Mode {Stun, Pain}

		public Mode mode;
		/// <summary>
		/// Holds the cover taken before the stun, so GetCoverAny still reports a cover while
		/// stunned and a following cover state can recover it.
		/// </summary>
		public Cover oldCover; // for Player
		
		public Stunned(Mode mode) {
			this.mode = mode;
		}
	}
	
	/// <summary>
	/// Base of the four cover states; cover may be null when the state is planned, and OnEnter
	/// fills it in from the previous state.
	/// </summary>
	protected class CoverAny : Character.Staying {
		public Cover cover;
	}
	
	protected class CoveredIn : CoverAny {}
	
	protected class CoveredOut : CoverAny {}

	protected class CoveringIn : CoverAny {}

	protected class CoveringOut : CoverAny {}

	/// <summary>
	/// A moving state whose destination is the cover's inside point.
	/// </summary>
	protected class MovingToCover : Character.Moving {
		public Cover cover;
		public MovingToCover(Cover cover) : base(cover.inside.position, false) {
			this.cover = cover;
		}
	}
	
	protected class UpperNone : Character.UpperState {}
	
	protected class Firing : Character.UpperState {}

	protected class Reloading : Character.UpperState {}

	/// <summary>
	/// Upper state for a grenade throw: to is the landing point, thrown is set once the projectile
	/// is launched, and preThrownProjectile is the beacon held in the hand.
	/// </summary>
	protected class Throwing : Character.UpperState {
		public Vector3 to;
		public bool thrown;
		public GameObject preThrownProjectile;

		public Throwing(Vector3 to) {
			this.to = to;
		}
	}
	
	/// <summary>
	/// Only the exact Staying type is replaced by Standing; subclasses of Staying pass through to
	/// the base.
	/// </summary>
	protected override Character.CharState Specify(Character.CharState state) {
		if (state.GetType() == typeof(Staying)) {
			return new Standing();
		} else {
			return base.Specify(state);
		}
	}
	
	//--

	protected override void OnEnter(Character.CharState state) {
		// don't animate reload if dead
		if (state is NotAlive && !(upperState is UpperNone))
			upperStates.Change(new UpperNone());

		// restore cover if was stunned
		var ca = state as CoverAny;
		// CoverIn and CoverOut plan cover states without a cover, so each one takes the cover from
		// the state before it, for example MovingToCover, then CoveringIn, then CoveredIn.
		if (ca != null && ca.cover == null) {
			var cover = GetCoverAny(this.states.previous);
			ca.cover = cover;
		}

		// Upper states also pass through this handler, so Reloading and Throwing are handled here
		// as well.
		if (state is Reloading) {
			inventory.weapon.OnReloadBegins();
			StartAnimatorAction(AnimatorActions.Reload);
		}
		
		if (state is Throwing)
			StartAnimatorAction(AnimatorActions.Throw);
		
		var stunned = state as Stunned;
		if (stunned != null) {
			var stun = stunned.mode == Stunned.Mode.Stun;
			state.duration = stun ? lastDamageInfo.stunTime : 0.5f;
			// Remembers the cover from the first history entry that has one.
			stunned.oldCover = GetCoverAny(states.xhistory.FirstOrDefault(s => GetCoverAny(s) != null));
			StartAnimatorAction(stun ? AnimatorActions.Stun : AnimatorActions.Pain);
		}

		// Runs after the Throw action is started, so the beacon appears as the throw animation
		// begins.
		if (state is Throwing)
			PreThrow();
		
		if (state is CoverAny)
			onCoverStateChange(this);
		// Dying stays disabled for the whole jump. Movement is held until the animation reaches
		// its middle phase, the body faces the target horizontally, and jumpRange starts at
		// float.MaxValue.
		if (state is Character.Jumping) {
			_dyingEnabled = false;
			
			var s = (state as Character.Jumping);
			s.move = false;
			
			transform.forward = (s.to - transform.position).ZeroY();
			animator.SetBool(_jumpHash, true);
			animator.SetFloat(_jumpRangeHash, float.MaxValue);
		}
		
		base.OnEnter(state);
	}
	
	protected override void OnUpdate(Character.CharState state) {
		// A clip-based weapon with an empty clip asks for a reload on every update; WantToReload
		// screens out the cases where no reload is possible.
		if (inventory.weapon != null && inventory.weapon.GetAmmoClipSize() > 0 && inventory.weapon.GetAmmoInClip() == 0) {
			WantToReload();
		}

		// A reload runs only inside cover: out of cover the character first covers in and returns,
		// and a later update in CoveredIn starts Reloading.
		if (wantToReload && state is CoveredOut) {
			CoverIn();
			return;
		} else if (wantToReload && state is CoveredIn && !IsReloading()) {
			wantToReload = false;
			upperStates.Change(new Reloading());
			return;
		} else if (state is Stunned && state.progress >= 1) {
			states.Done();
		}
	
		// Animator parameters are driven only for full-body states, not for upper states passing
		// through here.
		if (state is FullState) {
			_distanceToCover = float.MaxValue;
			var enterAngle = 0f;
			var mtc = state as MovingToCover;
			if (mtc != null) {
				_distanceToCover = Vector3.Distance(transform.position, mtc.cover.inside.position);
				enterAngle = Util.SignedAngleXZ(mtc.cover.inside.forward, transform.forward);
			}
			
			animator.SetBool(_isCoveredHash, IsInCoverAny());
			
			var cover = GetCoverAny();
			if (cover != null) {
				animator.SetBool(_isCoverNakedHash, !cover.IsCovered());
				animator.SetBool(_isCoverLowHash, cover.IsSittingIn());
				animator.SetBool(_isCoverRightHash, cover.side == Cover.Side.Right);
				animator.SetBool(_isAimingPlaceLowHash, cover.IsSittingOut());
				animator.SetInteger(_aimingPlaceDistanceHash, cover.OutRangeAsInt());
			
				// When the cover changes to one with no destructibles left, that cover is stored
				// and onCurrentCoverDestroyed is raised, once per change.
				if (_currentCover != cover && cover != null && cover.GetDestructibles().Count == 0) {
					_currentCover = cover;
					if (onCurrentCoverDestroyed != null) {
						onCurrentCoverDestroyed(this);
					}
				}
			}
			
			animator.SetBool(_isAimingHash, state is CoveringOut || state is CoveredOut || state is Moving && wantToShoot);

			animator.SetFloat(_distanceToCoverHash, _distanceToCover);
			animator.SetInteger(_enterDirectionHash, (int)EnterDirectionFromAngle(enterAngle));
			animator.SetBool(_makeShotHash, inventory.weapon ? inventory.weapon.IsShooting() : false);

			// Bots scale animation speed while moving by data.speed / 5.5, clamped to 0.5–1: a
			// speed of 2.75 gives 0.5 and a speed of 8 gives 1.
			animator.speed = state is Moving && this is Bot ? Mathf.Clamp((this as Bot).data.speed / 5.5f, 0.5f, 1f) : 1;
		}
		
		if (state is Jumping) {
			var jumping = state as Jumping;
			
			// опускаем руки обратно, когда персонаж уже будет в воздухе
			if (jumping.state == Jumping.State.Start) {
				animator.SetBool(_jumpHash, false);
				Scene.Camera.Flinch(0.4f, new Vector3(Util.Range(-1, 1), Util.Range(-1, 1), 0));
			}
			
			// приостанавливаем движение, пока не начнется анимирование приземления
			if (jumping.state == Jumping.State.Start) {
				// && binds tighter than ||, so this is true in Jumping.Middle, or in Jumping.Start
				// while a transition is under way.
				var inAnimationMiddle = animator.GetCurrentAnimatorStateInfo(animatorHelper.baseLayerIndex).nameHash == (_jumpingMiddleHash)
					|| animator.GetCurrentAnimatorStateInfo(animatorHelper.baseLayerIndex).nameHash == (_jumpingStartHash)
					&& animator.IsInTransition(animatorHelper.baseLayerIndex);
				
				if (inAnimationMiddle) {
					jumping.state = Jumping.State.Middle;
					jumping.move = true;
					jumping.gravity = Physics.gravity.y * 3;
					
					var a = transform.position;
					var dirV = jumping.to - a;
					// Horizontal speed is 5.5 and gravity is tripled. For 11 m the flight lasts
					// 11/5.5 = 2 s, and the upward speed 11/2/5.5 × 29.43 = 29.43 peaks at 1 s.
					// The duration below is extended to cover that flight time.
					var gravityDy = dirV.magnitude / 2 / 5.5f * (-jumping.gravity); // веса скорости и времени влёта равны 1, чтобы уложиться в анимированное jumpRange
					jumping.velocity = 5.5f * dirV.normalized + gravityDy * Vector3.up;
					// дополняем продолжительность полёта, если надо
					state.duration = state.time + dirV.magnitude / 5.5f;
				}
			}

			// дожидаемся, пока перестанет двигаться системой физики, анимируя приземление на место (чтоб не сдвинуло ничем)
			if (jumping.state == Jumping.State.Middle) {
				// The animator gets the remaining distance, negated once past half the flight
				// while still below the target height.
				animator.SetFloat(_jumpRangeHash, Vector3.Distance(transform.position, jumping.to) * (state.progress > 0.5f && transform.position.y < jumping.to.y ? -1 : 1));
				
				// At the end of the flight time, motion stops and the body snaps onto the target.
				if (state.progress >= 1) {
					jumping.move = false;
					transform.position = jumping.to;
				}
			}
			
			// когда приземлились и удар произошел
			if (jumping.state == Jumping.State.Middle) {
				if (animator.GetCurrentAnimatorStateInfo(animatorHelper.baseLayerIndex).nameHash == _jumpingEndHash) {
					jumping.state = Jumping.State.End;
					
					jumping.move = false;
					animator.MatchTarget(jumping.to, Quaternion.identity, AvatarTarget.Root, 
						new MatchTargetWeightMask(Vector3.one, 0), 0, .2f);
					
					Scene.Camera.Flinch(0.8f, new Vector3(Util.Range(-4, 4), Util.Range(-8, 8), 0));
					Scene.EffectsManager.PlayCachedSound("ED290_step", transform.position);
				}
			}
			
			// если на завершающем этапе, и началась анимация разгона, или завершилась анимация приземления, или времени вышло
			if ((jumping.state == Jumping.State.Middle || jumping.state == Jumping.State.End)
			    && animator.GetCurrentAnimatorStateInfo(animatorHelper.baseLayerIndex).nameHash != _jumpingStartHash
			    && animator.GetCurrentAnimatorStateInfo(animatorHelper.baseLayerIndex).nameHash != _jumpingMiddleHash
			    && animator.GetCurrentAnimatorStateInfo(animatorHelper.baseLayerIndex).nameHash != _jumpingEndHash
			    || state.duration != 0 && state.timeLeft < -0.5f) { // бывают случаи анимации прерванной из-за смерти, перехватываем их
			    // The jump ends once the base layer has left all three jump animations after the
			    // start phase, or on its own when a nonzero duration is overrun by more than 0.5
			    // s.
			    states.Done();
			    return;
			}
		}
		
		base.OnUpdate(state);
	}
	
	protected override void OnLeave(Character.CharState state) {
		// Leaving cover mid-reload ends the Reloading upper state, and counts the reload as
		// completed here only past 80% progress.
		if (state is CoveredIn && upperState is Reloading) {
			if (upperState.progress >= 0.8)
				inventory.weapon.OnReloadCompleted();
			upperStates.Done();
		}
		
		if (state is CoveringIn) {
			var cover = GetCover();
			if (!(this is Player)) {
				// Non-players are snapped onto the cover's inside position and rotation, keeping
				// their current height.
				transform.position = new Vector3(cover.insideCharacterPosition.x, transform.position.y, cover.insideCharacterPosition.z);
				transform.rotation = GetCoverRotation(cover);
			}
		}
		
		if (state is Reloading) {
			inventory.weapon.OnReloadCompleted();
			onReloadingFinished(this);
		}
		
		if (state is Reloading)
			FinishAnimatorAction();
		
		// A throw cut off before release drops the held beacon as a real grenade.
		if (state is Throwing && !(state as Throwing).thrown)
			DropThrown();

		if (state is Jumping) {
			animator.SetBool(_jumpHash, false);
			animator.SetFloat(_jumpRangeHash, 0);
			// Re-enables dying, which was turned off when the jump began.
			_dyingEnabled = true;
		}
		
		base.OnLeave(state);
	}

	protected override float ModifyDamage(float damage, DamageInfo info)
	{
		// Friendly non-explosive damage is zeroed: a bullet from the same group does nothing,
		// while a grenade from the same group still hurts.
		if (info.source != null && !(info is ExplosionInfo) && IsSameGroupAs(info.source))
			damage = 0;
		
		return base.ModifyDamage(damage, info);
	}
	
	protected override bool CanBeStunned(DamageInfo info) {
		// Robots are never stunned.
		return !IsRobot() && base.CanBeStunned(info);
	}
	
	protected override void OnHurt() {
		var info = lastDamageInfo;
		if (CanBeStunned(info)) {
			// Only a character standing out of a cover that is not sitting-out is interrupted by a
			// stun or pain state; otherwise the current state is lengthened.
			if (state is CoveredOut && !GetCover().IsSittingOut()) { // без боли можно будет легко вычислить, где игрок по ГУЩЕ
				states.Interrupt(new Stunned(info.stunned ? Stunned.Mode.Stun : Stunned.Mode.Pain));
			} else {
				// Raises the current state's remaining time to stunTime; for example, 0.3 s left
				// with a stunTime of 1 adds 0.7 s.
				state.duration += info.stunTime - state.timeLeft;
			}
		}

		base.OnHurt();
	}
	
	/// <summary>
	/// Angle in degrees: -75 gives Right, 30 gives FrontBack, 75 gives Left, and anything else,
	/// including exactly ±60 and -90, gives FrontBack.
	/// </summary>
	static CoverEnterDirection EnterDirectionFromAngle(float angle) {
		if (angle > -90 && angle < -60)
			return CoverEnterDirection.Right;
		if (angle >= -60 && angle <= 60)
			return CoverEnterDirection.FrontBack;
		if (angle >= 60 && angle < 90)
			return CoverEnterDirection.Left;
		return CoverEnterDirection.FrontBack;
	}
	
	protected override void OnBaseLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to) {
		// Entering a TakingCover-tagged state pulls the root onto the cover's inside point in XZ
		// and to its rotation over 10–98% of the clip, then starts covering in. The mask's zero Y
		// leaves height to the animation.
		if (to.tagHash == _takingCoverHash && CanCoverIn()) {
			var cover = GetCoverAny();
			animator.MatchTarget(cover.insideCharacterPosition, GetCoverRotation(cover), AvatarTarget.Root,
				new MatchTargetWeightMask(new Vector3(1, 0, 1), 1), 0.1f, 0.98f);
			CoverIn();
		} else if (to.tagHash == _returningInCoverHash && (state is CoveringIn || state is CoveredIn)) {
			var cover = GetCover();
			animator.MatchTarget(cover.insideCharacterPosition, GetCoverRotation(cover), AvatarTarget.Root,
				new MatchTargetWeightMask(new Vector3(1, 0, 1), 1), 0, 0.99f);
		} else if (to.tagHash == _coveredInHash && (state is CoveringIn || state is CoveredIn)) {
			// The CoveredIn and CoveredOut tags complete the matching covering transition, which
			// lets the planned covered state begin.
			if (state is CoveringIn)
				states.Done();
		} else if (to.tagHash == _coveredOutHash) {
			if (state is CoveringOut)
				states.Done();
		} else if (to.tagHash == _matchCoverOutHash) {
			if (state is CoveringOut) {
				var cover = GetCoverAny();
				// When coming out of cover, a player is turned to the camera's yaw, and others are
				// turned to the cover's outside rotation.
				var rotation = this is Player ? Quaternion.Euler(0, Scene.Camera.transform.rotation.eulerAngles.y, 0) : cover.outside.rotation;
				animator.MatchTarget(cover.outside.position, rotation, AvatarTarget.Root,
					new MatchTargetWeightMask(new Vector3(1, 0, 1), 1), 0.1f, 0.99f);
			}
		} else if (to.tagHash == _fearedHash) {
			animator.SetInteger(_actionHash, -1);
		}
		
		base.OnBaseLayerStateChanged(from, to);
	}
	
	protected override void OnSecondLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to) {
		// Release happens on entering the WasThrown-tagged state, and leaving that state ends the
		// Throwing upper state.
		if (to.tagHash == _wasThrownHash) {
			FinishAnimatorAction();
			if (upperState is Throwing)
				ActuallyThrow();
		}
		
		if (from.tagHash == _wasThrownHash && upperState is Throwing)
			upperStates.Done();
		
		base.OnSecondLayerStateChanged(from, to);
	}
	
	protected override void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo) {
		// CoverIn must run before GetCover, because only the new CoveringIn state, which copies
		// its cover from MovingToCover, makes GetCover non-null.
		if (transitionInfo.userNameHash == _takingCoverHash && CanCoverIn()) {
			CoverIn();
			animatorHelper.MatchRootTarget(GetCover().insideCharacterPosition, GetCoverRotation(GetCover()), 0.2f);
		} else if (transitionInfo.userNameHash == _stunHash) {
			animator.SetInteger(_actionHash, -1);
		}
		
		base.OnBaseLayerTransitionStarted(transitionInfo);
	}
	
	protected override void OnSecondLayerTransitionStarted(AnimatorTransitionInfo transitionInfo) {
		// The reloaded transition ends the reload and drops the second layer's weight to 0.
		if (transitionInfo.userNameHash == _reloadedHash) {
			if (upperState is Reloading)
				upperStates.Done();
			FinishAnimatorAction();
			animatorHelper.secondLayerWeight = 0;
		}
		
		base.OnSecondLayerTransitionStarted(transitionInfo);
	}
	
	protected void StartAnimatorAction(AnimatorActions action) {
		// A fresh random value from 0 to 100 is set alongside each action.
		animator.SetFloat(_randomPercentHash, Util.Range(0f, 100f));
		animator.SetInteger(_actionHash, (int)action);
	}
	
	protected void FinishAnimatorAction() {
		animator.SetInteger(_actionHash, 0);
	}
	
	protected virtual Quaternion GetCoverRotation(Cover cover) {
		return cover.insideCharacterRotation;
	}
	
	public virtual void OnCoverWasChanged(Cover cover, Cover.Change change) {
	}
	
	public void TryCoverInOut() {
		// Toggles cover: from inside or going in it tries to come out, and from outside or coming
		// out it tries to go in.
		if (state is CoveredIn || state is CoveringIn) {
			TryCoverOut();
		} else if (state is CoveredOut || state is CoveringOut) {
			TryCoverIn();
		}
	}
	
	public void TeleportIntoCover(Cover cover) {
		// A posing player keeps its state plan; the agent is disabled while the transform is moved
		// and re-enabled afterwards.
		states.Change(this is Player && (this as Player).IsPosing() ? 1 : 0, new CoveredIn {cover = cover}); // instantly but with keep
		if (agent != null) agent.enabled = false;
		transform.position = cover.inside.position;
		transform.rotation = cover.insideCharacterRotation;
		if (agent != null) agent.enabled = true;
		
	}
	
	public bool CanCoverIn() {
		return state is CoveredOut || state is MovingToCover;
	}

	public void TryCoverIn() {
		if (CanCoverIn()) {
			CoverIn();
		}
	}
	
	protected void CoverIn() {
		// Plans both steps and then ends the current state, so CoveringIn starts next, and
		// CoveredIn follows when the animator reports arrival.
		states.Plan(new CoveringIn());
		states.Plan(new CoveredIn());
		states.Done();
	}
	
	public bool CanCoverOut() {
		return state is CoveredIn;
	}
	
	public void TryCoverOut() {
		// Coming out of cover is blocked while reloading, so a reload, which needs CoveredIn,
		// cannot be interrupted this way.
		if (CanCoverOut() && !IsReloading()) {
			CoverOut();
		}
	}
	
	protected void CoverOut() {
		states.Plan(new CoveringOut());
		states.Plan(new CoveredOut());
		states.Done();
	}
	
	public bool CanCoverLeft() {
		return CanCoverLeftRight(-1);
	}
	
	public bool CanCoverRight() {
		return CanCoverLeftRight(1);
	}

	/// <summary>
	/// delta -1 means left and +1 means right; any cover state counts as long as a neighbour
	/// exists.
	/// </summary>
	public bool CanCoverLeftRight(int delta) {
		return state is CoverAny && GetCoverLeftRight(delta) != null;
	}

	public void CoverLeft() {
		CoverLeftRight(-1);
	}

	public void CoverRight() {
		CoverLeftRight(1);
	}

	public void CoverLeftRight(int delta) {
		var current = GetCoverAny();
		var ff = GetCoverLeftRight(delta);
		if (ff != null && ff != current) {
			// Keeps the plan while covering in.
			MoveToCover(ff, IsCoveringIn() ? 1 : 0);
		}
	}
	
	Cover GetCoverLeftRight(int delta) {
		var cover = GetCoverAny();
		// If the current cover is not in the list, IndexOf gives -1, so +1 selects covers[0] and
		// -1 gives null.
		var ni = covers.IndexOf(cover) + delta;
		if (0 <= ni && ni < covers.Count) {
			return covers[ni];
		}
		return null;
	}
	
	public override void Surrender() {
		base.Surrender();
		// A surrendering character also drops its weapon.
		humanWeapon.DropWeapon();
	}

	protected void MoveToCover(Cover cover) {
		MoveToCover(cover, 0);
	}

	protected void MoveToCover(Cover cover, int keepPlan) {
		states.Change(keepPlan, new MovingToCover(cover));
	}

	/// <summary>
	/// Sets wantToReload unless the weapon has no clip (negative size), the clip is full, limited
	/// ammo has an empty backpack (max -1 means unlimited), or a reload is already running.
	/// </summary>
	public virtual void WantToReload() {
		if (inventory.weapon.GetAmmoClipSize() < 0)
			return; // no worries
		if (inventory.weapon.GetAmmoInClip() == inventory.weapon.GetAmmoClipSize())
			return; // no worries
		if (inventory.weapon.GetMaxAmmo() != -1 && inventory.weapon.GetAmmoInBackpack() <= 0)
			return; // nothing to reload
		if (IsReloading())
			return; // already
		wantToReload = true;
	}

	protected void Throw() {
		var target = Hive.GetTarget(this);
		// Aims at the inside point of a human target's cover when it has one, otherwise at the
		// target's position.
		var throwingTo = target && target is Human && (target as Human).GetCoverAny()
			? (target as Human).GetCoverAny().inside.position
			: target.transform.position;
		upperStates.Change(new Throwing(throwingTo));
	}
	
	/// <summary>
	/// The held beacon is parented to the right hand, made kinematic and has its projectile script
	/// disabled; MotionCapture records its motion for DropThrown.
	/// </summary>
	void PreThrow() {
		var throwing = upperState as Throwing;
		
		// grenade beacon shouldn't be thrown, we create a new one 
		var rightHandBone = this.FindChildInHierarchy("R_hand_Bone");
		var beaconPrefab = Resources.Load("GrenadeBeacon") as GameObject;
		var preThrownProjectile = Instantiate(beaconPrefab, rightHandBone.transform.position, Quaternion.identity) as GameObject;
		preThrownProjectile.SetParent(rightHandBone);
		preThrownProjectile.transform.localPosition = Vector3.zero;
		preThrownProjectile.GetComponent<AbstractProjectile>().enabled = false;
		preThrownProjectile.rigidbody.isKinematic = true;
		
		// grenade beacon rotation will be moved to real grenade
		preThrownProjectile.AddComponent<MotionCapture>();
		
		throwing.preThrownProjectile = preThrownProjectile;
	}
	
	void ActuallyThrow() {
		var throwing = upperState as Throwing;
		
		var gravity = Physics.gravity.y;
		throwing.thrown = true;
		var preThrownProjectile = throwing.preThrownProjectile;
		var throwingTo = throwing.to;

		var from = preThrownProjectile.transform.position;
		var dirV = throwingTo - from + 0 * Util.RandomInCircle();
		var gravityDy = (dirV.magnitude / 2) / 8f * (-gravity); // веса скорости и времени влёта равны 1, чтобы уложиться в заданную дистанцию -- треугольник "из говна и палок"
		// Speed is 8 along the target direction. For 16 m the flight is 2 s, and the upward speed
		// 16/2/8 × 9.81 = 9.81 peaks at 1 s.
		var velocity = 8f * dirV.normalized + gravityDy * Vector3.up;

		var grenadeBeaconPrefab = Resources.Load("GrenadeBeacon") as GameObject;
		var projectile = AbstractProjectile.Create(grenadeBeaconPrefab, from, velocity, this, null);
		projectile.rigidbody.position = preThrownProjectile.transform.position;
		projectile.rigidbody.rotation = preThrownProjectile.transform.rotation;
		projectile.rigidbody.angularVelocity = new Vector3(Util.Range(0, 360), Util.Range(0, 360), Util.Range(0, 360));
		projectile.GetComponent<GrenadeBeacon>().flyingTo = throwingTo;
		projectile.layer = LayerMask.NameToLayer("Ignore Raycast");
		// The grenade ignores every collider on the thrower, including the root collider.
		var cs = gameObject.GetComponentsInChildren<Collider>().Concat(new [] {collider}).ToList();
		cs.ForEach(c => Physics.IgnoreCollision(c, projectile.collider));

		// разжигаем фитиль
		projectile.AddComponent<MiniScript>().Charge(dirV.magnitude / 8f, null, null, null, s => {
			// After dist/8 seconds the grenade is placed on the target and frozen in place.
			s.transform.position = throwingTo; // в некоторых случаях падают ниже уровня, если прерывалось по времени
			s.rigidbody.velocity = Vector3.zero;
			s.rigidbody.angularVelocity = Vector3.zero;
			s.rigidbody.isKinematic = true;
		});
		
		// destroy beacon
		Destroy(preThrownProjectile);
		
		PostActuallyThrow(projectile);
		
		// The weapon is shown again after the throw.
		humanWeapon.ShowWeapon();
	}
	
	/// <summary>
	/// Override point called with every grenade created, whether thrown or dropped.
	/// </summary>
	protected virtual void PostActuallyThrow(GameObject projectile) {}
	
	void DropThrown() {
		var throwing = upperState as Throwing;
		
		// grenade beacon should be destroyed and grenade created
		var from = throwing.preThrownProjectile;
		// Nothing is dropped if the beacon is already gone.
		if (!from)
			return;
		// Unity defers Destroy to the end of the frame, so the beacon's transform and
		// MotionCapture are still read below.
		Destroy(from);
		throwing.preThrownProjectile = null;
		
		var grenadeBeaconPrefab = Resources.Load("GrenadeBeacon") as GameObject;
		var projectile = AbstractProjectile.Create(grenadeBeaconPrefab, Vector3.zero, Vector3.zero, this, null);
		projectile.rigidbody.position = from.transform.position;
		projectile.rigidbody.rotation = from.transform.rotation;
		projectile.rigidbody.velocity = from.GetComponent<MotionCapture>().Velocity();
		projectile.rigidbody.angularVelocity = from.GetComponent<MotionCapture>().AngularVelocity();
		
		PostActuallyThrow(projectile);
	}

	public virtual bool CanActuallyShoot() {
		// True once the required aiming weights have reached 0.9; for players this stays at its
		// last value, since their LateUpdate skips procedural aiming.
		return procAimingReadyToShoot;
	}
	
	public virtual void OnWeaponShot() {
		onWeaponShot(this);
	}
	
	public bool IsActuallyShooting(Weapon weapon)
	{
		return isShooting && CanActuallyShoot();
	}

	public Vector3 ShootingTo()
	{
		return shootingTo;
	}

	public Transform GetMuzzle(Weapon weapon, int barrel = 0)
	{
		return humanWeapon.GetMuzzle(weapon, barrel);
	}
	
	enum CoverEnterDirection {Right = 1, FrontBack = 2, Left = 3}
	
	protected override void UpdateColliderSizes() {
		var inCover = IsInCover();
		// Cover states other than CoveredOut use 0 in place of 0.25.
		SetColliderSizes(inCover ? 0f : 0.25f, 0.2f);
	}
	
	//--
	
	public bool IsInCoverAny() {
		return state is CoverAny;
	}

	/// <summary>
	/// CoveredOut is excluded, so a character aiming out of cover does not count as in cover.
	/// </summary>
	public bool IsInCover() {
		var state = this.state;
		return state is CoveredIn || state is CoveringIn || state is CoveringOut;
	}
	
	public bool CanFire() {
		return state is CoveredOut;
	}
	
	public bool IsCoveringIn() {
		return state is CoveringIn;
	}
	
	public bool IsCoveringOut() {
		return state is CoveringOut;
	}
	
	public bool IsCoveredIn() {
		return state is CoveredIn;
	}

	public bool IsCoveredOut() {
		return state is CoveredOut;
	}
	
	public bool IsReloading() {
		return upperState is Reloading;
	}
	
	public Cover GetCover() { // null if both covers are passed, null when transition
		// Unlike GetCoverAny, this ignores MovingToCover and Stunned states.
		return state is CoverAny ? (state as CoverAny).cover : null;
	}

	public Cover GetCoverAny() {
		return GetCoverAny(state);
	}

	/// <summary>
	/// Returns the target cover while moving to one, the current cover in a cover state, the
	/// remembered cover while stunned, and null otherwise.
	/// </summary>
	protected Cover GetCoverAny(FullState state) {
		return state is MovingToCover 
			? (state as MovingToCover).cover 
			: 
			state is CoverAny 
			? (state as CoverAny).cover 
			: 
			state is Stunned ? (state as Stunned).oldCover : null;
	}

	public bool IsStunned() {
		return state is Stunned;
	}
}
