using UnityEngine;

// Counts a duration down on the engine's clock (Time.time: scaled, so slow motion slows it and a pause stops it).
public class CountdownTimer
{
	private float _startTime;
	private float _duration;

	public CountdownTimer()
	{
	}

	// starts counting the duration down at once
	public CountdownTimer(float duration)
	{
		Run(duration);
	}

	protected virtual float Now()
	{
		return Time.time;
	}

	public void Run(float duration)
	{
		_startTime = Now();
		_duration = duration;
	}

	// stops the timer: it is no longer running
	public void Reset()
	{
		_startTime = Now();
		_duration = 0f;
	}

	public bool IsRunning()
	{
		return LeftTime() > 0f;
	}

	public float TotalTime()
	{
		return _duration;
	}

	public float LeftTime()
	{
		return Mathf.Max(0f, _startTime + _duration - Now());
	}

	public float PastTime()
	{
		return _duration - LeftTime();
	}

	// 0 when run, 1 when the time is over
	public float Progress()
	{
		return _duration > 0f ? Mathf.Clamp01(PastTime() / _duration) : 1f;
	}
}
