using UnityEngine;

// Who fires a weapon (a human, a drone...): the weapon asks it whether to fire now, at what, from which muzzle,
// and tells it about each shot.
public interface IShooter
{
	void OnWeaponShot();

	bool IsActuallyShooting(Weapon weapon);

	Vector3 ShootingTo();

	Transform GetMuzzle(Weapon weapon, int barrel);

	bool IsInCover();
}
