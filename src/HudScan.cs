/*
 * Runs a timed scan mode that puts time into bullet time at a given speed and labels non-player
 * characters on the HUD. Activate starts bullet time, a sound and a color-correction sweep, gives
 * each player weapon a ScanModifier, and pairs each character with a Scanner and a ScanInfo, which
 * is a line-and-label HUD pointer. Update advances a real-time clock that drives the sweep and
 * calls Deactivate when the duration runs out; a task change also ends the mode. LateUpdate runs
 * every frame to cycle the label text through Hint, Name and Health every 2 seconds, to let each
 * scanner reveal and place its label after a distance-based delay, and to retire scanners whose
 * targets are gone. ScanInfo objects are pooled in a cache, and a static table of labels placed in
 * the current frame lets later labels move away from earlier ones.
 */
using System.Collections.Generic;
using System.Linq;
using Zenmetor.Localization;
using Zenmetor.SoundManager;
using UnityEngine;

public class HudScan : HudComponent {
    /// <summary>
    /// Outline colors by target: non-informant bots and drones get gray, informant bots orange,
    /// hostages green, and explosive destructibles red. The colors are built from 0–255 byte
    /// channels.
    /// </summary>
    public static Color EnemyOutlineColor = Util.ColorFromBytes(180, 180, 180, 255);
    public static Color InformantOutlineColor = Util.ColorFromBytes(180, 101, 0, 255);
    public static Color HostageOutlineColor = Util.ColorFromBytes(101, 180, 0, 255);
    public static Color ExplosiveOutlineColor = Util.ColorFromBytes(255, 4, 4, 255);

    /// <summary>
    /// True between Activate and Deactivate. Both methods return early when it already holds the
    /// wanted value, which keeps the scene-event subscriptions and bullet time paired.
    /// </summary>
    bool _isRunning;
    /// <summary>
    /// Unscaled seconds since Activate, frozen while TimeControl reports a pause. It drives the
    /// color-correction sweep and the timeout, and onScanModeStopped reports it.
    /// </summary>
    float _scanRealTime;
    /// <summary>
    /// Created on first use, reused for every later scan, and disposed in OnDestroy.
    /// </summary>
    ISoundEffect _activationEffect;
    ISoundEffect _deactivationEffect;

    /// <summary>
    /// Hidden prototype HUD element that every displayed ScanInfo is cloned from. It is created on
    /// the first Activate and kept afterwards.
    /// </summary>
    ScanInfo _scanInfoTemplate;
    /// <summary>
    /// Channel whose text is sent at the next timer expiry; UpdateScanners cycles it Hint, Name,
    /// Health every 2 seconds.
    /// </summary>
    Scanner.Channel _currentChannel;
    GTCountdownTimer _currentChannelTimeout = new GTCountdownTimer();

    /// <summary>
    /// Defaults only: Activate overwrites the duration, the time scale and both distance/time pairs
    /// before any scan reads them. ScanTime0 and ScanTime1 are the real-time points where the sweep
    /// reaches ScanDistance0 and ScanDistance1.
    /// </summary>
    float ScanDuration = 3.0f;
    float ScanTimeScale = 1.0f / 8.0f;
    float ScanDistance0 = 1.0f;
    float ScanTime0 = 0.5f;
    float ScanDistance1 = 25.0f;
    float ScanTime1 = 2.0f;
    float MaxScanInfoDistance = 15.0f;
    float _weakSpotDamageModifier = 1.0f;

    /// <summary>
    /// Hidden ScanInfo objects kept for reuse, so HUD elements are not instantiated on every scan.
    /// </summary>
    List<ScanInfo> _scanInfoCache = new List<ScanInfo>();
    /// <summary>
    /// Scratch list for UpdateScanners, because _activeScanners cannot be changed while it is being
    /// enumerated.
    /// </summary>
    List<Scanner> _inactiveScanners = new List<Scanner>();
    Dictionary<Scanner, ScanInfo> _activeScanners = new Dictionary<Scanner, ScanInfo>();

    void Awake() {
        enabled = true;
    }

    void Start() {
        Singleton.events.onTaskChanged += OnTaskChanged;
    }

    /// <summary>
    /// Runs whether or not the mode is active, so scanners keep updating and labels stay on screen
    /// after Deactivate. They stop only when their targets go away or the next Activate clears
    /// them.
    /// </summary>
    void LateUpdate() {
        UpdateScanners();
    }

    void Update() {
        // Only the visual sweep and the timeout depend on the mode being active.
        if (!_isRunning)
            return;

        _scanRealTime += TimeControl.IsPaused() ? 0.0f : TimeControl.realTimeDelta;

        // realPoint is not clamped, so the distance extrapolates past both ends. With scanDuration
        // 3 (ScanTime0 0.3, ScanTime1 1.5), at 0.9 s realPoint is 0.5 and the distance is 13; at 3
        // s realPoint is 2.25 and the distance is 55.
        float realPoint = (_scanRealTime - ScanTime0) / (ScanTime1 - ScanTime0);
        float distance = ScanDistance0 * (1.0f - realPoint) + ScanDistance1 * realPoint;
        Singleton.visual.SetColorCorrectionDistance(distance);
        // The animation input is five times the fractional part of the level time: a ramp from 0
        // to just under 5 that restarts each second.
        Singleton.visual.SetColorCorrectionAnimation(5.0f * (Time.timeSinceLevelLoad - Mathf.Floor(Time.timeSinceLevelLoad)));

        // The timeout uses the real-time clock, so the bullet-time scale does not stretch the
        // scan.
        if (_scanRealTime >= ScanDuration)
            Deactivate();
    }

    void OnDestroy() {
        // The unsubscribe is skipped when the Singleton no longer exists.
        if (Singleton.Exists())
            Singleton.events.onTaskChanged -= OnTaskChanged;

        // Only effects that were actually fetched are disposed; they are cast to IDisposable for
        // that.
        if (_activationEffect != null) ((System.IDisposable)_activationEffect).Dispose();
        if (_deactivationEffect != null) ((System.IDisposable)_deactivationEffect).Dispose();
    }

    /// <summary>
    /// Any task change ends a running scan.
    /// </summary>
    void OnTaskChanged(Task task) {
        if (isRunning)
            Deactivate();
    }

    public bool isRunning {
        get { return _isRunning; }
    }

    /// <summary>
    /// accuracyModifier, damageModifier and modifierDuration go to each weapon's ScanModifier, and
    /// weakSpotDamageModifier goes to each CharacterScanner, which passes it to Character.Scan.
    /// speed becomes the bullet-time scale, and scanDuration sets the timeout and the sweep
    /// timings. A call while already running is ignored, so the running scan keeps its arguments.
    /// </summary>
    public void Activate(float accuracyModifier, float speed, float damageModifier, float weakSpotDamageModifier, float scanDuration, float modifierDuration) {
        if (_isRunning)
            return;

        _isRunning = !_isRunning;

        ScanDuration = scanDuration;
        ScanTimeScale = speed;
        ScanDistance0 = 1.0f;
        // Sweep timings are fractions of the duration: with 3 s the distance is 1 at 0.3 s and 25
        // at 1.5 s. StartScan uses the same pairs to delay each target's label according to its
        // distance.
        ScanTime0 = ScanDuration * 0.1f;
        ScanDistance1 = 25.0f;
        ScanTime1 = ScanDuration * 0.5f;
        MaxScanInfoDistance = 15.0f;
        _weakSpotDamageModifier = weakSpotDamageModifier;

        _scanRealTime = 0.0f;
        // The duration of float.MaxValue / 2 keeps bullet time running until Deactivate calls
        // StopBulletTime.
        Singleton.timeControl.RunBulletTime(float.MaxValue / 2.0f, ScanTimeScale, 0.25f, 0.25f, false);

        if (_activationEffect == null)
            _activationEffect = SoundManager.Instance.GetEffect("scan_mode");
        _activationEffect.Play();

        Singleton.visual.EnableColorCorrection("ColorRamp01");

        // These subscriptions are removed in Deactivate; the _isRunning guard keeps them from
        // being added twice.
        Scene.OnDestructibleAdded += OnDestructibleAddedToScene;
        Scene.OnCharacterAdded += OnCharacterAddedToScene;
        // Every weapon in the player's inventory gets a ScanModifier, added if missing and
        // re-initialised on each activation.
        foreach (var weapon in _player.inventory.weapons) {
            var modifier = Util.GetOrAddComponent<ScanModifier>(weapon.gameObject);
            modifier.Init(damageModifier, accuracyModifier, modifierDuration);
        }

        // The template sits under the HUD at zero local position and unit scale; clones take over
        // its parent and scale.
        if (_scanInfoTemplate == null) {
            var hudScanInfo = Util.CreateGameObject("HudScanInfo");
            Util.SetParent(hudScanInfo.transform, Singleton.nui.hud.transform);
            hudScanInfo.transform.localPosition = Vector3.zero;
            hudScanInfo.transform.localScale = Vector3.one;
            _scanInfoTemplate = new ScanInfo(hudScanInfo);
        }

        // Labels left from the previous scan are hidden and recycled before new scanners are made
        // for the characters now in the scene.
        CleanupScanners();
        foreach (var character in Scene.Chars)
            if (!(character is Player))
                StartScan(character);

        // Listeners receive 0 as the elapsed time at the start.
        Singleton.events.onScanModeStarted.Invoke(0.0f);
    }

    public void Deactivate() {
        if (!_isRunning)
            return;

        _isRunning = !_isRunning;

        Singleton.timeControl.StopBulletTime();
        if (_deactivationEffect == null)
            _deactivationEffect = SoundManager.Instance.GetEffect("scan_mode_leave");
        _deactivationEffect.Play();
        bool smooth = true;
        Singleton.visual.DisableColorCorrection(smooth);

        // Scanners are not cleared here; see LateUpdate.
        Scene.OnDestructibleAdded -= OnDestructibleAddedToScene;
        Scene.OnCharacterAdded -= OnCharacterAddedToScene;

        StopAllCoroutines();

        // Listeners get the real seconds the scan ran. This is less than the duration when a task
        // change or a direct call ended the scan early.
        Singleton.events.onScanModeStopped.Invoke(_scanRealTime);
    }

    /// <summary>
    /// Empties _activeScanners, hiding each label and returning its ScanInfo to the cache. First()
    /// is read again on each pass because that entry is removed at the end of the pass.
    /// </summary>
    void CleanupScanners() {
        while (_activeScanners.Count > 0) {
            var scanner = _activeScanners.First().Key;
            var scanInfo = _activeScanners.First().Value;

            scanInfo.isActive = false;
            _scanInfoCache.Add(scanInfo);

            _activeScanners.Remove(scanner);
        }
    }

    /// <summary>
    /// UpdateScanners advances _currentChannel right after sending text, so this mapping steps back
    /// to the channel shown most recently: Name gives Hint, Health gives Name, Hint gives Health.
    /// Active scanners refresh their text this way without moving the cycle.
    /// </summary>
    public void UpdateActiveScanners() {
        if (_activeScanners != null && _activeScanners.Count > 0) {
            Scanner.Channel nextChannel = _currentChannel;
            switch (_currentChannel) {
                case Scanner.Channel.Hint: nextChannel = Scanner.Channel.Health; break;
                case Scanner.Channel.Name: nextChannel = Scanner.Channel.Hint; break;
                default: nextChannel = Scanner.Channel.Name; break;
            }

            foreach (KeyValuePair<Scanner, ScanInfo> kv in _activeScanners) {
                if (kv.Key.IsActive()) {
                    kv.Key.UpdateText(kv.Value, nextChannel);
                }
            }
        }
    }

    void UpdateScanners() {
        // The occupied-position table is reset once per frame before any scanner places its label.
        // A label therefore only avoids labels placed earlier in the same frame, in dictionary
        // enumeration order.
        ScanInfo.CleanupOccupiedPositions();

        // Whenever the 2-second timer is not running, every live scanner gets the current channel,
        // the channel advances Hint to Name to Health to Hint, and the timer restarts. Each
        // channel therefore shows for about 2 seconds, apart from the Hint text that scanners set
        // themselves when a label first appears.
        if (!_currentChannelTimeout.IsRunning()) {
            foreach (KeyValuePair<Scanner, ScanInfo> kv in _activeScanners) {
                if (kv.Key.IsActive()) {
                    kv.Key.UpdateText(kv.Value, _currentChannel);
                }
            }

            switch (_currentChannel) {
                case Scanner.Channel.Hint: _currentChannel = Scanner.Channel.Name; break;
                case Scanner.Channel.Name: _currentChannel = Scanner.Channel.Health; break;
                default: _currentChannel = Scanner.Channel.Hint; break;
            }

            _currentChannelTimeout.Run(2.0f);
        }

        // Live scanners update their labels. Scanners whose target is gone, or whose destructible
        // is destroyed, are collected; after the loop their labels are hidden and returned to the
        // cache.
        foreach (KeyValuePair<Scanner, ScanInfo> kv in _activeScanners) {
            if (kv.Key.IsActive())
                kv.Key.Update(kv.Value);
            else
                _inactiveScanners.Add(kv.Key);
        }
        
        foreach (Scanner toDispose in _inactiveScanners) {
            ScanInfo scanInfo = _activeScanners[toDispose];

            scanInfo.isActive = false;
            _scanInfoCache.Add(scanInfo);

            _activeScanners.Remove(toDispose);
        }
        _inactiveScanners.Clear();
    }

    /// <summary>
    /// Delays each target's label by its distance from the player: realPoint clamps (distance −
    /// ScanDistance0) / (ScanDistance1 − ScanDistance0) to 0..1 and blends ScanTime0 into
    /// ScanTime1. With scanDuration 3, a target 13 units away gives realPoint 0.5 and scanTime
    /// 0.3·0.5 + 1.5·0.5 = 0.9 s, while one 40 units away clamps to 1.5 s. Without a player, the
    /// distance is measured from the origin.
    /// </summary>
    void StartScan<T>(T target) where T : Component {
        if (!target)
            return;

        Vector3 char0 = target.transform.position;
        Vector3 char1 = Scene.Exists() && Scene.Player ? Scene.Player.transform.position : Vector3.zero;
        float distance = (char0 - char1).magnitude;
        float realPoint = Mathf.Clamp01((distance - ScanDistance0) / (ScanDistance1 - ScanDistance0));
        float scanTime = ScanTime0 * (1.0f - realPoint) + ScanTime1 * realPoint;

        // Takes the first cached ScanInfo, or clones the template when the cache is empty.
        System.Func<ScanInfo> getScanInfo = () => {
            ScanInfo scanInfo = null;
            if (_scanInfoCache.Count > 0) {
                scanInfo = _scanInfoCache[0];
                _scanInfoCache.RemoveAt(0);
            } else {
                scanInfo = new ScanInfo(_scanInfoTemplate);
            }

            return scanInfo;
        };

        // Characters get a CharacterScanner, and during a running tutorial a Chicken also gets a
        // WeakSpotScanner with its own label. Each scanner is a new object, so Dictionary.Add
        // never sees a duplicate key.
        if (target is Character) {
            _activeScanners.Add(new CharacterScanner(target as Character, scanTime, _weakSpotDamageModifier), getScanInfo());
            if (Tutorial.IsRunning() && target is Chicken) {
                _activeScanners.Add(new WeakSpotScanner(target as Character), getScanInfo());
            }
        } else if (target is Destructible) {
            _activeScanners.Add(new DestructibleScanner(target as Destructible, scanTime), getScanInfo());
        } else {
            _scanInfoCache.Add(getScanInfo());
        }
    }

    void OnDestructibleAddedToScene(Destructible destructible) {
    }

    /// <summary>
    /// Characters added while the mode runs are scanned as well, because this handler is subscribed
    /// only between Activate and Deactivate.
    /// </summary>
    void OnCharacterAddedToScene(Character character) {
        if (!(character is Player))
            StartScan(character);
    }

    /// <summary>
    /// One HUD pointer: a dot-and-line sprite placed at the target's screen position, with a label
    /// at the line's far end. The first constructor builds the template from the "DotAndLine" and
    /// "Label" children of a hierarchy. The second clones another ScanInfo's two objects under the
    /// same parent with the same scale. Both constructors leave the pointer hidden.
    /// </summary>
    class ScanInfo {
        Transform _lineTransform;
        Transform _labelTransform;
        GameObject _lineGameObject;
        GameObject _labelGameObject;
        UISprite _lineSprite;
        UILabel _label;

        public ScanInfo(GameObject hudScanInfo) {
            _lineTransform = hudScanInfo.transform.FindChild("DotAndLine");
            _labelTransform = hudScanInfo.transform.FindChild("Label");
            _lineGameObject = _lineTransform.gameObject;
            _labelGameObject = _labelTransform.gameObject;
            _lineSprite = _lineGameObject.GetComponent<UISprite>();
            _label = _labelGameObject.GetComponent<UILabel>();
            _lineGameObject.SetActive(false);
            _labelGameObject.SetActive(false);
        }

        public ScanInfo(ScanInfo scanInfo) {
            _lineGameObject = UnityEngine.Object.Instantiate(scanInfo._lineGameObject) as GameObject;
            _labelGameObject = UnityEngine.Object.Instantiate(scanInfo._labelGameObject) as GameObject;
            _lineTransform = _lineGameObject.transform;
            _labelTransform = _labelGameObject.transform;
            Util.SetParent(_lineTransform, scanInfo._lineTransform.parent);
            Util.SetParent(_labelTransform, scanInfo._labelTransform.parent);
            _lineTransform.localScale = scanInfo._lineTransform.localScale;
            _labelTransform.localScale = scanInfo._labelTransform.localScale;
            _lineSprite = _lineGameObject.GetComponent<UISprite>();
            _label = _labelGameObject.GetComponent<UILabel>();
            _lineGameObject.SetActive(false);
            _labelGameObject.SetActive(false);
        }

        /// <summary>
        /// Overlap box in HUD units: a label overlaps a placed one when it is within 24 vertically
        /// and 192 horizontally. Each correction step lengthens the line by 24.
        /// </summary>
        const float IntersectionDistanceY = 24.0f;
        const float IntersectionDistanceX = 192.0f;
        static Vector3 LocalScaleCorrection = new Vector3(IntersectionDistanceY, 0.0f, 0.0f);

        /// <summary>
        /// Line scale that SetPosition restores every call; its x is the distance from the dot to
        /// the label.
        /// </summary>
        static Vector3 BaseScale = new Vector3(64.0f, 32.0f, 1.0f);

        /// <summary>
        /// Static table, shared by all instances, of labels placed this frame, capped at 64
        /// entries. Once it is full, later labels are still moved away from overlaps but are no
        /// longer recorded.
        /// </summary>
        const int MaxOccupiedPositions = 64;
        static int _numOccupiedPositions = 0;
        static Vector3[] _occupiedPositions = new Vector3[MaxOccupiedPositions];
        static float[] _occupiedAngles = new float[MaxOccupiedPositions];

        /// <summary>
        /// Visibility is read from the line object alone; the setter keeps line and label in step.
        /// </summary>
        public bool isActive {
            get { return _lineGameObject.activeSelf; }
            set { _lineGameObject.SetActive(value); _labelGameObject.SetActive(value); }
        }

        public static void CleanupOccupiedPositions() {
            _numOccupiedPositions = 0;
        }

        /// <summary>
        /// Moves the label away from labels placed earlier in the frame. The angle is first mapped
        /// into 0..360. For each recorded label whose angle is within 45 degrees and whose box
        /// overlaps, the line is lengthened in 24-unit steps and the label moved to the new end
        /// until clear. The check then restarts from the first entry, since the new spot may hit
        /// another label. When a full pass finds no overlap, the position is recorded. For example,
        /// two steps turn the base length of 64 into 112.
        /// </summary>
        void CorrectPosition(float angle) {
            if (angle < 0.0f)
                angle = 360.0f + angle;

            while (true) {
                bool positionOK = true;
                for (int i = 0; i < _numOccupiedPositions; ++i) {
                    float deltaAngle = Mathf.Max(angle, _occupiedAngles[i]) - Mathf.Min(angle, _occupiedAngles[i]);
                    if (deltaAngle < 45.0f) {
                        UnityEngine.Vector3 occupied = _occupiedPositions[i];

                        int iter = 0;
                        UnityEngine.Vector3 localPosition = _labelTransform.localPosition;
                        if (Mathf.Abs(localPosition.y - occupied.y) <= IntersectionDistanceY && Mathf.Abs(localPosition.x - occupied.x) <= IntersectionDistanceX) {
                            Vector3 localScale = _lineTransform.localScale;
                            Vector3 basePos = _lineTransform.localPosition;
                            Vector3 direction = _lineTransform.right;
                            while (Mathf.Abs(localPosition.y - occupied.y) <= IntersectionDistanceY && Mathf.Abs(localPosition.x - occupied.x) <= IntersectionDistanceX) {
                                localScale += LocalScaleCorrection;
                                localPosition = basePos + direction * localScale.x;
                                ++iter;
                            }
                            if (iter > 0) {
                                _lineTransform.localScale = localScale;
                                _labelTransform.localPosition = localPosition;
                                positionOK = false;
                                break;
                            }
                        }
                    }
                }
                if (positionOK && _numOccupiedPositions < MaxOccupiedPositions) {
                    _occupiedPositions[_numOccupiedPositions] = _labelTransform.localPosition;
                    _occupiedAngles[_numOccupiedPositions] = angle;
                    _numOccupiedPositions += 1;
                    break;
                }
                if (positionOK)
                    break;
            }
        }

        public enum PointerOrientation {
            Auto,
            Up,
            Down,
            Left,
            Right
        }

        static Vector2 OneHalf = Vector2.one * 0.5f;

        /// <summary>
        /// Converts the world point to viewport coordinates shifted so that the screen center is 0
        /// and the edges are ±0.5. Points outside that range hide the pointer and return.
        /// </summary>
        public void SetPosition(Vector3 worldPos, PointerOrientation pointerOrientation) {
            UnityEngine.Vector2 viewPortPos = Scene.Camera.camera.WorldToViewportPoint(worldPos);
            viewPortPos = viewPortPos - OneHalf;

            if ((viewPortPos.x < -0.5f) || (viewPortPos.x > 0.5f) || (viewPortPos.y < -0.5f) || (viewPortPos.y > 0.5f)) {
                if (isActive)
                    isActive = false;
                
                return;
            }

            if (!isActive)
                isActive = true;

            // Viewport offset times screen size gives HUD coordinates from the center: an offset
            // of 0.25 on a 1920-wide screen gives x 480. z is fixed at -5.
            _lineTransform.localPosition = new Vector3(viewPortPos.x * UIUtil.ScreenWidth(), viewPortPos.y * UIUtil.ScreenHeight(), -5.0f);

            // Fixed orientations map to angles: Right 0, Up 90, Left 180, Down 270. Auto points
            // the line from the screen center toward the target, using the signed x–z angle of the
            // viewport offset.
            float angle = 0.0f;
            switch (pointerOrientation) {
                case PointerOrientation.Down:  angle = 270.0f; break;
                case PointerOrientation.Left:  angle = 180.0f; break;
                case PointerOrientation.Up:    angle =  90.0f; break;
                case PointerOrientation.Right: angle =   0.0f; break;
                default:
                    Vector3 worldPos2 = new Vector3(viewPortPos.x, 0, viewPortPos.y);
                    worldPos2.Normalize();
                    angle = Util.SignedAngleXZ(worldPos2, Vector3.right);
                    break;
            }
            _lineTransform.localRotation = Quaternion.Euler(0.0f, 0.0f, angle);
            _lineTransform.localScale = BaseScale;
            // The label starts at the line's far end, BaseScale.x units along its rotated right
            // axis.
            _labelTransform.localPosition = _lineTransform.localPosition + _lineTransform.right * _lineTransform.localScale.x;

            // Only Auto, Up and Down pointers are checked for overlaps; Left and Right pointers,
            // such as the weak-spot label, are placed as they are.
            switch (pointerOrientation) {
                case PointerOrientation.Auto:
                case PointerOrientation.Up:
                case PointerOrientation.Down:
                    CorrectPosition(angle); break;
            }

            // The NGUI pivot fixes which edge of the label sits at the line end. Angles near 0 pin
            // the left edge, those around 90 the bottom, those around 180 the right edge, and all
            // others, including 270, the top. Each pivot is written only when it differs, so an
            // unchanged pivot is not reassigned every frame.
            if (angle > -45.0f && angle <= 45.0f) {
                if (_label.pivot != UIWidget.Pivot.Left) _label.pivot = UIWidget.Pivot.Left;
            }
            else if (angle > 45.0f && angle <= 135.0f) {
                if (_label.pivot != UIWidget.Pivot.Bottom) _label.pivot = UIWidget.Pivot.Bottom;
            }
            else if (angle > 135.0f && angle <= 225.0f) {
                if (_label.pivot != UIWidget.Pivot.Right) _label.pivot = UIWidget.Pivot.Right;
            }
            else {
                if (_label.pivot != UIWidget.Pivot.Top) _label.pivot = UIWidget.Pivot.Top;
            }
        }

        public void SetText(string text) {
            _label.text = text;
        }

        public void SetAlpha(float alpha) {
            _lineSprite.alpha = alpha;
            _label.alpha = alpha;
        }
    }

    /// <summary>
    /// Base for the per-target scanners. IsActive decides whether HudScan keeps the scanner, Update
    /// runs every frame with the scanner's own ScanInfo, and UpdateText fills the label for a
    /// channel. The color strings are NGUI markup, closed by "[-]" in the texts below.
    /// </summary>
    abstract class Scanner {
        protected Scanner() {}
        public const float ScanTextTimeout = 2.0f;
        public const string GrayColor = "[7F7F7F]";
        public const string GreenColor = "[4CA44C]";
        public const string RedColor = "[BA1919]";
        public const string YellowColor = "[CCB935]";
        public enum Channel {
            Hint,
            Name,
            Health
        };
        public abstract bool IsActive();
        public abstract void Update(ScanInfo scanInfo);
        public abstract void UpdateText(ScanInfo scanInfo, Channel channel);
    }

    /// <summary>
    /// Reveals a character after its distance delay. Once the countdown drops below zero, the label
    /// appears with Hint text, the character is scanned once, and living hostages, bots and drones
    /// get an outline.
    /// </summary>
    class CharacterScanner : Scanner {
        Character _character;
        Hostage _characterAsHostage;
        Bot _characterAsBot;
        Drone _characterAsDrone;
        Chicken _characterAsChicken;
        float _scanTimeLeft;
        float _damageModifier;
        bool _isOutlined;

        public CharacterScanner(Character character, float scanDuration, float damageModifier) {
            _character = character;
            _scanTimeLeft = scanDuration;
            _damageModifier = damageModifier;
            _isOutlined = false;

            if (_character) {
                _characterAsHostage = _character as Hostage;
                _characterAsBot = _character as Bot;
                _characterAsDrone = _character as Drone;
                _characterAsChicken = _character as Chicken;
            }

            // The handler clears _isOutlined so that the next Update applies the outline again.
            if (Singleton.nui.hud && Singleton.nui.hud.hudPointShooting)
                Singleton.nui.hud.hudPointShooting.onDeactivate += OnDeactivatePointShooting;
        }

        void OnDeactivatePointShooting() {
            _isOutlined = false;
        }

        /// <summary>
        /// The scanner stays active while the character object exists, dead or alive, so dead
        /// characters keep a label.
        /// </summary>
        public override bool IsActive() {
            return _character ? true : false;
        }

        public override void Update(ScanInfo scanInfo) {
            if (!_character) return;

            // Counts unscaled time, so bullet time does not stretch the delay; paused frames do
            // not count.
            _scanTimeLeft -= TimeControl.IsPaused() ? 0.0f : TimeControl.realTimeDelta;

            if (_scanTimeLeft < 0.0f) {
                if (!scanInfo.isActive) {
                    scanInfo.isActive = true;
                    scanInfo.SetAlpha(1.0f);

                    UpdateText(scanInfo, Channel.Hint);

                    // Character.Scan runs only for a character not yet scanned, so a later scan
                    // mode does not scan it again. Enemies with a weak spot also get a HudWeakSpot
                    // aimed at the weak spot's collider.
                    if (!_character.IsScanned()) {
                        _character.Scan(_damageModifier);

                        if (_character.GetWeakSpot() && _character.IsEnemy()) {
                            var hudWeakSpot = Util.CreateGameObject("HudWeakSpot").GetComponent<HudWeakSpot>();
                            hudWeakSpot.targetCollider = _character.GetWeakSpot() ? _character.GetWeakSpot().collider : null;
                        }
                    }
                }

                // Outlines are applied once, and only while the character lives, after hiding its
                // overlays. Informant bots get the informant color, other bots and drones the
                // enemy color, and chickens and other types none.
                if (!_isOutlined) {
                    if (_character && _character.IsAlive()) {
                        _isOutlined = true;
                        if (_characterAsHostage) {
                            Singleton.visual.HideOverlays(_character.gameObject);
                            Singleton.visual.ShowOutline(_character.gameObject, HostageOutlineColor, false);
                        }

                        if (_characterAsBot) {
                            Singleton.visual.HideOverlays(_character.gameObject);
                            Singleton.visual.ShowOutline(_character.gameObject, _characterAsBot && _characterAsBot.IsInformant() ? InformantOutlineColor : EnemyOutlineColor, false);
                        }

                        if (_characterAsDrone) {
                            Singleton.visual.HideOverlays(_character.gameObject);
                            Singleton.visual.ShowOutline(_character.gameObject, EnemyOutlineColor, false);
                        }
                    }
                }

                // After the delay the position is refreshed every frame, at the head bone when
                // there is one, with an upward pointer.
                scanInfo.SetPosition(_character.headBone ? _character.headBone.position : _character.transform.position, ScanInfo.PointerOrientation.Up);
            }
        }

        /// <summary>
        /// Hint describes the action or outcome by type and life state. An informant bot shows
        /// CAPTURE or CAPTURED only once it has been scanned and reads as an enemy before that.
        /// Friendly drones and other types get empty text.
        /// </summary>
        public override void UpdateText(ScanInfo scanInfo, Channel channel) {
            if (!_character) {
                scanInfo.SetText(string.Empty);
                return;
            }

            switch (channel) {
                case Channel.Hint: {
                    if (_character.IsAlive()) {
                        if (_characterAsHostage) {
                            scanInfo.SetText(GreenColor + Strings.GetString("RESCUE") + "[-]");
                        } else if (_characterAsBot) {
                            scanInfo.SetText(_characterAsBot.IsScanned() && _characterAsBot.IsInformant() ? GreenColor + Strings.GetString("CAPTURE") + "[-]" : RedColor + Strings.GetString("NEUTRALIZE") + "[-]");
                        } else if (_characterAsDrone && !_characterAsDrone.IsFriend()) {
                            scanInfo.SetText(RedColor + Strings.GetString("NEUTRALIZE") + "[-]");
                        } else {
                            scanInfo.SetText(string.Empty);
                        }
                    } else {
                        if (_characterAsHostage) {
                            scanInfo.SetText(RedColor + Strings.GetString("DECEASED") + "[-]");
                        } else if (_characterAsBot) {
                            scanInfo.SetText(_characterAsBot.IsScanned() && _characterAsBot.IsInformant()  ? GreenColor + Strings.GetString("CAPTURED") + "[-]" : GrayColor + Strings.GetString("NEUTRALIZED") + "[-]");
                        } else if (_characterAsDrone && !_characterAsDrone.IsFriend()) {
                            scanInfo.SetText(GrayColor + Strings.GetString("NEUTRALIZED") + "[-]");
                        } else {
                            scanInfo.SetText(string.Empty);
                        }
                    }
                } break;

                case Channel.Name: {
                    scanInfo.SetText(Strings.GetString(_character.GetName()).ToUpper());
                } break;

                case Channel.Health: {
                    // Health is a whole percentage clamped to 0..100: health 37.5 of 50 gives 75,
                    // and negative health gives 0.
                    int healthPercentage = (int)Mathf.Clamp(100.0f * _character.health / _character.healthTotal, 0.0f, 100.0f);
                    scanInfo.SetText(healthPercentage.ToString() + "%");
                } break;
            }
        }
    }

    /// <summary>
    /// Labels a character's weak spot. It has no delay of its own and appears once the character
    /// has been scanned, for example by its CharacterScanner, and has a weak spot. The pointer
    /// points Right, so no overlap correction applies, and every channel shows the same text.
    /// </summary>
    class WeakSpotScanner : Scanner {
        Character _character;
        public WeakSpotScanner(Character character) {
            _character = character;
        }

        public override bool IsActive() {
            return _character ? true : false;
        }

        public override void Update(ScanInfo scanInfo) {
            if (!_character) return;
            if (!_character.IsScanned()) return;
            if (!_character.GetWeakSpot()) return;

            if (!scanInfo.isActive) {
                scanInfo.isActive = true;
                scanInfo.SetAlpha(1.0f);

                UpdateText(scanInfo, Channel.Hint);
            }

            scanInfo.SetPosition(_character.GetWeakSpot().bounds.center, ScanInfo.PointerOrientation.Right);
        }

        public override void UpdateText(ScanInfo scanInfo, Channel channel) {
            if (!_character || !_character.IsScanned() || !_character.GetWeakSpot()) {
                scanInfo.SetText(string.Empty);
                return;
            }

            scanInfo.SetText("[FFFFFF]" + Strings.GetString("WEAK SPOT") + "[-]");
        }
    }

    /// <summary>
    /// Same delay-and-reveal flow for destructibles. Cars, proxies and barrels get a red outline.
    /// IsActive turns false once the object is destroyed, which retires the scanner and recycles
    /// its label.
    /// </summary>
    class DestructibleScanner : Scanner {
        Destructible _destructible;
        DestructibleObject _destructibleObject;
        DestructibleBox _destructibleBox;
        DestructibleCar _destructibleCar;
        DestructibleProxy _destructibleProxy;
        DestructibleBarrel _destructibleBarrel;
        float _scanTimeLeft;
        bool _isOutlined;

        public DestructibleScanner(Destructible destructible, float scanDuration) {
            _destructible = destructible;
            _scanTimeLeft = scanDuration;

            if (_destructible) {
                _destructibleObject = _destructible as DestructibleObject;
                _destructibleBox = _destructible as DestructibleBox;
                _destructibleCar = _destructible as DestructibleCar;
                _destructibleProxy = _destructible as DestructibleProxy;
                _destructibleBarrel = _destructible as DestructibleBarrel;
            }
        }

        public override bool IsActive() {
            return _destructible ? !_destructible.IsDestroyed() : false;
        }

        public override void Update(ScanInfo scanInfo) {
            if (!_destructible) return;

            _scanTimeLeft -= TimeControl.IsPaused() ? 0.0f : TimeControl.realTimeDelta;

            // Unlike CharacterScanner, a countdown of exactly zero also reveals the label.
            if (_scanTimeLeft <= 0.0f) {
                if (!scanInfo.isActive) {
                    scanInfo.isActive = true;
                    scanInfo.SetAlpha(1.0f);

                    UpdateText(scanInfo, Channel.Hint);
                }

                if (!_isOutlined) {
                    if (_destructibleCar || _destructibleProxy || _destructibleBarrel) {
                        _isOutlined = true;
                        Singleton.visual.HideOverlays(_destructible.gameObject);
                        Singleton.visual.ShowOutline(_destructible.gameObject, ExplosiveOutlineColor, true);
                    }
                }

                scanInfo.SetPosition(_destructible.center, ScanInfo.PointerOrientation.Up);
            }
        }

        public override void UpdateText(ScanInfo scanInfo, Channel channel) {
            if (!_destructible) {
                scanInfo.SetText(string.Empty);
                return;
            }

            // In each channel the first matching type wins.
            switch (channel) {
                case Channel.Hint: {
                    if (_destructibleObject) {
                        scanInfo.SetText(YellowColor + Strings.GetString("DESTRUCTIBLE") + "[-]");
                    } else if (_destructibleBox) {
                        scanInfo.SetText(GreenColor + Strings.GetString("DESTRUCTIBLE") + "[-]");
                    } else if (_destructibleCar) {
                        scanInfo.SetText(RedColor + Strings.GetString("EXPLOSIVE") + "[-]");
                    }
                    else if (_destructibleProxy) {
                        scanInfo.SetText(RedColor + Strings.GetString("EXPLOSIVE") + "[-]");
                    }
                    else if (_destructibleBarrel) {
                        scanInfo.SetText(RedColor + Strings.GetString("EXPLOSIVE") + "[-]");
                    } else {
                        scanInfo.SetText(string.Empty);
                    }
                } break;

                case Channel.Name: {
                    if (_destructibleObject) {
                        scanInfo.SetText(Strings.GetString("COVER"));
                    } else if (_destructibleBox) {
                        scanInfo.SetText(Strings.GetString("CRATE"));
                    } else if (_destructibleCar) {
                        scanInfo.SetText(Strings.GetString("CAR"));
                    } else if (_destructibleProxy) {
                        scanInfo.SetText(Strings.GetString("CAR"));
                    } else if (_destructibleBarrel){
                        scanInfo.SetText(Strings.GetString("BARREL"));
                    } else {
                        scanInfo.SetText(string.Empty);
                    }
                } break;

                // Percentages are truncated and not clamped: 45 of 60 hit points gives 75%. A
                // proxy always reports 100%.
                case Channel.Health: {
                    if (_destructibleObject) {
                        scanInfo.SetText(((int)(100.0f * _destructibleObject.hitPoints / _destructibleObject.maxHitPoints)).ToString() + "%");
                    } else if (_destructibleBox) {
                        scanInfo.SetText(((int)(100.0f * _destructibleBox.hitPoints / _destructibleBox.maxHitPoints)).ToString() + "%");
                    } else if (_destructibleCar) {
                        scanInfo.SetText(((int)(100.0f * _destructibleCar.hitPoints / _destructibleCar.maxHitPoints)).ToString() + "%");
                    }
                    else if (_destructibleProxy) {
                        scanInfo.SetText("100%");
                    }
                    else if (_destructibleBarrel) {
                        scanInfo.SetText(((int)(100.0f * _destructibleBarrel.hitPoints / _destructibleBarrel.maxHitPoints)).ToString() + "%");
                    } else {
                        scanInfo.SetText(string.Empty);
                    }
                } break;
            }
        }
    }
}
