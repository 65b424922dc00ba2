/*
 * Follows a grenade toward flyingTo using the ExplosiveProjectile on the same object. Within 1
 * unit it registers with the hive, passing the remaining timeout, and otherwise unregisters.
 * OnDestroy always unregisters when the scene exists.
 */
using UnityEngine;

public class GrenadeBeacon : MonoBehaviour {
	public GameObject beaconEffect;				// view
	public float attractionDistance = 12.0f;	// combat
	[System.NonSerialized] public Vector3 flyingTo; // projectile

	private GameObject effect;					// view

	void Start(){
		// spawn effect
		effect = Instantiate(beaconEffect) as GameObject;
		effect.transform.parent = transform;
		effect.transform.localPosition = Vector3.zero;
	}

	void OnDestroy(){
		if (Scene.Exists()){
			Scene.Hive.StopGrenading(this);
		}
	}
	
	void Update () {
		ExplosiveProjectile b = GetComponent<ExplosiveProjectile>();
		
		// if is near target, start attraction
		if (Vector3.Distance(transform.position, flyingTo) < 1.0f){
			Scene.Hive.StartGrenading(this, b.timeout);
		} else {
			Scene.Hive.StopGrenading(this);
		}
		
		// if grounded, add damage
		if (Vector3.Distance(transform.position, flyingTo) < 0.1f && Vector3.Distance(transform.position, Scene.Player.transform.position) > b.ActionInnerRadius+b.ActionRadius+Scene.Player.Radius()){
			b.Action ();
		}
	}
}
