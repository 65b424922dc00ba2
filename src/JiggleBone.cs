using UnityEngine;

public class JiggleBone : MonoBehaviour {

	public Transform syncWith;
	Vector3 parentPosLastFrame = Vector3.zero;
	
	
	void LateUpdate () {
		{
			transform.rotation = syncWith.rotation;
			//Calculate the rotational offset based on movement of parent.
			syncWith.rigidbody.AddForce(( (parentPosLastFrame - syncWith.transform.parent.position) * 30f));
			// Read after AddForce, so next frame's delta covers one frame of parent movement.
			parentPosLastFrame = syncWith.transform.parent.position;
		}
	}
}
