/*
 * Fires queued rockets from the owner's first muzzle on each Update. Each launch starts a
 * randomized cooldown, decrements launches, plays the shot sound and spawns the launcher's model
 * tilted off the muzzle axis. It then fills the spawned Rocket with its source, data, target and
 * damage scaled by damageMod.
 */
using UnityEngine;
using System;

public class Launcher : Weapon {
	private CountdownTimer launchTimer = new CountdownTimer();

    public LauncherData			data			{ get { return _data as LauncherData; } }

    public int					launches		{ get; set; }
	public float                damageMod      { get; set; }
    
	public override Weapon Init(WeaponData data) {
		// Resets the damage multiplier before base initialization; callers can change it
		// afterward.
		damageMod = 1.0f;

		base.Init(data);
		
		return this;
	}
	
	protected override void Update()
	{
		// Launches continue only while rockets remain, the cooldown has expired and the owner is
		// alive.
		while (launches != 0 && !launchTimer.IsRunning() && (owner as Character).IsAlive()) {
			launchTimer.Run(Util.ApplyRandomness(0.5f, 0.8f));
            --launches;
            Transform nozzle = owner.GetMuzzle(this, 0);
			if (_data.shotSound.Length > 0) { 
				Scene.EffectsManager.PlayCachedSound(_data.shotSound, nozzle.position); 
			}
			   
			GameObject rocket3 = GameObject.Instantiate(Resources.Load(data.modelPath), nozzle.position, nozzle.rotation) as GameObject;
			
            // a bit up :)
            Vector3 dir = rocket3.transform.forward;
            // Adds 1.5 times the up vector, rotated a random ±60° around forward, so each rocket
            // leaves at a different angle off the muzzle direction.
            rocket3.transform.forward = dir + 1.5f * (Quaternion.AngleAxis(Util.Range(-60f, 60f), dir) * rocket3.transform.up);
         
			Rocket rocket = rocket3.GetComponent<Rocket>();	
			rocket.source = owner as Character;
            rocket.data = data;
            
			// The aim point is captured once here, so the rocket flies toward where the owner was
			// aiming at launch rather than following a moving target.
			Vector3 targetPos = owner.ShootingTo();
			rocket.target = () => targetPos;
            rocket.damage = rocket.data.damage * damageMod;
		}

		base.Update();
	}
}
