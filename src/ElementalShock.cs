/*
 * Applies damage over time: Init sets per-second damage for humans, robots and cover, and a total
 * duration. Each Update adds up elapsed time. A tick fires once a second has passed or when the
 * duration ends, and deals each rate multiplied by the time gathered since the last tick. For
 * example, with a 2.5 s duration and 10 DPS, ticks deal about 10, 10 and then 5. The component
 * destroys itself at the end of its duration. Subclasses supply the target and the Damage
 * handling.
 */
using UnityEngine;

/// <summary>
/// ElementalShock. Generic class that will impact the objects in the level with the projectiles created from an firearm's weapon/ammo attack damage
/// Extended in CharacterElementalShock and DestructibleElementalShock
/// </summary>
public class ElementalShock : MonoBehaviour
{
	private const float ReferenceDamageTime = 1.0f;

	protected Vector3 _initialPosition;
	protected float _duration;
	protected float _lifeTime;
	protected float _humanDPS;
	protected float _robotDPS;
	protected float _coverDPS;

	protected float _damageTime;

	protected WeaponData.AmmoType _ammoType;
	protected Vector3 _hitPos;
	protected Character _source;

	/// <summary>
	/// Without Init, the duration stays 0, so the first Update deals zero damage and destroys the
	/// component.
	/// </summary>
	public void Init(Vector3 initialPosition, float duration, float humanDPS, float robotDPS, float coverDPS, WeaponData.AmmoType ammoType, Character source) {
		_initialPosition = initialPosition;
		_duration = duration;
		_lifeTime = 0.0f;
		_humanDPS = humanDPS;
		_robotDPS = robotDPS;
		_coverDPS = coverDPS;
		_damageTime = 0.0f;
		_ammoType = ammoType;
		_source = source;
	}

	protected virtual void OnDestroy() {
	}

	protected virtual void Start() {
	}

	protected virtual void Damage(float humanDamage, float robotDamage, float coverDamage) {
	}

	protected virtual void Update() {
		_damageTime += Time.deltaTime;
		_lifeTime += Time.deltaTime;

		// The final tick is forced at the end of the lifetime, so leftover time shorter than a
		// second still deals damage.
		if (_damageTime >= ReferenceDamageTime || _lifeTime >= _duration) {
			Damage(_damageTime * _humanDPS, _damageTime * _robotDPS, _damageTime * _coverDPS);
			_damageTime = 0.0f;
		}

		if (_lifeTime >= _duration) {
			Destroy(this);
			return;
		}
	}
}
