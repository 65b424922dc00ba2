/*
 * Holds launcher projectile, blast and effect settings, and builds a Launcher component on a new
 * GameObject named by id.
 */
using UnityEngine;

public class LauncherData : WeaponData {
	public float speed = 5.0f;
	public float damage = 100.0f;
	public float radius = 1.0f;
	public float innerRadius = 1.0f;
	public string explosionEffect = string.Empty;
	public string explosionSound = string.Empty;

	public LauncherData() : base()
	{
	}

	override public Weapon Create() {
		return new GameObject(id).AddComponent<Launcher>().Init(this);
	}
}
