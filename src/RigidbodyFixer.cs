/*
 * Doubles the rigidbody's linear and angular drag on each collision, then lowers both by 2 per
 * second until they reach the values read in Awake. The component removes itself once the
 * rigidbody is gone.
 */
using UnityEngine;

public class RigidbodyFixer: MonoBehaviour {
	private Rigidbody _rigidbody  = null;
	private float _originalDrag         = 0;
	private float _originalAngularDrag  = 0; 
	
	
	private void Awake()
	{
		_rigidbody           = GetComponent<Rigidbody>();
		_originalDrag        = _rigidbody.drag;
		_originalAngularDrag = _rigidbody.angularDrag;
	}

	private void OnCollisionEnter(Collision collisionInfo)
	{
		_rigidbody.angularDrag *= 2;
		_rigidbody.drag        *= 2;
	}

	private float AdvanceValue(float x, float dXdT, float xMin)
	{
		float res = x + dXdT * Time.deltaTime;
		// The clamp at xMin stops the drag from dropping below its original value.
		return res < xMin ? xMin : res;
	}

	private void Update()
	{
		if (_rigidbody)
		{
			_rigidbody.drag        = AdvanceValue(_rigidbody.drag       , - 2, _originalDrag);
			_rigidbody.angularDrag = AdvanceValue(_rigidbody.angularDrag, - 2, _originalAngularDrag);
		}
		else // we are dead
		{
			Destroy(this);
		}
	}
}
