using UnityEngine;

// Follows how its object moves (a magazine in a hand, a grenade being thrown): its velocity and angular velocity over
// the last frame, so that the object can be let go with them.
public class MotionCapture : MonoBehaviour
{
	Vector3 _lastPosition;
	Quaternion _lastRotation;
	Vector3 _velocity;
	Vector3 _angularVelocity;

	void OnEnable()
	{
		_lastPosition = transform.position;
		_lastRotation = transform.rotation;
		_velocity = Vector3.zero;
		_angularVelocity = Vector3.zero;
	}

	void LateUpdate()
	{
		float dt = Time.deltaTime;
		if (dt <= 0f)
		{
			return;
		}

		_velocity = (transform.position - _lastPosition) / dt;

		// the turn of the last frame as an axis and an angle
		Quaternion delta = transform.rotation * Quaternion.Inverse(_lastRotation);
		if (delta.w < 0f)
		{
			delta = new Quaternion(-delta.x, -delta.y, -delta.z, -delta.w);
		}
		float angle = 2f * Mathf.Acos(Mathf.Clamp(delta.w, -1f, 1f));
		float sinHalf = Mathf.Sqrt(Mathf.Max(0f, 1f - delta.w * delta.w));
		_angularVelocity = sinHalf > 0.0001f
			? new Vector3(delta.x, delta.y, delta.z) / sinHalf * (angle / dt)
			: Vector3.zero;

		_lastPosition = transform.position;
		_lastRotation = transform.rotation;
	}

	public Vector3 Velocity()
	{
		return _velocity;
	}

	public Vector3 AngularVelocity()
	{
		return _angularVelocity;
	}
}
