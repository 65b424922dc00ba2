/*
 * Runs the player-controlled character. It sets up its weapon, health, HUD and camera links, then
 * picks targets each frame and drives the aiming animation and cover moves. On each frame OnUpdate
 * clears the shooting and lock flags, then calls Aim while covered out or covering out. Aim picks
 * point shooting, auto-fire or button fire and sets shootingTo, shootingToObject and isShooting.
 * BlendAimingAnimation then updates the look weights and _aimingIKWeight, which CanActuallyShoot
 * reads on a later frame. Point shooting speeds up both the local deltaTime and the animator
 * speed.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using static Hive;
using Zenmetor.Localization;

public class Player : Human
{
	/// <summary>
	/// Hides the base member with new and is filled in Awake by GetOrAddComponent, so Consume
	/// depends on Awake having run.
	/// </summary>
	public new PlayerConsumables consumables { get; private set; }

	public float fireStateSpeedCoeff = 0.5f;
	public float runningSpeedCoeff = 2f;

    /// <summary>
    /// Loaded into _fireDelayCountDown at the end of AutoFireAim while no victim is locked and the
    /// character is standing still.
    /// </summary>
    public const float fireDelaySec = 0.01f;
    public float fireStateDelaySec = 0.4f;
	
	public string[] footStepSound;

    //------------------------------------------------------------------

	public bool IsVictimLocked {
		get { return _isVictimLocked; }
	}
	/// <summary>
	/// False whenever the HUD is missing, so aiming falls back to the sight ray.
	/// </summary>
	public bool isPointShooting {
		get { return Singleton.nui.hud != null && Singleton.nui.hud.IsPlayerShootingWithPointShooting(); }
	}

    /// <summary>
    /// Scaled time step for aiming and blending; with a 0.02 s frame and
    /// pointShootingTimeSpeedFactor 5, point shooting advances 0.1 per frame.
    /// </summary>
    private float deltaTime {
        get { return Time.deltaTime * (isPointShooting ? pointShootingTimeSpeedFactor : 1f); }
    }

    public GameObject groundTrigger;

    public GameObject leftFootCollider;
    public GameObject rightFootCollider;

    /// <summary>
    /// The flare fades as the camera stops facing against the flare's up axis, and it pulses
    /// between the two brightness limits at rearLightBrightnessFreq.
    /// </summary>
    public LensFlare rearLightFlare;
    public float rearLightBrightnessFrom = 0.7f;
    public float rearLightBrightnessTo = 1f;
    public float rearLightBrightnessFreq = 5f;
    
    public float missionFinalFade = 0.46f;

	//------------------------------------------------------------------

	protected class Posing : Staying {
		public bool start;
		public Posing(bool start) { this.start = start; }
	}

	/// <summary>
	/// One frame's root target and that frame's duration; AutoFireAim adds the durations up to
	/// learn how long the same target has stayed under the sight.
	/// </summary>
	struct AimingTarget {
		public GameObject target;
		public float dt;
		public AimingTarget(GameObject _target, float _dt) { target = _target; dt = _dt; }
	}

	CountdownTimer _coverTimer = new CountdownTimer();

	HudScreen _hud;
	
	bool _isVictimLocked;
	/// <summary>
	/// Counts down only while a victim is locked; once it reaches zero, auto-fire sets isShooting.
	/// </summary>
	float _fireDelayCountDown;
    
    Cover _lastCover;
    
    /// <summary>
    /// Target hand value, 1 for right and 0 for left; the smoothed copy moves toward it at 3 units
    /// per scaled second and goes to the animator.
    /// </summary>
    float _isWeaponRightBool;
    float _isWeaponRightBoolSmoothed;
    
    /// <summary>
    /// Clamped to -1..1 before being sent to the lookX and lookY animator parameters; values beyond
    /// ±0.9 also turn the whole body.
    /// </summary>
    float _lookWeightX;
    float _lookWeightY;
    
    /// <summary>
    /// Hand aim references used as the muzzle in BlendAimingAnimation when the character is not
    /// covering in or out.
    /// </summary>
    Transform _aimLeftDummy;
    Transform _aimRightDummy;

    /// <summary>
    /// Sliding window of recent auto-fire targets; it is cleared whenever the target changes or
    /// auto-fire stops.
    /// </summary>
    List<AimingTarget> _aimingHistory = new List<AimingTarget>();
    /// <summary>
    /// Remembers the last spread-aim hit so a brief loss of the target still keeps it aimed at,
    /// with the point shifted by how far the object has moved since.
    /// </summary>
    float _lastTargetDetectionTime;
    float _lastTargetDetectionDistance;
    Vector3 _lastTargetDetectionPoint = Vector3.zero;
    GameObject _lastTargetDetectionObject;
    Vector3 _lastTargetDetectionObjectPos = Vector3.zero;
    
    public float pointShootingAnimatorSpeedFactor = 10f;
    public float pointShootingTimeSpeedFactor = 5f;
    
    //------------------------------------------------------------------
    
    private static int _lookXHash = Animator.StringToHash("lookX");
    private static int _lookYHash = Animator.StringToHash("lookY");
    private static int _isTwoHandsAimingHash = Animator.StringToHash("isTwoHandsAiming");
    private static int _isWeaponRightBoolHash = Animator.StringToHash("isWeaponRightBool");

	private Projector _gridProjector;

    //------------------------------------------------------------------
	protected override void Awake() {
		// Init runs after base.Awake so the stat-based health bonus is added on top of the base
		// values.
		base.Awake();

        Init(null);

		LogTo("Char.Player");
        gizmoBase = c => "player";
		
		_hud = Singleton.nui.hud;

        consumables = Util.GetOrAddComponent<PlayerConsumables>(gameObject);

        // Collisions are ignored only when all three trigger objects are assigned, so the body
        // collider does not touch its own ground and foot triggers.
        if (groundTrigger && leftFootCollider && rightFootCollider) {
            Physics.IgnoreCollision(collider, groundTrigger.collider);
            Physics.IgnoreCollision(collider, leftFootCollider.collider);
            Physics.IgnoreCollision(collider, rightFootCollider.collider);
        }

        // The right hand uses child "aim1" and the left uses "aim2"; a missing child would fail
        // here in Awake.
        _aimRightDummy = Util.FindChildInHierarchy(gameObject, "aim1").transform;
        _aimLeftDummy = Util.FindChildInHierarchy(gameObject, "aim2").transform;

        // Start weapons are cleared so the weapon comes only from the mission or equipped-weapon
        // logic in Start.
        inventory.startWeapons = null;
        
        // Unsubscribed in OnDestroy so the event does not keep a destroyed player.
        Singleton.events.onTaskChanged += OnTaskChanged;
        
        localHitEffects = false;
        
        // Set through the property, so a change from the default starts the 0.3 s hand-change
        // delay.
        dualWieldMode = DualWieldMode.BothHands;
	}
	
	protected override void Start() {
		base.Start();

        bool isDefaultWeapon = true;

        // Picks the weakest mission weapon that the player does not own and that beats the
        // equipped power; e.g. offered powers 3 and 5 against equipped 4 gives only the power-5
        // weapon.
        if (Scene.Mission.mission.giveWeapon != string.Empty)
        {
            var weaponsFromMission = Util.HumanListToList(Scene.Mission.mission.giveWeapon)
                                        .Select(s => Singleton.data.weapons[s])
                                            .Where(w => !Singleton.playerInfo.weapons.HasWeapon(w.name))
                                            .Where(w => w.power > Singleton.playerInfo.weapons.GetEquippedWeaponData().power)
                                        .OrderBy(w => w.power);

            if (weaponsFromMission.Any())
            {
                inventory.AddWeapon(weaponsFromMission.First().name);
                isDefaultWeapon = false;
            }
        }

        // The equipped weapon is used when there is no mission list or no weapon qualifies.
        if (isDefaultWeapon)
        {
            inventory.AddWeapon(Singleton.playerInfo.weapons.GetEquippedWeapon());
        }

		// Health is refilled to the total here, after Init added the stat bonus to both values.
		health = healthTotal;
        
        _hud.RegisterPlayer(this);
        Scene.Camera.RegisterPlayer(this);

		// The grid projector starts hidden and is shown only through IsGridEnabled.
		_gridProjector = GetComponentInChildren<Projector>();
		if (_gridProjector) {
			_gridProjector.gameObject.SetActive(false);
		}
        
        animatorHelper.secondLayerIndex = -1;
        // Two-handed weapons animate on layer 1 and every other operation type on layer 0.
        animatorHelper.baseLayerIndex = inventory.weapon.operation == WeaponData.OperationType.TwoHanded ? 1 : 0;
	}
    
    protected override void OnDestroy() {
        // The Singleton may already be torn down during scene unload, so it is checked before
        // unsubscribing.
        if (Singleton.Exists()) {
            Singleton.events.onTaskChanged -= OnTaskChanged;
        }
        _hud.UnregisterPlayer();
        base.OnDestroy();
    }

    public override void Init(Hive.EnemyInfo info) {
        base.Init(info);
        
        // Both current and total health get the bonus, so the character still starts at full
        // health.
        health += Singleton.playerInfo.stats.hpFromBTNodes;
        healthTotal += Singleton.playerInfo.stats.hpFromBTNodes;
    }
    
    protected override void Update() {
		// A dialog pause turns off the collider and animator; the flare below still updates before
		// the general pause return.
		if (_capsuleCollider != null) {
            bool isPaused = TimeControl.IsPaused(TimeControl.PauseTypes.Dialog);
            _capsuleCollider.enabled = !isPaused;
			animator.enabled = !isPaused;
		}

        if (rearLightFlare) {
            // k is 1 when the camera looks straight against the flare's up axis (dot -1), and 0 at
            // 90 degrees or more; the fourth power narrows the bright angle.
            float k = Mathf.Clamp01(-Vector3.Dot(Scene.Camera.transform.forward.normalized, rearLightFlare.transform.up.normalized));
            k = Mathf.Pow(k, 4f);
            k *= Mathf.Lerp(rearLightBrightnessFrom, rearLightBrightnessTo, (Mathf.Sin(Time.time * rearLightBrightnessFreq) + 1f) * 0.5f);
            rearLightFlare.brightness = 2f * k;
        }
        
		// Any pause type stops base.Update, so states and movement freeze.
		if (TimeControl.IsPaused()) {
			return;
		}

		base.Update();
	}
	
	protected override void LateUpdate () {
		if (_gridProjector && _gridProjector.gameObject.activeSelf) {
			// Snaps the grid to multiples of a seventh of the projector width; with
			// orthographicSize 3.5 the step is 1, so an x of 2.6 becomes 3.
			float gridStep = _gridProjector.orthographicSize * 2f / 7f;
			Vector3 gridPos = transform.position;
			gridPos.x = Mathf.Round(gridPos.x / gridStep) * gridStep;
			gridPos.z = Mathf.Round(gridPos.z / gridStep) * gridStep;
			gridPos.y += 1f;
			// The projector is unparented while its world rotation and position are set so the
			// parent's rotation does not tilt it, then it is parented again.
			_gridProjector.transform.parent = null;
			_gridProjector.transform.rotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
			_gridProjector.transform.position = gridPos;
			_gridProjector.transform.parent = transform;
		}

		base.LateUpdate();
	}

	public virtual void Aim() {
		Weapon weapon = inventory.weapon;
		if (!weapon) {
			return;
		}

		// In point-shooting mode the HUD's current shooting point sets the target, and the body
		// turns five times faster so the shot lines up.
		if (isPointShooting) {
            if (!IsReloading()) {
                HudPointShooting.ShootingPoint shootingPoint = _hud.GetCurrentShootingPoint();
                if (shootingPoint != null && shootingPoint.target != null) {
                    shootingTo = shootingPoint.GetWorldPos();
                    shootingToObject = shootingPoint.target.gameObject;
                    shootingToCharacter = shootingPoint.target;
                    isShooting = true;
                    
                    // ok, we need precision here, so rotating character directly
                    RotateTo(shootingTo, deltaTime * _rotationSpeed * 5f);
                }
            }
		} else {
			// The default target is the sight ray at the camera's far distance with no object, and
			// the fire mode below may replace it.
			Ray ray = Scene.Camera.camera.ViewportPointToRay(Singleton.nui.hud.GetSightViewportPosition());
			shootingTo = ray.origin + ray.direction * Scene.Camera.camera.far;
			shootingToObject = null;
		    shootingToCharacter = null;

			bool full_auto = Singleton.settings.AutoFire;
			if (full_auto) {
				AutoFireAim(weapon, ray);
			} else {
				ButtonFireAim(weapon, ray);
			}
		}

        Bot targetBot = shootingToCharacter ? shootingToCharacter as Bot : null;

		// Dual-wield weapons fire from the hand on the player's side of the cover, and every other
		// weapon uses the right hand; a change starts the hand-change delay.
		if (weapon.operation == WeaponData.OperationType.DualWield) {
            PlayerCover cover = GetCoverAny() as PlayerCover;
			bool onRightSide = cover.side == Cover.Side.Right;
			
            dualWieldMode = onRightSide ? DualWieldMode.RightHand : DualWieldMode.LeftHand;
        } else {
            dualWieldMode = DualWieldMode.RightHand;
        }

		// The stun modifier is on only for bots that are not robots, and it is switched only on
		// frames that shoot.
		bool use_stun = targetBot != null && !targetBot.IsRobot();
		if (isShooting) {
			inventory.weapon.SwitchCustomModifier("stun", use_stun);
        }
	}
    
    private void AutoFireAim(Weapon currentWeapon, Ray ray) {
        // Only runs while the player wants to shoot and is not reloading; otherwise the aiming
        // history is cleared.
        if (wantToShoot && !IsReloading()) {
            GameObject shootingObject;
            Vector3 shootingPoint;
            bool gotAnything = SpreadAim(this, ray.origin, ray.direction * Scene.Camera.camera.far, inventory.weapon.GetSpreadAngle(), out shootingPoint, out shootingObject);
            shootingTo = shootingPoint;
            shootingToObject = shootingObject;
            shootingToCharacter = Util.FindComponentUpwards<Character>(shootingToObject);

            if (gotAnything) {
                _lastTargetDetectionTime = Time.time;
                _lastTargetDetectionDistance = (shootingTo - ray.origin).magnitude;
                _lastTargetDetectionPoint = shootingTo;
                _lastTargetDetectionObject = shootingObject;
                _lastTargetDetectionObjectPos = shootingObject.transform.position;
			} else {
                // Memory time grows with the last hit distance: 1 m or less gives 0.125 s, 25 m or
                // more gives 0.25 s, and 13 m gives t 0.5 and 0.1875 s.
                float t = Mathf.Clamp01((_lastTargetDetectionDistance - 1f) / (25f - 1f));
                float memoryTime = 0.125f * (1f - t) + 0.25f * t;

                if (Time.time - _lastTargetDetectionTime <= memoryTime) {
                    gotAnything = _lastTargetDetectionObject != null;

                    shootingTo = _lastTargetDetectionPoint + (_lastTargetDetectionObject ? _lastTargetDetectionObject.transform.position - _lastTargetDetectionObjectPos : Vector3.zero);
                    shootingObject = _lastTargetDetectionObject;
                    shootingToObject = _lastTargetDetectionObject;
                    shootingToCharacter = Util.FindComponentUpwards<Character>(shootingToObject);
                }
            }

            Vector3 dir = ray.direction;
            dir.y = 0f;
            dir.Normalize();
            Vector3 forward = transform.forward;
            forward.y = 0f;
            forward.Normalize();

            if (CanActuallyShoot()) {
                // Walks up the parents to the first object that holds a Character or Destructible,
                // so hits on limbs count as the same target.
                GameObject rootHit = shootingObject;
                while (rootHit && rootHit.GetComponent<Character>() == null && rootHit.GetComponent<Destructible>() == null) {
                    rootHit = Util.GetParent(rootHit);
                }

                float aimWaitK = 0f;
                if (rootHit) {
                    // Lock time grows with distance: 2.5 m gives 0.1 s, 50 m gives 0.5 s, and
                    // 26.25 m gives k 0.5 and 0.3 s.
                    aimWaitK = ((rootHit.transform.position - gameObject.transform.position).magnitude - 2.5f) / 47.5f;
                }
                aimWaitK = Mathf.Clamp01(aimWaitK);
                float aimTimeToWait = 0.1f * (1f - aimWaitK) + 0.5f * aimWaitK;
                // One entry is added per frame; a mismatch with the first entry clears the whole
                // window, and the target counts as solid only once the summed frame times reach
                // the wait, after which the oldest entry drops so the window slides.
                _aimingHistory.Add(new AimingTarget(rootHit, Time.deltaTime));
                bool gotSolid = true;
                float dt = 0f;
                GameObject firstTarget = _aimingHistory[0].target;
                foreach (AimingTarget o in _aimingHistory) {
                    if (o.target != firstTarget) {
                        gotSolid = false;
                    }
                    dt += o.dt;
                }
                if (!gotSolid) {
                    _aimingHistory.Clear();
                }
                if (dt >= aimTimeToWait && _aimingHistory.Count > 0) {
                    _aimingHistory.RemoveAt(0);
                } else {
                    gotSolid = false;
                }
                while (shootingObject != null && 
                      !shootingObject.GetComponent<Character>() && 
                      !shootingObject.GetComponent<Destructible>()) {

                    shootingObject = Util.GetParent(shootingObject);
                }

				// A destroyed Destructible is dropped so it cannot be locked again.
				if (shootingObject && shootingObject.GetComponent<Destructible>() && shootingObject.GetComponent<Destructible>().IsDestroyed()) {
					shootingObject = null;
				}

                // HUD messages are checked in order: out of range, then friend (shown only for
                // bots), then explosive too close; only when none applies is the target locked.
                if (shootingObject && gotAnything && gotSolid) {
                    float squaredDistance = (shootingObject.transform.position - transform.position).sqrMagnitude;
                    Character targetCharacter = shootingObject.GetComponent<Character>();
                    if (squaredDistance > currentWeapon.maxAutofireDistance * currentWeapon.maxAutofireDistance) {
                        _hud.ShowCursorInfo(Strings.GetString("out of range"));
                    } else if (targetCharacter != null && targetCharacter.IsFriend()) {
                        if (targetCharacter as Bot) {
                            _hud.ShowCursorInfo(Strings.GetString("protect"));
                        }
                    } else if (currentWeapon.IsExplosive() &&
                               squaredDistance * 0.9f < currentWeapon.GetExplosionRadius() * currentWeapon.GetExplosionRadius()) {
                        _hud.ShowCursorInfo(Strings.GetString("too close"));
					} else {
						_hud.ClearCursorInfo();
                        
                        _isVictimLocked = true;
						if (_fireDelayCountDown > 0f) {
							_fireDelayCountDown -= deltaTime;
						} else {
							isShooting = true; // will shoot in next frame
						}
					}
				}
			}
		} else {
            _aimingHistory.Clear();
        }

		// Without a lock, the countdown is reset: 0 while moving so firing starts at once after a
		// lock, and fireDelaySec while standing.
		if (!_isVictimLocked) {
			_fireDelayCountDown = direction.magnitude > 0.001f ? 0f : fireDelaySec;
		}
	}

    /// <summary>
    /// Every condition must hold: the tutorial allows shooting, the hand change is settled, the IK
    /// weight is above 0.95 and the state is CoveredOut.
    /// </summary>
    public override bool CanActuallyShoot() {
        bool blendWeightIsGood = _aimingIKWeight > 0.95f;
        bool stateIsGood = (state is CoveredOut);
        return Tutorial.playerCanShoot && IsProperHandSelected() && blendWeightIsGood && stateIsGood;
    }
    
    private bool IsProperHandSelected() {
        // The hand value counts as settled near 0 or 1, and the 0.3 s timer started by a
        // dualWieldMode change must have run out.
        bool isLeftOrRight = Mathf.Abs(_isWeaponRightBool) < 0.1f || Mathf.Abs(_isWeaponRightBool) > 0.9f;
        bool isChangeDelayOver = !_dualWieldModeChangedDelayTimer.IsRunning();
    	return isLeftOrRight && isChangeDelayOver;
    }
    
    private void ButtonFireAim(Weapon currentWeapon, Ray ray) {
        RayCastAndSetShootingInfo(ray);
        if (_hud.IsFireButtonPressed()) {
            isShooting = true;
        }
    }
    
    /// <summary>
    /// Takes the nearest hit that is not on the player's own object; if only the player was hit,
    /// the sight-ray defaults stay.
    /// </summary>
    private void RayCastAndSetShootingInfo(Ray ray) {
        RaycastHit[] hits = Physics.RaycastAll(ray.origin, ray.direction, Scene.MainCamera.far, Const.MaskHitByProjectile);
        if (hits.Length > 0) {
            RaycastHit hit = new RaycastHit();
            hit.distance = Mathf.Infinity;
            int hitCount = 0;
            foreach (RaycastHit h in hits) {
                if (h.collider.gameObject != gameObject) {
                    if (hit.distance > h.distance) {
                        hit = h;
                    }
                    hitCount++;
                }
            }
            if (hitCount > 0) {
                shootingTo = hit.point;
                shootingToObject = hit.collider.gameObject;
                shootingToCharacter = Util.FindComponentUpwards<Character>(shootingToObject);
            }
        }
    }

    /// <summary>
    /// Finds an auto-fire target in two stages: a cone search over enemy characters widened by each
    /// one's on-screen size, then a plain nearest-hit raycast as fallback.
    /// </summary>
    private static bool SpreadAim(Character shooter, Vector3 origin, Vector3 dir, float spreadAngle, out Vector3 hitPoint, out GameObject hitObject) {
        float angleFHOV;
        Vector3 rayDir;
        Vector3 charDir;
        Vector3 charSize;
        Vector3 hitPos;
        float charSphereSize;
        float angleOpticalSphere;
        float cosCharAngle;

        hitPoint = origin + dir;
        RaycastHit o;

        Ray ray = new Ray(origin, dir.normalized);
        float distance = dir.magnitude;
        // rayAngle is the spread in radians; objAngle is its complement, used with the law of
        // sines below.
        float rayAngle = Mathf.PI / 180f * spreadAngle;
        float objAngle = Mathf.PI / 180f * (90f - spreadAngle);
        Vector3 highlightPoint;

        Vector3 targetDir = dir.normalized;
        Vector3 targetDirHorizontal = new Vector3(targetDir.x, 0f, targetDir.z).normalized;

        Camera camera = Scene.Camera.camera;
        Vector3 cameraRight = camera.transform.right;
        // Pixels per degree across the screen; at 1920 px wide, aspect 16/9 and a 60° field of
        // view this is about 1920 / 106.7 ≈ 18.
        float horizontalFOV = camera.aspect * camera.fieldOfView;
        float ppdFOV = camera.GetScreenWidth() / horizontalFOV;

        int found = 0;
        float correctedDistance = Mathf.Infinity;
        Vector3 correctedHitPoint = Vector3.zero;
        GameObject correctedHitObject = null;
        foreach (Character c in Scene.CharsAll) {
            if (!Scene.FilterChar(c, false)) {
                continue;
            }            
            if (c == shooter || c.IsFriend()) {
                continue;
            }

            // Uses the horizontal footprint of the capsule only; the size is doubled into a
            // diameter.
            charSize = c.capsuleCollider.bounds.extents;
            charSize.y = 0f;
            charSphereSize = charSize.magnitude * 2f;

            Vector3 charScreenPosition = c.transform.position;
            // Projects the footprint edges along the camera's right axis to measure the
            // character's width in pixels, then converts it to radians.
            Vector3 nearestPoint = charScreenPosition - (cameraRight * charSphereSize / 2f);
            Vector3 farthestPoint = charScreenPosition + (cameraRight * charSphereSize / 2f);
            Vector3 onScreenNearestPoint = camera.WorldToScreenPoint(nearestPoint);
            Vector3 onScreenFarthestPoint = camera.WorldToScreenPoint(farthestPoint);
            float onScreenDiameter = (onScreenNearestPoint - onScreenFarthestPoint).magnitude;

            angleFHOV = Mathf.Deg2Rad * onScreenDiameter / ppdFOV;

            charDir = c.gameObject.transform.position - origin;
            charDir.y = 0f;
            charDir.Normalize();

            cosCharAngle = Vector3.Dot(targetDirHorizontal, charDir);

            angleOpticalSphere = Mathf.Cos(-rayAngle - angleFHOV);

            // Skips the character when the horizontal angle to it is at least the spread plus its
            // apparent angular size.
            if (cosCharAngle <= angleOpticalSphere) {
                continue;
            }

            float charRadialDistance = (c.gameObject.transform.position - origin).magnitude;
            if (charRadialDistance > distance) {
                continue;
            }

            // Search radius grows with distance; with a 5° spread, sin5°/sin85° ≈ 0.0875, so at 20
            // m the sphere radius is about 1.75.
            float angleFHT = charRadialDistance * Mathf.Sin(rayAngle) / Mathf.Sin(objAngle);
            rayDir = dir.normalized;
            hitPos = origin + (rayDir * charRadialDistance);
            Collider[] allHitColliders = Physics.OverlapSphere(hitPos, angleFHT, Const.MaskAllHitable);
            foreach (Collider collider in allHitColliders) {
                // Sphere colliders on the hitable layer are skipped.
                if (collider is SphereCollider && collider.gameObject.layer == Const.LayerHitable) {
                    continue;
                }

                // The midpoint between the ray point and the collider centre is used unless the
                // aim ray hits the collider exactly.
                highlightPoint = (hitPos + collider.bounds.center) * 0.5f;
                hitPoint = highlightPoint;
                if (collider.Raycast(ray, out o, distance)) {
                    hitPoint = o.point;
                }

                // Keeps the collider of the nearest character; the strict comparison keeps the
                // first collider found for that character.
                if (correctedDistance > charRadialDistance && collider.gameObject != shooter.gameObject) {
                    correctedDistance = charRadialDistance;
                    correctedHitPoint = hitPoint;
                    correctedHitObject = collider.gameObject;
                    found++;
                }
            }
        }

        if (found > 0) {
            Vector3 dir2 = correctedHitPoint - origin;
            float dist2 = dir2.magnitude;
            dir2.Normalize();
            // we like to hit! check that there are no obstacles on the way to enemy
            bool obstacleSpotted = Physics.Raycast(origin, dir2, out o, dist2, Const.MaskObstacles);
            // The target is accepted if nothing blocks the line, or if the blocking hit lies
            // within 0.1 of the target point.
            if (!obstacleSpotted || Mathf.Abs(dist2 - o.distance) < 0.1f) {
                hitPoint = correctedHitPoint;
                hitObject = correctedHitObject;
                return true;
            }
        }

        // Fallback: the nearest raycast hit that does not belong to the shooter; hitPoint is
        // updated even when the method then returns false.
        RaycastHit[] hits = Physics.RaycastAll(ray, distance, Const.MaskHitByProjectile);
        RaycastHit hit = new RaycastHit();
        hit.distance = Mathf.Infinity;
        hitObject = null;
        found = 0;
        foreach (RaycastHit h in hits) {
            if (h.collider.gameObject.GetComponent<Character>() == shooter) {
                continue;
            }
            if (hit.distance > h.distance) {
                hit = h;
                hitObject = h.collider.gameObject;
                found++;
            }
        }

        if (found > 0) {
            hitPoint = hit.point;
            hitObject = hit.collider.gameObject;
            if (Util.FindComponentUpwards<Destructible>(hitObject)) {
                return true;
            }
            // Not a Destructible, so the hit counts only if its layer is in the all-hitable mask.
            return ((1 << hit.collider.gameObject.layer) & Const.MaskAllHitable) != 0;
        }

        // With no hits at all, hitPoint stays at origin plus dir.
        hitObject = null;
        return false;
    }
    
    public void OnTaskChanged(Task newTask) {
        // Covers are ordered left to right across the fighting direction; a fighting direction of
        // +z gives right (1,0,0), so they are sorted by x.
        covers = Scene.Mission.GetCovers(Mission.CoverFilter.Player);
        if (covers.Count > 0) {
            Vector3 right = Quaternion.Euler(0f, 90f, 0f) * Scene.Mission.FightingDir();
            covers = covers
                .OrderBy(c => Vector3.Dot(right, c.inside.position))                   
                .ToList();

            covers.ForEach(c => {});
            // The nearest cover by distance is the move target, skipped while the player is posing
            // or about to pose.
            Cover near = covers.OrderBy(c => Vector3.Distance(transform.position, c.transform.position)).First();
            
            if (!WillPose()) {
                MoveToCover(near);
            }
        }
    }
    
    /// <summary>
    /// Proportional step whose size is clamped to the output range; with pk 0.0111, target 0 and
    /// measured 9, error -0.1 stays -0.1 under a max of 0.2.
    /// </summary>
    private float SolveBlendWeight(float target, float measured, float pk, float minOutput, float maxOutput) {
        float error = pk * (target - measured);
        return Mathf.Sign(error) * Mathf.Clamp(Mathf.Abs(error), minOutput, maxOutput);
    }
    
    private void BlendAimingAnimation() {
        bool isHandSelectionConfirmed = IsProperHandSelected();
        
        Transform muzzlePos;
        // While covering in or out, the weapon's first muzzle is the reference; otherwise the
        // active hand's aim dummy is used.
        bool isCoveredOutState = IsCoveringOut() || IsCoveringIn();
        if (isCoveredOutState) {
            muzzlePos = GetMuzzle(inventory.weapon, 0);
        } else {
            muzzlePos = dualWieldMode == DualWieldMode.LeftHand ? _aimLeftDummy : _aimRightDummy;
        }
        
        Vector3 direction = (shootingTo - muzzlePos.position).normalized;
        
        Vector3 leftVector = isCoveredOutState ? muzzlePos.right : muzzlePos.right;
        // The dummies point the other way from the muzzle, so the forward and up axes are flipped
        // between the two cases.
        Vector3 forwardVector = isCoveredOutState ? muzzlePos.forward : -muzzlePos.forward;
        Vector3 upVector = isCoveredOutState ? -muzzlePos.up : muzzlePos.up;
        float realDistance = Firearm.GetAngle(direction, upVector, Vector3.Cross(direction, upVector).normalized);
        Vector3 aimXZProjection = (leftVector * Vector3.Dot(leftVector, direction) + upVector * Vector3.Dot(upVector, direction)).normalized;
        float aimVerticalAngle = Firearm.GetAngle(aimXZProjection, upVector, forwardVector);
        
        Vector3 aimHorizontalProjection = (forwardVector * Vector3.Dot(forwardVector, direction) + upVector * Vector3.Dot(upVector, direction)).normalized;
        float aimHorizontalAngle = Firearm.GetAngle(aimHorizontalProjection, upVector, leftVector);
        
        // The look weights change only once the hand choice is settled, so aiming does not blend
        // toward the wrong hand.
        if (isHandSelectionConfirmed) {
            const float AIM_MAX_ANGLE = 15f;

            const float PWR_BLEND = 1.5f;
            // Caps each step by how far off aim it is; an angle of 15° allows a step of 1, and
            // 7.5° allows about 0.35.
            float xPowerLimit = Mathf.Pow(Mathf.Abs(aimVerticalAngle) / AIM_MAX_ANGLE, PWR_BLEND);
            float yPowerLimit = Mathf.Pow(Mathf.Abs(aimHorizontalAngle) / AIM_MAX_ANGLE, PWR_BLEND);

            const float BLEND_PK = 0.011111111f;
            float newBlendValueX = SolveBlendWeight(0f, aimVerticalAngle, BLEND_PK, 0f, xPowerLimit);        
            float newBlendValueY = SolveBlendWeight(0f, -aimHorizontalAngle, BLEND_PK, 0f, yPowerLimit);

            const float MIN_BLEND_ANIM_SPEED = 4f;
            const float ANIM_BOOST_DIVISOR = 0.1f;
            // Blend speed is 4 plus ten times the step size, so a step of 0.1 moves at 5 per
            // scaled second.
            float blendAnimSpeedX = MIN_BLEND_ANIM_SPEED + Mathf.Abs(newBlendValueX) / ANIM_BOOST_DIVISOR;            
            float blendAnimSpeedY = MIN_BLEND_ANIM_SPEED + Mathf.Abs(newBlendValueY) / ANIM_BOOST_DIVISOR;            
            
            _lookWeightX = Mathf.MoveTowards(_lookWeightX, _lookWeightX + newBlendValueX, deltaTime * blendAnimSpeedX);
            _lookWeightY = Mathf.MoveTowards(_lookWeightY, _lookWeightY + newBlendValueY, deltaTime * blendAnimSpeedY);
        }
        
        const float LOOK_EDGE = 0.9f;
        const float LOOK_EDGE_RANGE = 0.05f;
        float xOffsetRotation = 0f;
        // Past ±0.9 the body itself turns; a look weight of 0.95 gives an offset of 1 and 180°/s,
        // and 1.0 gives 360°/s.
        if (_lookWeightX < -LOOK_EDGE) {
            xOffsetRotation = (_lookWeightX + LOOK_EDGE) / LOOK_EDGE_RANGE;
        }
        if (_lookWeightX > LOOK_EDGE) {
            xOffsetRotation = (_lookWeightX - LOOK_EDGE) / LOOK_EDGE_RANGE;
        }
        
        const float MAX_ROTATION_ANIM_ANGLE = 180f;
        transform.Rotate(Vector3.up, xOffsetRotation * MAX_ROTATION_ANIM_ANGLE * deltaTime);
        _lookWeightX = Mathf.Clamp(_lookWeightX, -1f, 1f);
        _lookWeightY = Mathf.Clamp(_lookWeightY, -1f, 1f);
        animator.SetFloat(_lookXHash, _lookWeightX);
        animator.SetFloat(_lookYHash, _lookWeightY);
        
        const float MAX_VAL_ANGLE = 30f;
        const float ARM_GRAD_COMPENSATION = 0.125f;
        // The IK weight is 1 when perfectly on aim and 0 at 30° off; CanActuallyShoot's 0.95
        // threshold needs roughly under 10° (1 − 0.95^8 ≈ 0.337 of 30).
        float xAnimToArmBlend = 1f - Mathf.Clamp01(realDistance / MAX_VAL_ANGLE);
        _aimingIKWeight = Mathf.Pow(xAnimToArmBlend, ARM_GRAD_COMPENSATION);
    }
    
	protected override void OnEnter(CharState state) {
		// Starting a pose teleports the player into the cover marked as the mission start, or into
		// the first cover, and returns without the base entry logic.
		if (state is Posing && (state as Posing).start) {
            Cover playerCover = covers.FirstOrDefault(c => c is PlayerCover && (c as PlayerCover).missionStartsHere) ?? covers.First();
			TeleportIntoCover(playerCover);
			return;
        } else if (state is CoveringOut) {
            Scene.EffectsManager.PlayCachedSound("rbc_exit_cover", transform.position);
        } else if (state is CoveringIn) {
            Scene.EffectsManager.PlayCachedSound("rbc_enter_cover", transform.position);
		}
				
		base.OnEnter(state);
	}

	protected override void OnUpdate(CharState state) {
		// The flags are reset every frame before Aim, so isShooting and the lock hold only on the
		// frames that set them.
		wantToShoot = state is CoveredOut && (_hud.IsPlayerAiming() || isPointShooting);

		animator.speed = isPointShooting ? pointShootingAnimatorSpeedFactor : 1f;
		isShooting = false;
		_isVictimLocked = false;

		if (state is CoveredOut || state is CoveringOut) {
			Aim();
		}
		
		if (state is FullState) {
            switch (dualWieldMode)
            {
                case DualWieldMode.RightHand: _isWeaponRightBool = 1f; break;
                case DualWieldMode.LeftHand: _isWeaponRightBool = 0f; break;
            }
			
            // A full hand switch from 0 to 1 takes about a third of a scaled second.
            _isWeaponRightBoolSmoothed = Mathf.MoveTowards(_isWeaponRightBoolSmoothed, _isWeaponRightBool, deltaTime * 3f);
            
            animator.SetBool(_isTwoHandsAimingHash, _dualWieldMode == DualWieldMode.BothHands);
            animator.SetFloat(_isWeaponRightBoolHash, _isWeaponRightBoolSmoothed);
		}

		// Once covering out is past its base-layer transition, the look weights are preset to 0.9
		// and 0 rather than blended.
		if (state is CoveringOut && !animatorHelper.isBaseLayerInTransition) {
			_lookWeightX = 0.9f;
            _lookWeightY = 0f;
        } else if (state is CoveredOut || state is CoveringOut) {
            BlendAimingAnimation();
        }
        
        // Pressing fire while covered in leaves cover and skips base.OnUpdate for this frame.
        if (state is CoveredIn && _hud.IsFireButtonPressed()) {
            CoverOut();
            return;
        }

		base.OnUpdate(state);
	}

	protected override void OnLeave(CharState state) {
		base.OnLeave(state);
	}

    protected override float ModifyDamage(float damage, DamageInfo info) {
        return base.ModifyDamage(damage, info);
    }

	protected override bool CanBeHurt() {
		// The settings flag overrides the base check and makes the player unhurtable.
		return !Singleton.settings.InvulnerablePlayer && base.CanBeHurt();
	}

	/// <summary>
	/// The player is never stunned, whatever the damage.
	/// </summary>
	protected override bool CanBeStunned(DamageInfo info) {
		return false;
	}

	protected override void OnHurt() {
        // The camera flinches only for real damage with some momentum, using a random offset
        // within ±0.5 on x and y.
        if (Scene.Exists() && Scene.Camera && lastDamageInfo != null && lastDamageInfo.actualDamage > 0f && lastDamageInfo.momentum.magnitude > 0f) {
			Scene.Camera.Flinch(0.2f, new Vector3(Util.Range(-.5f, .5f), Util.Range(-.5f, .5f), 0f));
        }
        
		base.OnHurt();
	}

	protected override void OnDying() {
		base.OnDying();
	}

	protected override void UpdateColliderSizes() {
        SetColliderSizes(0f, 0.15f);
    }
    
    public void OnFootstep(Collider footCollider) {
        // Plays a random clip from footStepSound at the foot collider, and only while moving.
        if (IsMoving() && footStepSound != null && footStepSound.Length > 0) {
            Scene.EffectsManager.PlayCachedSound(footStepSound[UnityEngine.Random.Range(0, footStepSound.Length)], footCollider.transform.position);
        }
    }

    public DualWieldMode dualWieldMode
    {
        get { return _dualWieldMode; }
        // The 0.3 s timer restarts only on an actual change, and while it runs
        // IsProperHandSelected blocks shooting.
        private set
        {
            if (_dualWieldMode != value)
            {
                _dualWieldModeChangedDelayTimer.Run(0.3f);
            }
            _dualWieldMode = value;
        }
    }
    private DualWieldMode _dualWieldMode;
    private CountdownTimer _dualWieldModeChangedDelayTimer = new CountdownTimer();

    protected override float GetDyingDuration()
    {
        return 1f;
    }

	public void Consume(string itemName) {
		consumables.Consume(itemName);
	}

	public void PlayWin(bool start) {
		// The Posing state interrupts the state machine; StopWin completes it and ends the win
		// animation.
		states.Interrupt(new Posing(start));
		StartAnimatorAction(AnimatorActions.Win);
	}
	public void StopWin() {
		states.Done();
		FinishAnimatorAction();
	}

    protected override void ProcessName() {
        base.ProcessName();
        // An object named "Player2" is renamed "Player" after the base naming step.
        if (gameObject.name == "Player2") {
            gameObject.name = "Player";
        }
    }

	public int Level
	{
		get { return Singleton.playerInfo.stats.level; }
	}

	public bool IsGridEnabled
	{
		// Without a projector the grid reads as off and black, and setters do nothing.
		get { return _gridProjector ? _gridProjector.gameObject.activeSelf : false; }
		set { if (_gridProjector) { _gridProjector.gameObject.SetActive(value); } }
	}
	
	public Color GridColor
	{
		get { return _gridProjector ? _gridProjector.material.GetColor("_Color") : Color.black; }
		set { if (_gridProjector) { _gridProjector.material.SetColor("_Color", value); } }
	}

    public bool IsPosing()
    {
        return (state is Posing);
    }

    public bool WillPose()
    {
        // Also true when Util.FirstOfType returns null for Posing/FullState in the state history;
        // OnTaskChanged uses this to skip moving to cover.
        return (state is Posing) || Util.FirstOfType<Posing, FullState>(states.xhistory) == null;
    }
    
    /// <summary>
    /// RightHand and LeftHand set the hand value to 1 and 0; BothHands turns on the two-hands
    /// aiming animator flag.
    /// </summary>
    public enum DualWieldMode
    {
        RightHand = 0,
        LeftHand = 1,
        BothHands = 2
    }
}
