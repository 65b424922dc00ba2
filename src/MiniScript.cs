using System;
using UnityEngine;

// A small timed script put on an object: once charged it calls its start action, its update actions every frame,
// and its finish action when its time is over, then it removes itself. Its owners may also just wait for it to be
// destroyed (with its object).
public class MiniScript : MonoBehaviour
{
	public event Action<MiniScript> onDestroy = delegate {};

	Action<MiniScript> _onUpdate;
	Action<MiniScript> _onLateUpdate;
	Action<MiniScript> _onFinish;
	float _startTime;
	float _duration;
	bool _charged;

	protected virtual float Now()
	{
		return Time.time;
	}

	public MiniScript Charge(float duration, Action<MiniScript> onStart, Action<MiniScript> onLateUpdate, Action<MiniScript> onUpdate, Action<MiniScript> onFinish)
	{
		_duration = duration;
		_onLateUpdate = onLateUpdate;
		_onUpdate = onUpdate;
		_onFinish = onFinish;
		_startTime = Now();
		_charged = true;

		if (onStart != null)
		{
			onStart(this);
		}
		return this;
	}

	void Update()
	{
		if (!_charged)
		{
			return;
		}

		if (_onUpdate != null)
		{
			_onUpdate(this);
		}

		if (_charged && Now() - _startTime >= _duration)
		{
			_charged = false;
			if (_onFinish != null)
			{
				_onFinish(this);
			}
			Destroy(this);
		}
	}

	void LateUpdate()
	{
		if (_charged && _onLateUpdate != null)
		{
			_onLateUpdate(this);
		}
	}

	void OnDestroy()
	{
		onDestroy(this);
	}
}
