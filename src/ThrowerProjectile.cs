/*
 * Replaces the explosive projectile's Action. It detaches the smoke so it lingers, stops child
 * particle emission and deals area damage. It then hides and freezes the object, destroys it after
 * 1.5 s and marks it inactive.
 */
using UnityEngine;

public class ThrowerProjectile : ExplosiveProjectile {
    public override void Action() {
		if (Smoke) {
			// Reparenting keeps the smoke alive for SmokeLifetime after this object is destroyed.
			Smoke.transform.parent = transform.parent;
			Destroy(Smoke, SmokeLifetime);
		}
		
		var particleSystem = GetComponentInChildren<ParticleSystem>();
	    if (particleSystem) {
	        GetComponentInChildren<ParticleSystem>().enableEmission = false;
	    }
		
		Util.ExplosionDealsDamage(MaxDamage, MinDamage, DamageRandomness, transform.position, ActionRadius, 0f, Source, Consumable, MaxImpulse, c => true, null);
		
		Destroy(gameObject.GetComponent<MeshRenderer>());
		// Unity destroys objects only after the current frame's update, so the rigidbody below
		// still exists this frame and is stopped explicitly.
		Destroy(gameObject.rigidbody);
        Destroy(gameObject, 1.5f);

        if (rigidbody) {
            rigidbody.detectCollisions = false;
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.Sleep();
        }

        var meshRenderers = GetComponentsInChildren<MeshRenderer>();
        foreach(var renderer in meshRenderers) {
            renderer.enabled = false;
        }
		
		
		Active = false;
	}
}
