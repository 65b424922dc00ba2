using System;
using UnityEngine;

// Counts the frames a second on the real time, over intervals of updateInterval seconds, and keeps the lowest,
// highest and average rate since the last Reset. debugInfo gathers the lines of debug information shown beside it
// (showDebugInfo) at debugInfoOffsetX/Y; drawing them is the renderer's.
public class FpsCounter : MonoBehaviour
{
	public float updateInterval = 0.5f;
	public float debugInfoOffsetX;
	public float debugInfoOffsetY;
	public bool showFullFpsInfo;
	public bool showDebugInfo;
	public Func<string> debugInfo;

	private float _intervalStart;
	private int _intervalFrames;
	private float _fps;
	private float _minFps;
	private float _maxFps;
	private float _totalTime;
	private int _totalFrames;

	private void Awake()
	{
		Reset();
	}

	private void Update()
	{
		++_intervalFrames;
		float now = Time.realtimeSinceStartup;
		float elapsed = now - _intervalStart;
		if (elapsed < updateInterval || elapsed <= 0f)
			return;

		_fps = _intervalFrames / elapsed;
		_minFps = _totalFrames == 0 ? _fps : Mathf.Min(_minFps, _fps);
		_maxFps = _totalFrames == 0 ? _fps : Mathf.Max(_maxFps, _fps);
		_totalFrames += _intervalFrames;
		_totalTime += elapsed;

		_intervalStart = now;
		_intervalFrames = 0;
	}

	// starts counting afresh
	public void Reset()
	{
		_intervalStart = Time.realtimeSinceStartup;
		_intervalFrames = 0;
		_fps = 0f;
		_minFps = 0f;
		_maxFps = 0f;
		_totalTime = 0f;
		_totalFrames = 0;
	}

	public string GetText(bool full)
	{
		if (!full)
			return string.Format("fps: {0:0.0}", _fps);

		float average = _totalTime > 0f ? _totalFrames / _totalTime : 0f;
		return string.Format("fps: {0:0.0}, min: {1:0.0}, max: {2:0.0}, average: {3:0.0}", _fps, _minFps, _maxFps, average);
	}
}
