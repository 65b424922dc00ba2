/*
 * Deals periodic cover damage to the Destructible found on or above this game object, using the
 * timing from ElementalShock. Start merges every other shock of this type on the same destructible
 * into this one by adding up their pending damage time and destroying them. The component removes
 * itself when the destructible is gone.
 */
using UnityEngine;

/// <summary>
/// DestructibleElementalShock. Manages the impact from the ammo on a destructible object in the level.
/// </summary>
public class DestructibleElementalShock : ElementalShock {

	protected Destructible _destructible;

	protected override void OnDestroy() {
	}

	protected override void Start() {
		_destructible = Util.FindComponentUpwards<Destructible>(gameObject);
		if (!_destructible) {
			Destroy(this);
			return;
		}

		// This merge runs before base.Start, so the summed damage time counts toward the first
		// tick.
		DestructibleElementalShock[] elementalShocks = _destructible.GetComponentsInChildren<DestructibleElementalShock>();
		foreach (DestructibleElementalShock it in elementalShocks) {
			if (it != this) {
				_damageTime += it._damageTime;
				Destroy(it);
			}
		}

		base.Start();
	}

	protected override void Damage(float humanDamage, float robotDamage, float coverDamage) {
		if (_destructible) {
			// Human and robot damage are ignored here, because a destructible always takes the
			// cover figure.
			float actualDamage = coverDamage;

			HitInfo hitInfo = new HitInfo((int)Mathf.RoundToInt(actualDamage), DamageInfo.Type.Bullet, _ammoType, _source, Vector3.zero, 0.0f, 0.0f, 0.0f, 1.0f, transform.position, _destructible.gameObject, 0.0f);
			_destructible.OnDamage(hitInfo);
		}
	}

	protected override void Update() {
		// Once the destructible is destroyed, the shock ends instead of ticking.
		if (!_destructible) {
			Destroy(this);
			return;
		}

		base.Update();
	}
}
