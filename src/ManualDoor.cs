using UnityEngine;

// A door the level opens and closes (OpenDoor, CloseDoor, a cut scene): it turns its 'wing' (itself when none is
// set) by 'openAngle' degrees around the up axis in 'duration' seconds, and back.
public class ManualDoor : MonoBehaviour
{
	public Transform wing;
	public float openAngle = 90.0f;
	public float duration = 1.0f;

	bool _open;
	Quaternion _closedRotation;
	CountdownTimer _timer;
	Quaternion _from;

	void Awake()
	{
		if (wing == null)
		{
			wing = transform;
		}
		_closedRotation = wing.localRotation;
	}

	public void Open()
	{
		Move(true);
	}

	public void Close()
	{
		Move(false);
	}

	void Move(bool open)
	{
		if (_open == open)
		{
			return;
		}
		_open = open;
		_from = wing.localRotation;
		_timer = new CountdownTimer(duration);
	}

	void Update()
	{
		if (_timer == null)
		{
			return;
		}

		Quaternion to = _open ? _closedRotation * Quaternion.Euler(0.0f, openAngle, 0.0f) : _closedRotation;
		wing.localRotation = Quaternion.Slerp(_from, to, _timer.Progress());
		if (!_timer.IsRunning())
		{
			_timer = null;
		}
	}
}
