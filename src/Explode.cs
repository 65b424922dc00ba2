/*
 * When played, deals explosion damage and momentum within radius around this object's position,
 * using the configured values.
 */
using UnityEngine;

public class Explode : UniversalAction {
	public float damage = 500.0f;
	public float radius = 5.0f;
	public float momentum = 100.0f;

	#region Implementation of UniversalAction

	protected override void Play() {
		Util.ExplosionDealsDamage(damage, 0f, 0f, transform.position, radius, 0.0f, null, null, momentum);
	}

	#endregion
}
