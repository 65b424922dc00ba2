/*
 * Runs the in-game heads-up display. Awake wires the buttons and the child HudComponents together,
 * RegisterPlayer binds one Player and passes it to every entry in _components, and
 * UnregisterPlayer undoes that. Button clicks and player events become cover moves, hit effects
 * and button-visibility updates through UpdateState, which also reruns on settings changes and
 * point-shooting phases. Most public methods forward to HudTouch, HudInfo, the point-shooting
 * component or the scan component. Named elements are hidden by sliding them away by fixed
 * offsets, while Show hides the whole screen until every caller that hid it has shown it again.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class HudScreen : NUIScreen {
    /// <summary>
    /// Hides a HUD element by moving it rather than deactivating it. The local position at
    /// construction is the resting spot, and hiding adds the offset. Example: origin (100,0,0) with
    /// offset (-1550,0,0) sits at (-1450,0,0) while hidden and returns to (100,0,0) when visible.
    /// </summary>
    private class VisibilityController {
        private Transform _transform;
        private Vector3 _origin;
        private Vector3 _offset;
        /// <summary>
        /// Starts false, but the constructor does not move the transform, so a new controller
        /// reports hidden while its element still sits at its origin.
        /// </summary>
        private bool _visible;

        public VisibilityController(GameObject obj, Vector3 offset) {
            _transform = obj.transform;
            _origin = _transform.localPosition;
            _offset = offset;
        }

        public bool isVisible {
            get {
                return _visible;
            }
            set {
                _visible = value;
                _transform.localPosition = _origin + (value ? Vector3.zero : _offset);
            }
        }
    }

    private UISimpleButton _pauseButton;
    
    private UIBaseButton _coverButton;
    private UIBaseButton _fireButton;

    private UIBaseButton _changeCoverLeftButton;
    private UIBaseButton _changeCoverRightButton;

    private HudTouch _hudTouch;
    private HudInfo _hudInfo;
    private HudDamageFeedback _hudDamageFeedback;
    private HudDynamics _hudDynamics;
    private HudPointShooting _pointShooting;
    private HudScan _scan;
    private HudOverheatIndicator _overheatIndicator;
    private HudHealthBar _healthBar;

    private UIBaseButton _droneButton;
    private UIBaseButton _repairButton;
    private UILabel _droneLabel;
    private UILabel _repairLabel;

    private UIBaseButton _pointShootingButton;
    private UIBaseButton _scanButton;

    /// <summary>
    /// Components that receive the layout and player registration calls. Awake fills it from the
    /// hierarchy and then adds the components created at runtime.
    /// </summary>
    private List<HudComponent> _components;

    public static HudScreen Open() {
        return NUIWindow.Open<HudScreen>();
    }
    
    // NUIWindow
    public override bool IsBlockingInput() {
        return false;
    }
    
    /// <summary>
    /// Optional. Every use checks it for null, so the screen works without a hit animation
    /// assigned.
    /// </summary>
    public UIAnimationShaderDistortionTexture onHitAnimation;

    private void Awake() {
        GetComponent(ref _pauseButton, "Left/PauseButton");
        
        GetComponent(ref _coverButton, "Right/CoverButton");
        GetComponent(ref _fireButton, "Right/FireButton");

        GetComponent(ref _changeCoverLeftButton, "Left/ChangeCoverLeftButton");
        GetComponent(ref _changeCoverRightButton, "Right/ChangeCoverRightButton");

        GetComponent(ref _pointShooting, "Center/PointShooting");
        
        _droneButton = transform.Find("Right/Drone/Button").GetComponent<UIBaseButton>();
        _repairButton = transform.Find("Right/Repair/Button").GetComponent<UIBaseButton>();

        _droneLabel = transform.Find("Right/Drone/Label").GetComponent<UILabel>();
        _repairLabel = transform.Find("Right/Repair/Label").GetComponent<UILabel>();

        _pointShootingButton = transform.Find("Center/PointShooting/Button").GetComponent<UIBaseButton>();
        _scanButton = transform.Find("Left/Scan/Button").GetComponent<UIBaseButton>();

        _pauseButton.onClick += Singleton.nui.ShowPausePopup;

        _coverButton.onClick += OnCoverButton;
        _fireButton.onClick += OnFireButton;

        _changeCoverLeftButton.onClick += OnChangeCoverLeftButton;
        _changeCoverRightButton.onClick += OnChangeCoverRightButton;

        // Passing true includes inactive children. HudTouch and HudInfo are added to the object
        // only after this search, so they are appended by hand below.
        _components = new List<HudComponent>(this.GetComponentsInChildren<HudComponent>(true));
        
        // Replaces the reference found by path above with the first HudPointShooting among the
        // gathered components. The event subscriptions below depend on this result not being null.
        _pointShooting = Util.FirstOfType<HudPointShooting, HudComponent>(_components);
        _scan = Util.FirstOfType<HudScan, HudComponent>(_components);
        _overheatIndicator = Util.FirstOfType<HudOverheatIndicator, HudComponent>(_components);
        _healthBar = Util.FirstOfType<HudHealthBar, HudComponent>(_components);
        
        // Each point-shooting phase change reruns UpdateState, because the change-cover buttons
        // are hidden while point shooting is active.
        _pointShooting.onActivate += UpdateState;
        _pointShooting.onShootingPhase += UpdateState;
        _pointShooting.onDeactivate += UpdateState;
        
        _hudTouch = gameObject.AddComponent<HudTouch>();
        _hudInfo = gameObject.AddComponent<HudInfo>();
        _hudDamageFeedback = gameObject.GetComponent<HudDamageFeedback>();
        _hudDynamics = gameObject.GetComponent<HudDynamics>();
        
        _components.Add(_hudTouch);
        _components.Add(_hudInfo);
        _components.Add(_hudDamageFeedback);
        _components.Add(_hudDynamics);
        
        // The Init calls follow their dependencies: point shooting needs the touch input, HudInfo
        // needs both, and damage feedback needs HudInfo and point shooting.
        _pointShooting.Init(_hudTouch);
        
        _hudInfo.Init(_pointShooting, _hudTouch);
        
        _hudDamageFeedback.Init(_hudInfo, _pointShooting);
    }

    public void Init() {
        // The screen starts inactive. RegisterPlayer is what turns it on.
        gameObject.SetActive(false);
    }

    Player _player;
    
    /// <summary>
    /// Only the first player is taken. Later calls are ignored until UnregisterPlayer clears
    /// _player. Components are registered before the player events are subscribed, and UpdateState
    /// runs last so the cover buttons match the new player at once.
    /// </summary>
    public void RegisterPlayer(Player player) {
        if (_player != null) return;
        
        _player = player;

        gameObject.SetActive(true);

        _components.ForEach(c => c.RegisterPlayer(player));
        
        _player.onCoverStateChange += OnPlayerCoverStateChange;
        _player.onDamage += OnPlayerDamage;
        
        UpdateState();
    }

    /// <summary>
    /// Reverses RegisterPlayer in the opposite order but leaves the GameObject active. With no
    /// player registered it returns at once, so a second call does nothing.
    /// </summary>
    public void UnregisterPlayer() {
        if (_player == null) return;
        
        _player.onCoverStateChange -= OnPlayerCoverStateChange;
        _player.onDamage -= OnPlayerDamage;
        
        _components.ForEach(c => c.UnregisterPlayer());

        _player = null;
    }

    protected override void OnActivate() {
        // Each activation forgets all earlier hide requests, so initiators left over from before
        // cannot keep the screen hidden.
        _hideInitiators.Clear();

        ShowTaskMessage(string.Empty);
        
        UpdateSettings();
        
        // Subscribed after the first UpdateSettings call so the current settings apply
        // immediately. OnDeactivate removes this handler.
        Singleton.settings.onSettingsChanged += UpdateSettings;

        base.OnActivate();
    }

    protected override void OnDeactivate() {
        // Unsubscribes only while the singleton still exists, so deactivating during teardown does
        // not reach into a settings object that is gone.
        if (Singleton.Exists()) {
            Singleton.settings.onSettingsChanged -= UpdateSettings;
        }
        
        // Ends any running point shooting and any hit animation together with the screen.
        if (_pointShooting.IsActive()) {
            _pointShooting.Deactivate();
        }
        
        if (onHitAnimation != null) {
            onHitAnimation.Stop();
        }
        
        base.OnDeactivate();
    }

    /// <summary>
    /// Drops the player event subscriptions so the player no longer calls into a destroyed screen.
    /// </summary>
    private void OnDestroy() {
        UnregisterPlayer();
    }

    protected override void OnLayout() {
        _components.ForEach(c => c.OnLayout());
    }

    /// <summary>
    /// Reapplies the touch-zone setup and the button visibility whenever settings change.
    /// </summary>
    private void UpdateSettings() {
        _hudTouch.UpdateSetup();

        UpdateState();
    }

    /// <summary>
    /// Objects that have asked to hide the screen. Because this is a set, one initiator hiding
    /// twice needs only one show.
    /// </summary>
    private HashSet<object> _hideInitiators = new HashSet<object>();

    /// <summary>
    /// The screen stays active only while no initiator asks to hide it. Example: A hides, B hides,
    /// A shows; one initiator is left, so the screen stays hidden until B shows. Showing with an
    /// initiator that never hid only removes nothing and re-checks the count.
    /// </summary>
    public void Show(bool show, object initiator) {
        if (show) {
            _hideInitiators.Remove(initiator);
        }
        else {
            _hideInitiators.Add(initiator);
        }
        gameObject.SetActive(_hideInitiators.Count == 0);
    }

    public void ActivatePointShooting(float duration, int maxPoints, float damageModifier, float damageModifierBoss) {
        _pointShooting.Activate(duration, maxPoints, damageModifier, damageModifierBoss);
    }
    
    public void ActivateScan(float accuracyModifier, float speed, float damageModifier, float weakSpotDamageModifier, float scanDuration, float modifierDuration) {
        // A request made while a scan is already running is ignored rather than restarting the
        // scan.
        if (!_scan.isRunning) {
            _scan.Activate(accuracyModifier, speed, damageModifier, weakSpotDamageModifier, scanDuration, modifierDuration);
        }
    }
    
    public bool IsScanModeActive()
    {
        return _scan.isRunning;
    }

    public bool IsFireButtonPressed() {
        return _fireButton.isPressed;
    }

    public bool IsPlayerWantsToAim() {
        return _hudTouch.IsPlayerAiming();
    }
    
    public bool IsPlayerAiming() {
        return _hudTouch.IsPlayerAiming();
    }

    public bool IsPlayerLookingAround() {
        return _hudTouch.IsPlayerLookingAround();
    }

    public Vector2 GetPlayerMovementInput() {
        return _hudTouch.GetPlayerMovementInput();
    }

    public bool IsPointShootingActive() {
        return _pointShooting.IsActive();
    }

    public bool IsPlayerShootingWithPointShooting() {
        return _pointShooting.IsShootingPhaseActive();
    }

    public HudPointShooting.ShootingPoint GetCurrentShootingPoint() {
        return _pointShooting.GetCurrentShootingPoint();
    }

    public int GetPointShootingAbilityID() {
        return _pointShooting.GetAbilityID();
    }

    public Vector2 GetCameraRotationDeltaAndReset() {
        return _hudTouch.GetCameraRotationDeltaAndReset();
    }

    public bool IsCameraBeingRotated()
    {
        return _hudTouch.IsRightZonePressed() || _hudTouch.IsLeftZonePressed();
    }

    /// <summary>
    /// The sight is hidden during point shooting and while a registered player reloads. With no
    /// player, only point shooting decides.
    /// </summary>
    public bool IsSightShowing() {
        return !(_pointShooting.IsActive() || (_player != null && _player.IsReloading()));
    }

    /// <summary>
    /// The sight is a circle whenever the right touch zone is not pressed.
    /// </summary>
    public bool IsSightCircle() {
        return !_hudTouch.IsPlayerAiming();
    }

    public Vector2 GetSightViewportPosition() {
        return _overheatIndicator.GetSightViewportPosition();
    }

    public Vector2 GetCameraPressPos()
    {
        return _hudTouch.GetRightZonePressPos();
    }

    private void OnCoverButton() {
        if (_player == null) return;
        
        _player.TryCoverInOut();
    }
    
    private void OnFireButton() {
    }

    /// <summary>
    /// Both change-cover handlers do nothing without a player or when the player cannot move in
    /// that direction.
    /// </summary>
    private void OnChangeCoverLeftButton() {
        if (_player != null && _player.CanCoverLeft()) {
            _player.CoverLeft();
        }
    }

    private void OnChangeCoverRightButton() {
        if (_player != null && _player.CanCoverRight()) {
            _player.CoverRight();
        }
    }

    private void OnPlayerCoverStateChange(Character c) {
        UpdateState();
    }
    
    /// <summary>
    /// Picks one of three effect strengths from the damage. Explosions, sniper bots and drones get
    /// the full set: vibration 1, animation 1, noise 0.24 and aberration 2. Bots with machine guns
    /// or shotguns, and heavy robots, get 0.5, 0.6, 0.13 and 1. Every other hit gets vibration 0.2
    /// and animation 0.4, with no noise and no aberration.
    /// </summary>
    private void OnPlayerDamage(Character to, DamageInfo info) {
        float animOn = 0;
        float noise = 0;
        float ab = 0;
        float vibratePower = 0;

        Character character = info.source;
        // Null when the source is not a Bot, so the bot checks below fall through for drones,
        // other characters and a missing source.
        Bot bot = character is Bot ? character as Bot:null;

        if (info is ExplosionInfo) {
            vibratePower = 1;
            animOn = 1;
            noise = 0.24f;
            ab = 2;
        }
        else if(bot && bot.IsSniper()){
            vibratePower = 1;
            animOn = 1;
            noise = 0.24f;
            ab = 2;
        }
        else if (character is Drone) {
            vibratePower = 1;
            animOn = 1;
            noise = 0.24f;
            ab = 2;
        }
        else {
            // Reached only for damage that is not an explosion and does not come from a sniper bot
            // or a drone, including damage with no source.
            if (bot && (bot.inventory.weapon.data.type == WeaponData.Type.Machinegun 
                        || bot.inventory.weapon.data.type == WeaponData.Type.Shotgun 
                        || bot.IsRobotHeavy())) {
                vibratePower = 0.5f;
                animOn = 0.6f;
                noise = 0.13f;
                ab = 1;
            }
            else {
                vibratePower = 0.2f;
                animOn = 0.4f;
            }
        }
        
        // The hit animation draws with the pause button's atlas material and lasts 1.5 times
        // animOn. For example, 1.5 × 0.4 = 0.6 for light hits and 1.5 × 1 = 1.5 for the strongest
        // tier.
        if (onHitAnimation != null) {
            onHitAnimation.specifiedMaterial = _pauseButton.background.atlas.spriteMaterial;
            onHitAnimation.distortionFactor.x = -0.03f;
            onHitAnimation.duration = 1.5f * animOn;
            onHitAnimation.Play();
        }
            
        // The post effects play only in tiers that set them, so light hits skip both. Vibration
        // plays in every case, at the power chosen above.
        if (ab > 0) {
			Scene.PostEffects.PlayAberration(ab);
		}

		if (noise > 0) {
			Scene.PostEffects.PlayNoise(noise);
		}
		_hudDynamics.PlayDamage(vibratePower);
    }
    
    /// <summary>
    /// The fire and cover buttons are hidden when auto-fire or hold-to-cover take their place. The
    /// change-cover buttons show only when covers are not switched automatically, point shooting is
    /// off and the player can move that way. Without a player, those two buttons keep their last
    /// state.
    /// </summary>
    private void UpdateState() {
        var isActive = _pointShooting.IsActive();

        _fireButton  .gameObject.SetActive(!Singleton.settings.AutoFire);
        _coverButton .gameObject.SetActive(!Singleton.settings.HoldToCover);

        if (_player != null) {
            _changeCoverLeftButton .gameObject.SetActive(!Singleton.settings.AutoChangeCovers && !isActive && _player.CanCoverLeft());
            _changeCoverRightButton.gameObject.SetActive(!Singleton.settings.AutoChangeCovers && !isActive && _player.CanCoverRight());
        }
    }

    public void PlayHudAppear() {
        _hudDynamics.PlayAppear();
    }

    public void ShowAlertMessage(string text) {
        _hudInfo.ShowAlertMessage(text);
    }
    
    public void ShowTaskMessage(string text) {
        _hudInfo.ShowTaskMessage(text);
    }
    
    public void ShowScore(string text) {
        _hudInfo.ShowScore(text);
    }
    
    public void ShowLeftTip(string text) {
        _hudInfo.ShowLeftTipLabel(text);
    }

    public void ShowRightTip(string text) {
        _hudInfo.ShowRightTipLabel(text);
    }
    
    public void ShowCenterTip(string text) {
        // Uses white for both colours.
        _hudInfo.ShowCenterTipLabel(text, Color.white, Color.white);
    }
    
    public void ShowCenterTip(string text, Color color1, Color color2)
    {
        _hudInfo.ShowCenterTipLabel(text, color1, color2);
    }

    public T AnimateLeftTip<T>() where T : UIAnimation {
        return _hudInfo.AnimateLeftTip<T>();
    }

    public T AnimateRightTip<T>() where T : UIAnimation {
        return _hudInfo.AnimateRightTip<T>();
    }

    public T AnimateCenterTip<T>() where T : UIAnimation {
        return _hudInfo.AnimateCenterTip<T>();
    }
    
    public void ShowInfo(string info) {
    }

    public void ShowCursorInfo(string info) {
    }

    public void ShowNotifier(string info) {
    }

    public void ShowNotifierLong(string info) {
    }

    public void ShowAlert(string text) {
    }

    public void CutSceneMessageOnly(bool isTrue) {
    }

    public void ShowBonus(string text, Texture2D icon) {
    }

    public void SetBossName(string value) {
    }

    public void FadeBossName(bool fadeOut, float time) {
    }
	
    public void ClearCursorInfo() {
    }

    public bool IsShowingCursorInfo() {
        return false;
    }

#region Components

    /// <summary>
    /// Controllers are created lazily, one per GameObject, on first access. The element's local
    /// position at that moment becomes its visible position.
    /// </summary>
    private Dictionary<GameObject, VisibilityController> _visibilityControllers = new Dictionary<GameObject, VisibilityController>();
    
    /// <summary>
    /// Returns the cached controller, or builds one with the offset from TryGetHideOffset and
    /// caches it. Each button and label pair gets two controllers, because the pair sits on
    /// different objects.
    /// </summary>
    private VisibilityController TryGetVisibilityController(UnityEngine.Component component) {
        VisibilityController visCtrl = null;
        if (_visibilityControllers.TryGetValue(component.gameObject, out visCtrl)) {
            return visCtrl;
        }

        visCtrl = new VisibilityController(component.gameObject, TryGetHideOffset(component));
        
        _visibilityControllers.Add(component.gameObject, visCtrl);
        
        return visCtrl;
    }

    /// <summary>
    /// Slide-away distance for each known element. The pause, drone and change-cover elements move
    /// along x, repair moves up along y, and the point-shooting and scan buttons move down along y.
    /// Any other component gets zero, so hiding it changes only the flag and not the position.
    /// </summary>
    private Vector3 TryGetHideOffset(UnityEngine.Component component) {
        if (component == _pauseButton) {
            return new Vector3(-1550f, 0f, 0f);
        }
        else if (component == _droneButton) {
            return new Vector3( 2550f, 0f, 0f);
        }
        else if (component == _droneLabel) {
            return new Vector3( 3250f, 0f, 0f);
        }
        else if (component == _repairButton) {
            return new Vector3(0f,  2550f, 0f);
        }
        else if (component == _repairLabel) {
            return new Vector3(0f,  2950f, 0f);
        }
        else if (component == _pointShootingButton) {
            return new Vector3(0f, -2700f, 0f);
        }
        else if (component == _scanButton) {
            return new Vector3(0f, -2700f, 0f);
        }
        else if (component == _changeCoverLeftButton) {
            return new Vector3(-1800f, 0f, 0f);
        }
        else if (component == _changeCoverRightButton) {
            return new Vector3( 1800f, 0f, 0f);
        }
        else {
            return Vector3.zero;
        }
    }

    public bool isPauseButtonVisible {
        get {
            return TryGetVisibilityController(_pauseButton).isVisible;
        }
        set {
            TryGetVisibilityController(_pauseButton).isVisible = value;    
        }
    }

    public bool isDroneButtonVisible {
        get {
            return TryGetVisibilityController(_droneButton).isVisible;
        }
        set {
            // Button and label move together, each by its own offset: 2550 and 3250 along x.
            TryGetVisibilityController(_droneButton).isVisible = value;
            TryGetVisibilityController(_droneLabel).isVisible  = value;
        }
    }

    public bool isRepairButtonVisible {
        get {
            return TryGetVisibilityController(_repairButton).isVisible;
        }
        set {
            // Same pairing as the drone: 2550 and 2950 along y.
            TryGetVisibilityController(_repairButton).isVisible = value;
            TryGetVisibilityController(_repairLabel).isVisible  = value;
        }
    }
    
    public bool isPointShootingButtonVisible {
        get {
            return TryGetVisibilityController(_pointShootingButton).isVisible;
        }
        set {
            TryGetVisibilityController(_pointShootingButton).isVisible = value;
        }
    }

    public bool isScanButtonVisible {
        get {
            return TryGetVisibilityController(_scanButton).isVisible;
        }
        set {
            TryGetVisibilityController(_scanButton).isVisible = value;
        }
    }

    public bool isChangeCoverLeftButtonVisible {
        get {
            return TryGetVisibilityController(_changeCoverLeftButton).isVisible;
        }
        set {
            TryGetVisibilityController(_changeCoverLeftButton).isVisible = value;
        }
    }

    public bool isChangeCoverRightButtonVisible {
        get {
            return TryGetVisibilityController(_changeCoverRightButton).isVisible;
        }
        set {
            TryGetVisibilityController(_changeCoverRightButton).isVisible = value;
        }
    }
    
    /// <summary>
    /// These two are plain stored flags. Setting them has no side effect here.
    /// </summary>
    public bool isRightTouchZoneTipVisible {
        get; 
        set;
    }

    public bool isLeftTouchZoneTipVisible {
        get;
        set;
    }
    
    public UIBaseButton changeCoverLeftButton       { get { return _changeCoverLeftButton;  } }
    public UIBaseButton changeCoverRightButton      { get { return _changeCoverRightButton; } }
    public UIBaseButton droneButton                 { get { return _droneButton;            } }
    public UIBaseButton repairButton                { get { return _repairButton;           } }
    public UIBaseButton pointShootingButton         { get { return _pointShootingButton;    } }
    public UIBaseButton scanButton                  { get { return _scanButton;             } }
    public HudPointShooting hudPointShooting        { get { return _pointShooting;          } }
    public HudScan hudScan                          { get { return _scan; }                }
    public HudTouch hudTouch                        { get { return _hudTouch;               } }
    public HudHealthBar healthBar                   { get { return _healthBar;              } }
#endregion
}
