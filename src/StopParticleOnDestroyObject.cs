using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tracks impact records (object, position, normal, remaining time and particle count) that share
/// one particle system. Each frame the timers count down. When any record becomes invalid, the
/// system is cleared, invalid records are removed, and the remaining ones are emitted again with
/// their remaining time as lifetime. A record becomes invalid when its object is gone or inactive,
/// when it has no Destructible parent or that Destructible is destroyed, or when its time has run
/// out. The component goes idle when the list empties.
/// </summary>
public class StopParticleOnDestroyObject : MonoBehaviour
{
	public ParticleSystem system;

	private bool _active;
	
	private class ParticleObject {
		public GameObject activeObject;
		public Vector3 particlePosition;
		public Vector3 particleNormal;
		public Destructible destructible;
		public float timeLeft;
		public float shockDuration;
		public int numParticles;
	}
	
	private List<ParticleObject> _activeObjectsList = new List<ParticleObject>();
	
	public void Init(GameObject obj, Vector3 position, Vector3 normal, float duration, int particles) {
		// A null object is ignored, and the component is not activated.
		if(obj != null) {
			ParticleObject newObject = new ParticleObject();
			newObject.activeObject = obj;
			newObject.particlePosition = position;
			newObject.particleNormal = normal;
			// If no Destructible parent is found, the record is dropped on the next Update.
			newObject.destructible = Util.FindComponentInParents<Destructible>(obj);
			newObject.timeLeft = duration;
			newObject.shockDuration = duration;
			newObject.numParticles = particles;
			_activeObjectsList.Add(newObject);
			_active = true;
		}
	}
	
	void Update() {
		if(!_active) {
			return;
		}
		for(int i = 0; i < _activeObjectsList.Count; i++) {
			_activeObjectsList[i].timeLeft -= Time.deltaTime;
		}
		for(int i = 0; i < _activeObjectsList.Count; i++) {
			// One invalid record is enough to trigger a full clear and rebuild, so the loop stops
			// after the first one.
			if(_activeObjectsList[i].activeObject == null || !_activeObjectsList[i].activeObject.activeInHierarchy || _activeObjectsList[i].destructible == null || _activeObjectsList[i].destructible.IsDestroyed() || _activeObjectsList[i].timeLeft <= 0.0f) {
				CheckAndClearAndCreate();
				break;
			}
		}
	}
	
	void CheckAndClearAndCreate() {
		// Clear removes particles from every record. For example, if one record expires while
		// another has 1.5 s left, the second is re-emitted with a 1.5 s lifetime.
		system.Clear();
		_activeObjectsList.RemoveAll(po => po.activeObject == null || !po.activeObject.activeInHierarchy || po.destructible == null || po.destructible.IsDestroyed() || po.timeLeft <= 0.0f);
		if(_activeObjectsList.Count > 0) {
			for(int i = 0; i < _activeObjectsList.Count; i++) {
				EmitParticles(_activeObjectsList[i].particlePosition, _activeObjectsList[i].particleNormal, _activeObjectsList[i].timeLeft, _activeObjectsList[i].numParticles);
			}
		} else {
			_active = false;
		}
	}
	
	void EmitParticles(Vector3 position, Vector3 normal, float lifetime, int particles) {
		system.startLifetime = lifetime;
		system.transform.position = position;
		// The single system is moved and turned for each record before it emits.
		system.transform.forward = normal;
		system.Emit(particles);
	}
}
