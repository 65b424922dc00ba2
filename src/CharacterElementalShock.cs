/*
 * Deals periodic elemental damage to the Character found on or above this game object, using the
 * timing from ElementalShock. In Start, any other shocks of this type on the same character are
 * merged into this one: their pending damage time is added here and they are destroyed, so one
 * character carries one shock. Each tick chooses the robot or human damage figure for the victim
 * and sends it as a bullet hit. The component removes itself once the victim is gone.
 */
using UnityEngine;

/// <summary>
/// CharacterElementalShock. Manages the shock and ammo impact of a character in the level.
/// </summary>
public class CharacterElementalShock : ElementalShock {

	protected Character _victim;
	protected Bot _victimAsBot;
	protected Chicken _victimAsChicken;
	protected Drone _victimAsDrone;

	protected override void OnDestroy() {
	}

	protected override void Start() {
		_victim = Util.FindComponentUpwards<Character>(gameObject);
		if (!_victim) {
			Destroy(this);
			return;
		}

		// Merging must happen before base.Start so the summed _damageTime is already in place when
		// ticking starts.
		CharacterElementalShock[] elementalShocks = _victim.GetComponentsInChildren<CharacterElementalShock>();
		foreach (CharacterElementalShock it in elementalShocks) {
			if (it != this) {
				_damageTime += it._damageTime;
				Destroy(it);
			}
		}

		_victimAsBot = _victim as Bot;
		_victimAsChicken = _victim as Chicken;
		_victimAsDrone = _victim as Drone;

		base.Start();
	}

	protected override void Damage(float humanDamage, float robotDamage, float coverDamage) {
		if (_victim) {
			float actualDamage = 0.0f;

			// A Bot that reports IsRobot, and every Character that is not a Bot, takes robot
			// damage. Only a non-robot Bot takes human damage.
			if (_victimAsBot) {
				if (_victimAsBot.IsRobot()) {
					actualDamage = robotDamage;
				} else {
					actualDamage = humanDamage;
				}
			} else {
				actualDamage = robotDamage;
			}

			// Mathf.RoundToInt rounds halves to the nearest even number, so 2.5 becomes 2 and 3.5
			// becomes 4.
			HitInfo hitInfo = new HitInfo((int)Mathf.RoundToInt(actualDamage), DamageInfo.Type.Bullet, _ammoType, _source, Vector3.zero, 0.0f, 0.0f, 0.0f, 1.0f, transform.position, _victim.gameObject, 0.0f);
			_victim.OnDamage(hitInfo);
		}
	}

	protected override void Update() {
		// Once the victim is destroyed, the shock removes itself instead of ticking.
		if (!_victim) {
			Destroy(this);
			return;
		}

		base.Update();
	}
}
