/*
 * Spawns the prefab as an inactive child at startup, then on OnActivate shows it, initialises any
 * Character on it, forwards OnActivate to it and optionally schedules its destruction.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class CreateObject : MonoBehaviour {
	public GameObject whatPrefab;
	public bool rotateRandomly = true;
	/// <summary>
	/// A negative value keeps the object; zero or more destroys it that many seconds after
	/// activation.
	/// </summary>
	public float liveSpan = -1.0f;

	GameObject _createdObject;

	void Awake() {
		_createdObject = Instantiate(whatPrefab, transform.position, Quaternion.identity) as GameObject;
		_createdObject.transform.parent = transform;
		if (rotateRandomly) {
			_createdObject.transform.Rotate(Vector3.up, Random.Range(0, 360));
		} else {
			// Without random rotation the copy faces the same way as this spawner.
			_createdObject.transform.forward = transform.forward;
		}
		_createdObject.SetActive(false);
	}

	void OnActivate() {
		_createdObject.SetActive(true);
		Character creationCharacter = _createdObject.GetComponent<Character>();
		if (creationCharacter != null) {
			creationCharacter.Init(null);
		}
		_createdObject.SendMessage("OnActivate", SendMessageOptions.DontRequireReceiver);
		if (liveSpan >= 0) {
			Destroy(_createdObject, liveSpan);
		}
	}
}
