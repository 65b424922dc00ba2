/*
 * Moves a target from its pose at activation to this object's position and rotation over a
 * countdown, stepped in Update. Activation first stops any other MoveObject moving the same target
 * and stores the start pose in a temporary child that Stop destroys.
 */
using UnityEngine;

public class MoveObject : MonoBehaviour {
	public GameObject what;
	public float speed;

	bool moving;
	GameObject original;
	public float duration = 3.0f;
	CountdownTimer movementTimer;
	void Awake() {
	}

	void OnActivate() {
		foreach (var moveObject in Util.FindObjectsOfType<MoveObject>()) {
			if (moveObject.moving && moveObject.what == what) {
				moveObject.Stop();
			}
		}

		moving = true;
		original = new GameObject("OriginalPlace");
		original.transform.parent = transform;
		original.transform.position = what.transform.position;
		original.transform.rotation = what.transform.rotation;
		// Zero duration becomes distance over speed, e.g. 6 units at speed 2 gives 3 seconds; it
		// is stored, so later activations reuse it.
		if (duration == 0) {
			duration = Vector3.Distance(original.transform.position, transform.position)/speed;
		}
		movementTimer = new CountdownTimer(duration);
	}

	void Move(float progress) {
		what.transform.position = Vector3.Lerp(original.transform.position, transform.position, progress);
		what.transform.rotation = Quaternion.Lerp(original.transform.rotation, transform.rotation, progress);
	}

	void Stop() {
		moving = false;

		Destroy(original);
	}

	void Update() {
		if (moving) {
			if (movementTimer.IsRunning()) {
				Move(movementTimer.Progress());
			} else {
				// Snapping to progress 1 leaves the target exactly on this pose.
				Move(1.0f);
				Stop();
			}
		}
	}
}
