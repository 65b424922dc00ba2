using Zenmetor.Localization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// ED-209: a walking enforcement robot (an enemy with the "chicken" mod). It walks between the ChickenPlace points of
// the level and, when the Hive lets it, attacks: a burst of its machine gun, a shot of its cannon or a volley of
// rockets, picked by the weights of its "chicken" mod (n1, n2, n3; d1, d2, d3 are their damage per second). The
// cannon and the rockets are aimed first, and the player is warned like by a sniper. Scanned, it shows a weak spot.
public class Chicken : Character, IShooter {
    protected enum Attack { Machinegun, Cannon, Rockets }

    protected class Waiting : Alive {}
    protected class Attacking : Alive {
        public Attack attack;
    }
    protected class PreShoot : Attacking {}
    protected class Shoot : Attacking {}
    protected class PostShoot : Attacking {}

    const string rocketLauncherName = "RocketLauncher";

    private Weapon _machinegun, _cannon;
    private Transform _muzzleLeft, _muzzleRight;
    private List<ChickenPlace> _places = new List<ChickenPlace>();
    private ChickenPlace _place;
    private Attack _attack;
    private bool _isShooting;
    private Vector3 _shootingTo;
    private Collider _weakSpot;
    private float _weakSpotDamageModifier = 1.0f;
    private int _weakSpotHits;

    static readonly int _isShootingHash = Animator.StringToHash("isShooting");
    static readonly int _attackHash = Animator.StringToHash("attack");

    public override void Init(Hive.EnemyInfo newEnemyInfo) {
        movementType = MovementType.Agent;
        base.Init(newEnemyInfo);
        LogTo("Char.Chicken");
        _rotationSpeed = 90.0f;
    }

    protected override void Start() {
        base.Start();

        _places = Util.FindObjectsOfType<ChickenPlace>().ToList();
        _muzzleLeft = Muzzle("MuzzleLeft");
        _muzzleRight = Muzzle("MuzzleRight");

        var weapons = data.weapons != string.Empty ? Util.HumanListToDict(data.weapons).Keys.ToList() : new List<string>();
        _machinegun = CreateWeapon(weapons.FirstOrDefault(w => !w.Contains("Cannon")), _muzzleLeft);
        _cannon = CreateWeapon(weapons.FirstOrDefault(w => w.Contains("Cannon")), _muzzleRight);
    }

    Transform Muzzle(string muzzleName) {
        var muzzle = Util.FindChildInHierarchy(this, muzzleName);
        return muzzle != null ? muzzle.transform : transform;
    }

    Weapon CreateWeapon(string weaponName, Transform muzzle) {
        if (weaponName == null || !Singleton.data.weapons.ContainsKey(weaponName)) {
            return null;
        }
        var weapon = Singleton.data.weapons[weaponName].Create();
        Util.SetParentAndReset(weapon.transform, muzzle);
        weapon.SetOwner(this);
        return weapon;
    }

    protected override CharState Specify(CharState state) {
        if (state.GetType() == typeof(Staying)) {
            return new Waiting();
        }
        return base.Specify(state);
    }

    protected override void OnEnter(CharState state) {
        if (state is PreShoot && !state.interrupted && (state as PreShoot).attack != Attack.Machinegun) {
            Scene.Hive.StartSnipering(this, state.duration);
        }

        if (state is Shoot) {
            var shoot = state as Shoot;
            float damage = AttackDps(shoot.attack) * (shoot.duration + data.tPreShoot);
            if (shoot.attack == Attack.Rockets) {
                LaunchRockets(Scene.Mission.AutoBalance(damage));
            }
            else {
                PlanShooting(damage, 0, shoot.attack == Attack.Cannon ? _cannon : _machinegun);
            }
        }

        if (state is Dying) {
            var frame = Util.FindChildInHierarchy(this, "Object010") ?? gameObject;
            var explosion = Util.AttachInstantiated(frame, "FxExplosion01");
            explosion.AddComponent<MiniScript>().Charge(3, null, null, null, s => { Destroy(s.gameObject); });
            Scene.Camera.Flinch(0.3f, new Vector3(Util.Range(-2, 2), Util.Range(-5, 5), 0));
        }

        base.OnEnter(state);
    }

    protected override void OnUpdate(CharState state) {
        var target = Hive.GetTarget(this);

        if (state is Waiting) {
            if (state.duration == 0) {
                state.duration = Mathf.Max(0.1f, Util.ApplyRandomness(data.tCovered, data.rCovered));
            }
            else if (state.progress >= 1) {
                PlanNext();
                states.Done();
                return;
            }
        }

        if (state is Attacking) {
            if (target != null) {
                if (state is PreShoot || _attack == Attack.Machinegun) {
                    _shootingTo = target.Center();
                }
                RotateTo(target.transform.position, _rotationSpeed);
            }
            _isShooting = state is Shoot && target != null && _attack != Attack.Rockets;

            if (state.progress >= 1) {
                states.Done();
                return;
            }
        }
        else {
            _isShooting = false;
        }

        if (animator != null) {
            animator.SetBool(_isShootingHash, _isShooting);
            animator.SetInteger(_attackHash, (int)_attack);
        }

        base.OnUpdate(state);
    }

    protected override void OnLeave(CharState state) {
        if (state is PreShoot && (state as PreShoot).attack != Attack.Machinegun) {
            Scene.Hive.StopSnipering(this);
        }
        if (state is Shoot) {
            _isShooting = false;
        }
        base.OnLeave(state);
    }

    // walks to another place now and then, attacks when the Hive lets it, and waits
    void PlanNext() {
        var otherPlaces = _places.Where(p => p != null && p != _place).ToList();
        if (otherPlaces.Any() && (_place == null || Util.Chance(data.recoverChance))) {
            _place = otherPlaces.RandomFrom();
            states.Plan(new Moving(_place.transform.position));
        }
        else if (data.HasMod("rage") || Scene.Hive.AskForShooting(this)) {
            _attack = ChooseAttack();

            var preShoot = new PreShoot() { attack = _attack };
            preShoot.duration = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot) * (1 + Scene.Mission.PreShootTimeMod(_attack != Attack.Machinegun));
            var shoot = new Shoot() { attack = _attack };
            shoot.duration = _attack == Attack.Rockets ? 0.5f : Util.ApplyRandomness(data.tShoot, data.rShoot);
            var postShoot = new PostShoot() { attack = _attack };
            postShoot.duration = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot);

            states.Plan(preShoot, shoot, postShoot);
        }
        states.Plan(new Waiting());
    }

    Attack ChooseAttack() {
        var weights = new Dictionary<Attack, float>();
        if (_machinegun != null) {
            weights[Attack.Machinegun] = data.GetParam<float>("chicken", 0, 1.0f);
        }
        if (_cannon != null) {
            weights[Attack.Cannon] = data.GetParam<float>("chicken", 1, 1.0f);
        }
        if (Singleton.data.weapons.ContainsKey(rocketLauncherName)) {
            weights[Attack.Rockets] = data.GetParam<float>("chicken", 2, 1.0f);
        }
        return weights.Any(p => p.Value > 0) ? weights.Where(p => p.Value > 0).ToDictionary(p => p.Key, p => p.Value).RandomByWeights() : Attack.Machinegun;
    }

    float AttackDps(Attack attack) {
        return data.GetParam<float>("chicken", 3 + (int)attack, data.dps);
    }

    void LaunchRockets(float damage) {
        var launcher = Singleton.data.weapons[rocketLauncherName] as LauncherData;
        var targetPos = _shootingTo;
        foreach (var muzzle in new[] { _muzzleLeft, _muzzleRight }) {
            var projectile = Instantiate(Resources.Load(launcher.modelPath)) as GameObject;
            if (projectile == null) {
                continue;
            }
            projectile.transform.position = muzzle.position;
            projectile.transform.forward = targetPos - muzzle.position;

            var rocket = projectile.GetComponent<Rocket>();
            if (rocket != null) {
                rocket.source = this;
                rocket.data = launcher;
                rocket.target = () => targetPos;
                rocket.damage = damage / 2;
            }
        }
        Scene.EffectsManager.PlayCachedSound("ED209_missiles", transform.position);
    }

    public bool IsShootingWithMachinegun() {
        return state is Shoot && _attack == Attack.Machinegun;
    }

    public bool IsShootingWithCannon() {
        return state is Shoot && _attack == Attack.Cannon;
    }

    // whether the attack being prepared or fired is the cannon's (not the rockets')
    public bool IsShootingCannon() {
        return state is Attacking && _attack == Attack.Cannon;
    }

    #region IShooter

    public virtual void OnWeaponShot() {
    }

    public bool IsActuallyShooting(Weapon weapon) {
        return _isShooting && (weapon == (_attack == Attack.Cannon ? _cannon : _machinegun));
    }

    public Vector3 ShootingTo() {
        return _shootingTo;
    }

    public Transform GetMuzzle(Weapon weapon, int barrel) {
        return weapon == _cannon ? _muzzleRight : _muzzleLeft;
    }

    public bool IsInCover() {
        return false;
    }

    #endregion

    #region weak spot

    public override void Scan(float damageModifier) {
        if (IsScanned()) {
            return;
        }

        var weakSpot = Util.FindChildInHierarchy(this, "WeakSpot");
        _weakSpot = weakSpot != null && weakSpot.collider != null ? weakSpot.collider : _headCollider;
        _weakSpotDamageModifier = damageModifier;
        base.Scan(damageModifier);
    }

    public override Collider GetWeakSpot() {
        return _weakSpot;
    }

    public override int GetWeakSpotHits() {
        return _weakSpotHits;
    }

    protected override float ModifyDamage(float damage, DamageInfo info) {
        if (info is HitInfo && (info as HitInfo).hitObject && IsWeakSpotHit(_weakSpot, (info as HitInfo).hitPoint)) {
            damage *= _weakSpotDamageModifier;
            ++_weakSpotHits;
            ++Singleton.statistics.missionStatistics.weakSpotHits;

            Scene.EffectsManager.PlayCachedSound("weak_spot");
            ReportQuick(UIUtil.ToNGUIString(Color.red) + Strings.GetString("Critical Hit!"));
        }

        return base.ModifyDamage(damage, info);
    }

    #endregion

    protected override float GetDyingDuration() {
        return 4;
    }
}
