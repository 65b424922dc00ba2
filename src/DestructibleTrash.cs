using UnityEngine;

public class DestructibleTrash : Destructible
{
	private const float StartupDrag = 25.0f;
	private const float StartupDragDuration = 2.0f;

	private Rigidbody _rigidbody;
	private float _initialDrag;
	private float _startupDragTime;
	private bool _startupDragEnabled = true;

	protected override void Awake()
	{
		base.Awake();

		_rigidbody = rigidbody;
		_initialDrag = _rigidbody.drag;
		// Heavy drag at spawn damps the first motion, then blends back to the original value over
		// StartupDragDuration.
		_rigidbody.drag = StartupDrag;
	}

	/// <summary>
	/// After-effect priority to prevent being overwritten by the other destructible.
	/// </summary>
	/// <returns>Destructible.Priority.AfterEffects</returns>
	public override Priority GetDestructiblePriority()
	{
		return Priority.AfterEffects;
	}

	/// <summary>
	/// Disperses trash on hit along with velocity.
	/// </summary><param name="damageInfo">Contains momentum, used to calculate rigidbody velocity.</param>
	public override void OnDamage(DamageInfo damageInfo)
	{
		if (_rigidbody != null)
		{
			// Momentum divided by mass gives a velocity change. Zero momentum adds nothing.
			var velocity = damageInfo.momentum / _rigidbody.mass;
			// Tilts the direction upward by 0.2 and keeps the original speed.
			velocity = ((velocity.normalized + 0.2f * Vector3.up).normalized) * velocity.magnitude;
			_rigidbody.velocity += velocity;
		}
		base.OnDamage(damageInfo);
	}

	private void UpdateStartupDrag()
	{
		if (_startupDragEnabled && _rigidbody)
		{
			// Calculating current drag value
			_startupDragTime += Time.deltaTime;
			_startupDragTime = (_startupDragTime > StartupDragDuration) ? StartupDragDuration : _startupDragTime;
			var shift = Mathf.Clamp01(_startupDragTime / StartupDragDuration);
			// Example: after 1 s, shift is 0.5, so drag = 12.5 + half the initial drag.
			_rigidbody.drag = StartupDrag * (1.0f - shift) + _initialDrag * shift;  

			// Cancel update if we had done our job
			_startupDragEnabled = _startupDragTime < StartupDragDuration;
		}
	}

	#region Private
	protected override void Update()
	{
		UpdateStartupDrag();
		base.Update();
	}
	
	#endregion
}
