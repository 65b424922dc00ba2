/*
 * Drives a third-person follow camera in LateUpdate. Each frame it classifies the player as
 * standing, running, in cover or aiming, and blends per-state distance, height, side offset, FOV
 * and pitch limits toward their targets. It turns HUD drag input into yaw and pitch, and turns the
 * player to match while aiming. Position comes from a damped player anchor plus offsets, is swept
 * through a CharacterController so it stops at geometry, and is then shaken. RegisterPlayer must
 * run and Start must have fetched the HUD before LateUpdate does anything, and OnEnable starts a
 * short ramp that rate-limits rotation and movement.
 */
using UnityEngine;
using System;

public class GameCamera : MonoBehaviour {
	/// <summary>
	/// Seconds of softened movement, started by AdjustLineOfSight whenever the collision sweep
	/// moved the camera away from its computed position.
	/// </summary>
	public const float collidedMovementDampingDuration = 2f;
	/// <summary>
	/// A gap larger than this, in world units, between the current and the computed camera position
	/// restarts the softened-movement timer.
	/// </summary>
	public const float maxMovementDampingDistance = 5f;

	/// <summary>
	/// Extra distance added by the distance getter while the player is not alive; at 0 it adds
	/// nothing.
	/// </summary>
	private const float addDistanceForDying = 0f;

	public Material sightMaterial;

	private Transform _transform;
	private Transform _playerTransform;
	private Player _player;
	private float _distance;
	private float _height;
	private float _fov;
	private float _rightOffset;
	private float _maxPitchAngle;
	private float _minPitchAngle;
	private float _pitchHeightModifier;
	private float _pitchDistanceModifier;
	private float _cameraAngleX;
	private float _cameraAngleY;
	private bool _angleXLockEnabled;
	private float _angleXLockFrom;
	private float _angleXLockTo;
	private bool _angleYLockEnabled;
	private float _angleYLockFrom;
	private float _angleYLockTo;
	/// <summary>
	/// Distance from the player to the cover's inside point; it sets how fast the camera swings
	/// toward the cover-out direction while running.
	/// </summary>
	private float _distanceToCover;
	/// <summary>
	/// Player speed over base speed, clamped to 0..1 in UpdateCharacterInfo; it scales distance and
	/// height.
	/// </summary>
	private float _characterRelativeMoveSpeed;
	private HudScreen _hud;
	private TargetedRotation _targetedRotation;
	private CharacterController _collisionTester;
	private CountdownTimer _shakingTimer;
	private float _shakingAmplitude;
	private float _shakingFrequency;
	private float _shakingDecrease;
	private CountdownTimer _flinchTimer;
	private Vector3 _flinchAngles;
	private int _numFeedbackRays;
	private float _feedbackStartRealTime;
	private float _feedbackDuration;
	/// <summary>
	/// Runs for 0.5 s from OnEnable or ResetOnEnableDamping. While it runs, rotation and movement
	/// are speed-capped, and distance, height and side offset jump straight to their targets.
	/// </summary>
	private CountdownTimer _onEnableDamping = new CountdownTimer();
	/// <summary>
	/// Damped follow anchor, lerped each frame toward the player or toward the cover's outside
	/// point.
	/// </summary>
	private Vector3 _playerPosition = Vector2.zero;
	/// <summary>
	/// Camera-forward of the last cover; it stays set after leaving cover so the camera can turn
	/// toward it while running.
	/// </summary>
	private Vector3 _coverOutDirection = Vector2.zero;
	/// <summary>
	/// Cap on distance, taken from the current cover, or float.MaxValue when there is no cover.
	/// </summary>
	private float _maxDistance = float.MaxValue;
	/// <summary>
	/// Sight spread multiplier: OnWeaponShot raises it and LateUpdate decays it back toward 1.
	/// </summary>
	private float _sightAdditionalSpreadCoeff = 1f;
	private CharacterState _characterState = CharacterState.Run;
	/// <summary>
	/// While this timer runs, camera position is lerped instead of set, with a speed factor that
	/// rises over time.
	/// </summary>
	private CountdownTimer _moveDampingEnabledCountdownTimer = new CountdownTimer();
	private Vector3 _shakingDir = Vector3.zero;

	public Vector3 targetCenterOffset = Vector3.zero;

	/// <summary>
	/// Per-state tuning values; GetValue picks one by the current CharacterState.
	/// </summary>
	public StateDependentParam baseDistance = new StateDependentParam(1.1f);
	public StateDependentParam baseHeight = new StateDependentParam(0.25f);
	public StateDependentParam heightFromSpeedCoeff = new StateDependentParam(1f, 1f, 1f, 1f, 1f);
	public StateDependentParam distanceFromSpeedCoeff = new StateDependentParam(1f, 1f, 1f, 1f, 1f);
	/// <summary>
	/// Argument order is stand, run, coverIn, aim, zoomMode, so zoom mode uses 33.3.
	/// </summary>
	public StateDependentParam fov = new StateDependentParam(50f, 50f, 50f, 50f, 33.3f);
	public StateDependentParam rightOffset = new StateDependentParam(0.5f);
	public StateDependentParam maxPitchAngle = new StateDependentParam(15f, 15f, 15f, 15f, 15f);
	/// <summary>
	/// Stand allows a wider low pitch limit (-25) than the other states (-10).
	/// </summary>
	public StateDependentParam minPitchAngle = new StateDependentParam(-25f, -10f, -10f, -10f, -10f);
	public StateDependentParam pitchHeightModifier = new StateDependentParam(0f);
	public StateDependentParam pitchDistanceModifier = new StateDependentParam(0f);
	public StateDependentParam sensivityX = new StateDependentParam(0.33f);
	public StateDependentParam sensivityY = new StateDependentParam(0.33f);
	
	public float distanceDamping = 15f;
	public float fovDamping = 15f;
	public float pitchAngleClampDamping = 10f;
	public float pitchHeightDamping = 10f;
	public float characterRotationDamping = 20f;
	/// <summary>
	/// Yaw gap kept between camera and character while aiming; UpdateCharacterInfo flips its sign
	/// by cover side.
	/// </summary>
	public float angleYOffset = -10f;
	public float targetedRotationDamping = 10f;
	public float angleConstraintsDamping = 10f;
	public float playerPositionDamping = 10f;
	public float collidedMovementDamping = 2f;
	public float sightSpreadScaleCoeff = 4f;
	public float sightSize = 15f;
	public float sightThickness = 2f;
	public float sightLength = 7.5f;
	public float sightOnShootScaleCoeff = 5f;
	public float sightOnShootScaleCoeffDamping = 7f;
	public Color sightColorBase = new Color(1f, 1f, 1f, 0.5f);
	public Color sightColorWantToShoot = new Color(1f, 1f, 1f, 0.5f);
	public Color sightColorAimed = new Color(1f, 0f, 0f, 0.5f);
	public Color sightColorInfo = new Color(0.4f, 0.4f, 0.4f, 1f);
	public float circleSightRadius = 50f;
	public int circleSightVertexCount = 60;
	public float circleGapAngle = 1f;
	public int circleGapsCount = 5;
	public float pointShootingFov = 60f;
	public float pointShootingHeight = 2f;
	public float pointShootingDistance = 4f;

	public float tabletSensitivityCoeff = 1f;
	public float tabletAimFov = 30f;

	/// <summary>
	/// Degrees per second of camera pitch (x) and yaw (y) in the last frame, from the angle change
	/// over Time.deltaTime.
	/// </summary>
	public Vector2 currentRotationSpeed = Vector2.zero;

	[HideInInspector]
	public float onEnableCurveSlopeFactor = 1f;

	/// <summary>
	/// Set in Awake, cleared in OnDestroy.
	/// </summary>
	public static GameCamera instance = null;

	/// <summary>
	/// Enable-ramp rotation cap: timer progress raised to onEnableCurveSlopeFactor, mapped onto
	/// 0..60 degrees per second, with Lerp clamping t. For example, progress 0.5 gives 30 with
	/// factor 1 and 15 with factor 2.
	/// </summary>
	float onEnableSmoothedRotationSpeed {
		get { return Mathf.Lerp(0f, 60f, Mathf.Pow(_onEnableDamping.Progress(), onEnableCurveSlopeFactor)); }
	}

	/// <summary>
	/// Same curve mapped onto 0..7 units per second for position during the enable ramp.
	/// </summary>
	float onEnableSmoothedMoveSpeed {
		get { return Mathf.Lerp(0f, 7f, Mathf.Pow(_onEnableDamping.Progress(), onEnableCurveSlopeFactor)); }
	}

	/// <summary>
	/// Target distance: zero in zoom mode, fixed while point shooting, otherwise base distance
	/// grown by speed. For example, base 1.1, speed ratio 0.5 and coeff 1 give 1.65. The result is
	/// always capped by _maxDistance from the cover.
	/// </summary>
	public float distance {
		get {
			float result = 0f;
			if (_characterState == CharacterState.ZoomMode) {
				result = 0f;
			} else if (_hud != null && _hud.IsPlayerShootingWithPointShooting()) {
				result = pointShootingDistance;
			} else {
				float distance = baseDistance.GetValue(_characterState) * (1f + _characterRelativeMoveSpeed * distanceFromSpeedCoeff.GetValue(_characterState));
				// Unity's object bool check makes this 1 only when a player exists and is not
				// alive, so the dying extra is added only then.
				int flag = _player && _player.IsNotAlive() ? 1 : 0;
				result = distance + flag * GameCamera.addDistanceForDying;
			}
			return Mathf.Min(result, _maxDistance);
		}
	}

	/// <summary>
	/// Same priority as distance, but zoom uses a fixed 0.5 and ignores speed.
	/// </summary>
	public float height {
		get	{
			if (_characterState == CharacterState.ZoomMode) {
				return 0.5f;
			}
			if (_hud != null && _hud.IsPlayerShootingWithPointShooting()) {
				return pointShootingHeight;
			}
			return baseHeight.GetValue(_characterState) * (1f + _characterRelativeMoveSpeed * heightFromSpeedCoeff.GetValue(_characterState));
		}
	}

	/// <summary>
	/// For Aim, point shooting wins, then the tablet override, then the per-state table; _hud must
	/// be set whenever the state is Aim.
	/// </summary>
	public float GetCurrentFov() {
		if (_characterState == CharacterState.Aim) {
			if (_hud.IsPlayerShootingWithPointShooting()) {
				return pointShootingFov;
			}
			return Singleton.quality.isTablet ? tabletAimFov : fov.GetValue(_characterState);
		}
		return fov.GetValue(_characterState);
	}

	public void ResetOnEnableDamping() {
		_onEnableDamping.Reset();
	}

	/// <summary>
	/// Seeds the smoothed values straight from their targets so the first frame does not blend from
	/// zero. The camera stays disabled while the loader is loading.
	/// </summary>
	void Awake() {
		instance = this;
		ToggleCamera(!Singleton.loader.IsLoading());
		_transform = transform;
		// _targetedRotation is a struct field, so this writes the stored value directly.
		_targetedRotation.enabled = false;
		_distance = distance;
		_height = height;
		_rightOffset = rightOffset.GetValue(_characterState);
		_fov = fov.GetValue(_characterState);
		_maxPitchAngle = maxPitchAngle.GetValue(_characterState);
		_minPitchAngle = minPitchAngle.GetValue(_characterState);
		_pitchHeightModifier = pitchHeightModifier.GetValue(_characterState);
		_pitchDistanceModifier = pitchDistanceModifier.GetValue(_characterState);
		Singleton.MakeSureItExists();
		// One cull distance per layer (Unity has 32): the far plane everywhere, except the decal
		// and eye-candy layers, which take quality-dependent distances.
		float[] distances = new float[32];
		for (int i = 0; i < 32; ++i) {
			distances[i] = camera.farClipPlane;
		}
		distances[Const.LayerDecal] = Singleton.quality.DecalLayerCullDistance;
		distances[Const.LayerEyeCandy] = Singleton.quality.EyeCandyLayerCullDistance;
		camera.layerCullDistances = distances;
	}

	void Start() {
		_hud = Singleton.nui.hud;
	}

	/// <summary>
	/// Puts the camera 2 units behind and 2 above the player and yaws it to face the player, so
	/// LateUpdate starts from a usable pose. It also picks up the CharacterController used for
	/// collision sweeps.
	/// </summary>
	public void RegisterPlayer(Player player) {
		_playerTransform = player.transform;
		_collisionTester = GetComponent<CharacterController>();
		_player = player;
		_transform.position = _player.transform.position + -_player.transform.forward * 2f + Vector3.up * 2f;
		_cameraAngleY = Quaternion.LookRotation(_playerTransform.position - _transform.position).eulerAngles.y;
		_transform.rotation = Quaternion.Euler(_cameraAngleX, _cameraAngleY, 0);
		_playerPosition = player.transform.position;
	}

	/// <summary>
	/// Dead gives Stand, leaving cover gives Aim and in cover gives CoverIn. Otherwise the state is
	/// CoverIn when nearly still (speed ratio below 0.001) and Run when moving. This method never
	/// picks ZoomMode.
	/// </summary>
	void UpdateCharacterInfo() {
		CharacterState oldState = _characterState;
		_characterRelativeMoveSpeed = Mathf.Clamp01(_player.speed / _player.speedBase);
		bool isCoveringOut = _player.IsCoveredOut() || _player.IsCoveringOut();
		bool isCovering = _player.IsInCover();
		if (_player.IsNotAlive()) {
			_characterState = CharacterState.Stand;
		} else if (isCoveringOut) {
			_characterState = CharacterState.Aim;
		} else if (isCovering) {
			_characterState = CharacterState.CoverIn;
		} else {
			_characterState = _characterRelativeMoveSpeed < 0.001f ? CharacterState.CoverIn : CharacterState.Run;
		}
		if (_characterState != oldState) {
			OnCharacterStateChanged(oldState, _characterState);
		}
		// For a PlayerCover, side offsets and the yaw offset are mirrored to the cover side: right
		// keeps positive offsets and a negative angleYOffset, left flips both. Yaw is locked to
		// the cover's limits and distance is capped.
		PlayerCover playerCover = _player.GetCoverAny() as PlayerCover;
		if (playerCover != null) {
			rightOffset.coverIn = Mathf.Abs(rightOffset.coverIn) * ((playerCover.side == Cover.Side.Right) ? 1 : -1);
			rightOffset.aim = Mathf.Abs(rightOffset.aim) * ((playerCover.side == Cover.Side.Right) ? 1 : -1);
			angleYOffset = Mathf.Abs(angleYOffset) * -((playerCover.side == Cover.Side.Right) ? 1 : -1);
			Vector2 angleYConstraints = playerCover.GetAngleYConstraints(true);
			SetAngleYLock(true, angleYConstraints.x, angleYConstraints.y);
			_coverOutDirection = playerCover.CameraForward();

			_distanceToCover = Vector3.Distance(_player.transform.position, playerCover.inside.position);

			_maxDistance = playerCover.cameraMaxDistance;
		} else {
			_maxDistance = float.MaxValue;
			SetAngleYLock(false);
		}
	}

	void OnCharacterStateChanged(CharacterState before, CharacterState now) {
		// Entering or leaving zoom skips FOV blending so the lens changes at once.
		if (before == CharacterState.ZoomMode || now == CharacterState.ZoomMode) {
			ChangeFovInstant();
		}
	}

	public void ChangeFovInstant() {
		_fov = GetCurrentFov();
	}

	public void ToggleCamera(bool enabled) {
		camera.enabled = enabled;
	}

	/// <summary>
	/// Order matters: state first so targets are current, then input, blended parameters, angles,
	/// player rotation, camera rotation, position and FOV.
	/// </summary>
	void LateUpdate() {
		if (_collisionTester != null) {
			// The sweep controller is off during pause, and AdjustLineOfSight skips the sweep when
			// it is disabled.
			_collisionTester.enabled = !TimeControl.IsPaused();
		}
		if (_playerTransform == null || TimeControl.IsPaused()) {
			// Not initialized yet
			return;
		}
		UpdateCharacterInfo();
		var isCameraBeingRotated = _hud.IsCameraBeingRotated();
		var cameraRotationDelta = _hud.GetCameraRotationDeltaAndReset();
		if (_targetedRotation.enabled) {
			// Player drag input is dropped while an auto-rotation drives yaw.
			cameraRotationDelta = Vector2.zero;
		}
		// The settings value is scaled by 0.01 and by the per-state factor; for example, 50 * 0.01
		// * 0.33 = 0.165 degrees per input unit.
		var sensitivityCoeff = Singleton.settings.GetCameraSensitivity() * 0.01f * (Singleton.quality.isTablet ? tabletSensitivityCoeff : 1);
		var cameraRotationDeltaX = cameraRotationDelta.x * sensivityX.GetValue(_characterState) * sensitivityCoeff;
		var cameraRotationDeltaY = cameraRotationDelta.y * sensivityY.GetValue(_characterState) * sensitivityCoeff;

		bool fastChange = _characterState == CharacterState.ZoomMode || _onEnableDamping.IsRunning();
		// Lerp by deltaTime*damping closes a fixed share of the gap each frame; damping 15 at 60
		// fps closes 25%.
		_distance = fastChange ? distance : Mathf.Lerp(_distance, distance, Time.deltaTime * distanceDamping);
		_height = fastChange ? height : Mathf.Lerp(_height, height, Time.deltaTime * distanceDamping);
		_rightOffset = fastChange ? rightOffset.GetValue(_characterState) : Mathf.Lerp(_rightOffset, rightOffset.GetValue(_characterState), Time.deltaTime * distanceDamping);
		_fov = Mathf.Lerp(_fov, GetCurrentFov(), Time.deltaTime * fovDamping);
		_minPitchAngle = Mathf.Lerp(_minPitchAngle, minPitchAngle.GetValue(_characterState), Time.deltaTime * pitchAngleClampDamping);
		_maxPitchAngle = Mathf.Lerp(_maxPitchAngle, maxPitchAngle.GetValue(_characterState), Time.deltaTime * pitchAngleClampDamping);
		_pitchHeightModifier = Mathf.Lerp(_pitchHeightModifier, pitchHeightModifier.GetValue(_characterState), Time.deltaTime * pitchHeightDamping);
		_pitchDistanceModifier = Mathf.Lerp(_pitchDistanceModifier, pitchDistanceModifier.GetValue(_characterState), Time.deltaTime * pitchHeightDamping);
		_sightAdditionalSpreadCoeff = Mathf.Lerp(_sightAdditionalSpreadCoeff, 1f, Time.deltaTime * sightOnShootScaleCoeffDamping);

		float cameraRotationBlendWeight = 1f;
		// Degrees past each end of the yaw lock, positive when outside. Drag that pushes further
		// out is faded: at 5 degrees past, the weight is 0.5, and from 10 degrees on it is 0.
		float angleYLockRightDelta = Mathf.DeltaAngle(_angleYLockTo, _cameraAngleY);
		float angleYLockLeftDelta = Mathf.DeltaAngle(_cameraAngleY, _angleYLockFrom);
		if (_angleYLockEnabled && angleYLockRightDelta > 0f && cameraRotationDeltaX > 0f) {
			cameraRotationBlendWeight = Mathf.Lerp(1f, 0f, angleYLockRightDelta * 0.1f);
		} else if (_angleYLockEnabled && angleYLockLeftDelta > 0f && cameraRotationDeltaX < 0f) {
			cameraRotationBlendWeight = Mathf.Lerp(1f, 0f, angleYLockLeftDelta * 0.1f);
		}

		float prevCameraAngleX = _cameraAngleX;
		float prevCameraAngleY = _cameraAngleY;

		// Positive vertical drag lowers the pitch angle. Per-state limits clamp it first, then any
		// explicit X lock.
		_cameraAngleX -= cameraRotationDeltaY;
		_cameraAngleX = Mathf.Clamp(_cameraAngleX, _minPitchAngle, _maxPitchAngle);
		_cameraAngleY += cameraRotationDeltaX * cameraRotationBlendWeight;
		if (_angleXLockEnabled) {
			_cameraAngleX = Mathf.Clamp(_cameraAngleX, _angleXLockFrom, _angleXLockTo);
		}
		// When the user is not dragging, yaw outside the lock is pulled back toward the clamped
		// value.
		if (_angleYLockEnabled && !isCameraBeingRotated) {
			if (angleYLockRightDelta > 0f || angleYLockLeftDelta > 0f) {
				_cameraAngleY = Mathf.LerpAngle(_cameraAngleY, Mathf.Clamp(_cameraAngleY, _angleYLockFrom, _angleYLockTo), Time.deltaTime * angleConstraintsDamping);
			}
		}
		float characterAngleY = _playerTransform.eulerAngles.y;
		// While running or ramping without drag, the camera turns toward the last cover-out
		// direction. Speed is 10 at the cover and falls to 0 at 10 units away; for example, 4
		// units gives 6.
		var isCameraLerpFromCover = (_characterState == CharacterState.Run || _onEnableDamping.IsRunning()) && !isCameraBeingRotated;
		if (isCameraLerpFromCover) {
			if (_coverOutDirection != Vector3.zero) {
				Vector3 dirAngles = Quaternion.LookRotation(_coverOutDirection).eulerAngles;
				var speed = Mathf.Lerp(0f, 10f, 1f - (_distanceToCover / 10f));
				_cameraAngleY = Mathf.LerpAngle(_cameraAngleY, dirAngles.y, Time.deltaTime * speed);
				_cameraAngleX = Mathf.LerpAngle(_cameraAngleX, dirAngles.x, Time.deltaTime * speed);
			}
		}
		// Yaw eases toward the target and the character follows at angleYOffset. Rotation ends
		// within 0.1 degrees, or within 10 degrees while the user drags hard (squared delta above
		// 10.01).
		if (_targetedRotation.enabled) {
			_cameraAngleY = Mathf.Lerp(_cameraAngleY, _targetedRotation.targetAngleY, Time.deltaTime * targetedRotationDamping);
			characterAngleY = _cameraAngleY - angleYOffset;
			if (Mathf.Abs(_cameraAngleY - _targetedRotation.targetAngleY) < 0.1f) {
				_targetedRotation.enabled = false;
			} else if (Mathf.Abs(_cameraAngleY - _targetedRotation.targetAngleY) < 10f && cameraRotationDelta.sqrMagnitude > 10.01f) {
				_targetedRotation.enabled = false;
			}
			// With a target transform, the planar bearing to it is computed (0 along +z, positive
			// toward +x). Rotation stops once the gap grows or falls below 2 degrees.
			// lastAngleWithTarget starts at 180, so the first frame can never stop on growth.
			if (_targetedRotation.targetTransform != null) {
				var dir = _targetedRotation.targetTransform.position - _transform.position;
				var planarDir = new Vector2(dir.x, dir.z);
				var angle = (Vector2.Angle(planarDir, Vector2.up)) * Mathf.Sign(Vector3.Dot(planarDir.normalized, Vector2.right));
				var angleDelta = Mathf.DeltaAngle(_cameraAngleY, angle);
				var absAngleDelta = Mathf.Abs(angleDelta);
				if (absAngleDelta - _targetedRotation.lastAngleWithTarget > 0f || absAngleDelta < 2f) {
					_targetedRotation.enabled = false;
				}
				_targetedRotation.lastAngleWithTarget = absAngleDelta;
			}
		}
		// While aiming or zoomed, and not point shooting, the character turns toward the camera
		// yaw minus angleYOffset.
		if (_characterState == CharacterState.Aim || _characterState == CharacterState.ZoomMode) {
			if (!_player.isPointShooting) {
				characterAngleY = Mathf.LerpAngle(characterAngleY, _cameraAngleY - angleYOffset, Time.deltaTime * characterRotationDamping);
			}
		}

		Vector3 playerRotationAngles = _playerTransform.rotation.eulerAngles; playerRotationAngles.y = characterAngleY;
		_playerTransform.rotation = Quaternion.Euler(playerRotationAngles);
		Vector3 destinationAngles = _transform.rotation.eulerAngles;
		destinationAngles.y = _cameraAngleY;
		destinationAngles.x = _cameraAngleX;
		destinationAngles.z = 0;

		// Measured before flinch is added, so flinch is not part of the rotation speed.
		currentRotationSpeed.x = (_cameraAngleX - prevCameraAngleX) / Time.deltaTime;
		currentRotationSpeed.y = (_cameraAngleY - prevCameraAngleY) / Time.deltaTime;

		if (_flinchTimer != null) {
			float x = _flinchTimer.Progress();
			// Flinch envelope rises linearly over the first 10% of the timer, then falls to zero;
			// for example, progress 0.05 gives 0.5, and so does 0.55.
			float flinchAmount = (x < 0.1f) ? (x / 0.1f) : Mathf.Lerp(1f, 0f, (x - 0.1f) / 0.9f);
			destinationAngles += _flinchAngles * flinchAmount;
			if (!_flinchTimer.IsRunning()) {
				_flinchTimer = null;
			}
		}

		// Pitch as a fraction of 90 degrees, signed for height and absolute for distance. For
		// example, a normalized pitch of 45 gives 0.5, so a height modifier of 0.5 scales height
		// by 1.25.
		float pitchAtNormalized = Util.NormAngle(destinationAngles.x) / 90f;
		float localHeight = 1f + _pitchHeightModifier * (pitchAtNormalized);
		float localDistance = 1f + _pitchDistanceModifier * Mathf.Abs(pitchAtNormalized);

		// During the enable ramp rotation is rate-limited; otherwise the angles are applied at
		// once.
		if (_onEnableDamping.IsRunning()) {
			_transform.rotation = Quaternion.RotateTowards(_transform.rotation, Quaternion.Euler(destinationAngles), Time.deltaTime * onEnableSmoothedRotationSpeed);
		} else {
			_transform.eulerAngles = destinationAngles;
		}

		// In cover the anchor follows the cover's outside point, not the player.
		_playerPosition = Vector3.Lerp(_playerPosition, _player.IsInCoverAny() ? _player.GetCoverAny().outside.position : _playerTransform.position, Time.deltaTime * playerPositionDamping);
		Vector3 position = _playerPosition + _playerTransform.TransformDirection(targetCenterOffset) + _transform.right * _rightOffset;
		Vector3 backVector = Util.ZeroY(-_transform.forward).normalized;
		Vector3 newPosition = position;
		newPosition += Vector3.up * _height * localHeight;
		newPosition += backVector * _distance * localDistance;
		newPosition = AdjustLineOfSight(newPosition);
		if (_shakingTimer != null) {
			// Shake offset decays as (1 - progress)^decrease and oscillates as the sine of elapsed
			// time times frequency, along the shake direction in camera space.
			float changeCoeff = _shakingAmplitude * Mathf.Pow(1f - _shakingTimer.Progress(), _shakingDecrease);
			newPosition += _transform.TransformDirection(_shakingDir) * changeCoeff * Mathf.Sin(_shakingFrequency * (_shakingTimer.TotalTime() - _shakingTimer.LeftTime()));
			if (!_shakingTimer.IsRunning()) {
				_shakingTimer = null;
			}
		}
		bool tooFar = (_transform.position - newPosition).sqrMagnitude > maxMovementDampingDistance * maxMovementDampingDistance;
		if (tooFar) {
			_moveDampingEnabledCountdownTimer.Reset();
		}
		if (_onEnableDamping.IsRunning()) {
			_transform.position = Vector3.MoveTowards(_transform.position, newPosition, Time.deltaTime * onEnableSmoothedMoveSpeed);
		} else if (_moveDampingEnabledCountdownTimer.IsRunning()) {
			// Softened movement speeds up as its timer runs: factor 1 at the start and 6 at the
			// end. For example, damping 2 at progress 0.5 lerps by deltaTime*7.
			float coeff = 1f + _moveDampingEnabledCountdownTimer.Progress() * 5f;
			_transform.position = Vector3.Lerp (_transform.position, newPosition, Time.deltaTime * collidedMovementDamping * coeff);
		} else {
			_transform.position = newPosition;
		}

		camera.fieldOfView = _fov;
	}

	/// <summary>
	/// Restarting the ramp on every enable lets the camera glide back after being disabled, for
	/// example when KillCamera hands control back. The anchor is reset so it does not lerp from an
	/// old point.
	/// </summary>
	void OnEnable() {
		_fov = camera.fieldOfView;
		_onEnableDamping.Run(0.5f);
		if (_playerTransform != null) {
			_playerPosition = _playerTransform.position;
		}
	}

	void OnDestroy() {
		instance = null;
	}

	/// <summary>
	/// Queues a 180-degree yaw auto-rotation with no target transform.
	/// </summary>
	public void AutoRotate180() {
		Vector3 planarCameraDirection = _transform.forward;
		Vector3 planarPlayerDirection = _playerTransform.position;
		float defaultAngle = 180f;
		float angle = defaultAngle * Mathf.Sign(defaultAngle);
		Transform target = null;
		AutoRotate(angle, target);
	}

	/// <summary>
	/// Ignored while another auto-rotation is active.
	/// </summary>
	public void AutoRotate(float angle, Transform target) {
		if (_targetedRotation.enabled) {
			return;
		}
		_targetedRotation.targetTransform = target;
		_targetedRotation.targetAngleY = _cameraAngleY + angle;
		_targetedRotation.lastAngleWithTarget = 180f;
		_targetedRotation.enabled = true;
	}

	/// <summary>
	/// Sweeps the controller from one unit above the player to the wanted position, then from the
	/// current camera position to where that sweep stopped. This keeps walls from sitting between
	/// player and camera and stops the camera crossing them between frames. The controller is put
	/// back afterward, and any difference from the request starts softened movement.
	/// </summary>
	Vector3 AdjustLineOfSight(Vector3 newPosition) {
		if (_collisionTester != null && _collisionTester.enabled) {
			var lastCharGoodPosition = _collisionTester.transform.position;
			_collisionTester.transform.position = _playerTransform.position + Vector3.up;
			var nextCharPosition = newPosition;
			_collisionTester.Move(nextCharPosition - _collisionTester.transform.position);
			var newCamPosition = _collisionTester.transform.position;
			_collisionTester.transform.position = _transform.position;
			_collisionTester.Move(newCamPosition - _collisionTester.transform.position);
			var result = _collisionTester.transform.position;
			_collisionTester.transform.position = lastCharGoodPosition;
			if (result != newPosition) {
				_moveDampingEnabledCountdownTimer.Run(collidedMovementDampingDuration);
			}
			return result;
		}
		return newPosition;
	}

	/// <summary>
	/// Widens the sight spread; LateUpdate decays it back toward 1.
	/// </summary>
	public void OnWeaponShot() {
		_sightAdditionalSpreadCoeff = sightOnShootScaleCoeff;
	}

	public void OnExplosion(Vector3 epicenter) {
		OnExplosion(epicenter, 1f);
	}

	/// <summary>
	/// Closer blasts shake harder and slower: amplitude 0.3 and frequency 40 at 0 units, 0.03 and
	/// 120 from 25 units on. At 12.5 units both are midway, 0.165 and 80.
	/// </summary>
	public void OnExplosion(Vector3 epicenter, float power) {
		var dist = (epicenter - _transform.position).magnitude;
		var distCoeff = Mathf.Clamp01(dist / 25f);
		var amplitude = (0.3f * (1f - distCoeff) + 0.03f * distCoeff);
		var frequency = (40f * (1f - distCoeff) + 120f * distCoeff);
		Shake(0.5f, amplitude * power, frequency, 3f);
	}

	public void Shake(float time, float amplitude, float frequency, float decrease) {
		// Random direction in the camera's local x-y plane.
		Shake(new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0f), time, amplitude, frequency, decrease);
	}

	public void Shake(Vector3 dir, float time, float amplitude, float frequency, float decrease) {
		// A new shake replaces any running one.
		_shakingTimer = new CountdownTimer(time);
		_shakingAmplitude = amplitude;
		_shakingFrequency = frequency;
		_shakingDecrease = decrease;
		_shakingDir = dir;
	}

	public void Flinch(float time, Vector3 angles) {
		// These angles are added to the camera rotation along the envelope in LateUpdate; a new
		// flinch replaces the old one.
		_flinchTimer = new CountdownTimer(time);
		_flinchAngles = angles;
	}

	/// <summary>
	/// Disabling also sets both limits to zero.
	/// </summary>
	public void SetAngleYLock(bool enabled) {
		SetAngleYLock(enabled, 0f, 0f);
	}

	public void SetAngleXLock(bool enabled, float angleXFrom, float angleXTo) {
		_angleXLockEnabled = enabled;
		_angleXLockFrom = angleXFrom;
		_angleXLockTo = angleXTo;
	}

	public void SetAngleYLock(bool enabled, float angleYFrom, float angleYTo) {
		_angleYLockEnabled = enabled;
		// Lock bounds are passed through Util.NormAngle when set.
		_angleYLockFrom = Util.NormAngle(angleYFrom);
		_angleYLockTo = Util.NormAngle(angleYTo);
	}

	/// <summary>
	/// Hands the camera to physics: LateUpdate stops, the sweep controller is destroyed, and a
	/// sphere collider plus a rigidbody with random spin let it fall on the ragdoll layer.
	/// </summary>
	public void FallOnGround() {
		enabled = false;
		if (_collisionTester != null) {
			Destroy (_collisionTester);
		}
		gameObject.layer = Const.LayerRagdoll;
		gameObject.AddComponent<SphereCollider>();
		var camRigidbody = Util.GetOrAddComponent<Rigidbody>(gameObject);
		camRigidbody.mass = 10f;
		camRigidbody.angularVelocity = new Vector3(0.2f, UnityEngine.Random.Range(-0.4f, 0.4f), UnityEngine.Random.Range(-1f, 1f));
		camRigidbody.angularDrag = 2.4f;
	}

	public void ShowHitFeedback(int numRays, float time) {
		_numFeedbackRays = numRays;
		_feedbackStartRealTime = TimeControl.realTime;
		// Duration is floored at 0.01 s.
		_feedbackDuration = time > 0.01f ? time : 0.01f;
	}

	public void ShowHitFeedback(float damageRate, float time) {
		// Maps damage rate 0..1 to 3..7 rays; for example, 0.6 gives 3 + (int)2.4 = 5.
		var rays = 3 + (int) (Mathf.Clamp01(damageRate) * 4f);
		ShowHitFeedback(rays, time);
	}

	/// <summary>
	/// Camera-side classification; each value selects one StateDependentParam field.
	/// </summary>
	internal enum CharacterState {
		Stand,
		Run,
		CoverIn,
		Aim,
		ZoomMode
	}

	[Serializable]
	public class StateDependentParam {
		public float stand;
		public float run;
		public float coverIn;
		public float aim;
		public float zoomMode;

		public StateDependentParam(float param) : this(param, param, param, param, param) {
		}

		public StateDependentParam(float stand_, float run_, float coverIn_, float aim_, float zoomMode_) {
			stand = stand_;
			coverIn = coverIn_;
			aim = aim_;
			run = run_;
			zoomMode = zoomMode_;
		}

		/// <summary>
		/// Any state not listed, including ZoomMode, returns zoomMode.
		/// </summary>
		internal float GetValue(CharacterState state) {
			switch (state) {
			case CharacterState.Stand:
				return stand;
			case CharacterState.Run:
				return run;
			case CharacterState.CoverIn:
				return coverIn;
			case CharacterState.Aim:
				return aim;
			default:
				return zoomMode;
			}
		}

		public float Min() {
			return Mathf.Min(new float[] { stand, run, coverIn, aim, zoomMode });
		}

		public float Max() {
			return Mathf.Max(new float[] { stand, run, coverIn, aim, zoomMode });
		}
	}

	public enum Effect
	{
		Normal,
		Dying,
		Resurrect,
		Charger,
		Bomber,
		DamageBoost,
		LowHealth,
		Count
	}

	/// <summary>
	/// Auto-rotation state, held by value inside the camera.
	/// </summary>
	private struct TargetedRotation {
		public bool enabled;
		public float targetAngleY;
		public Transform targetTransform;
		public float lastAngleWithTarget;
	}

}
