/*
 * Estimates the frame rate from real time, averaged over blocks of 10 frames. The first block only
 * sets a baseline. Each later block raises a decrease or increase event with its integer FPS
 * whenever that value differs from the previous block.
 */
using UnityEngine;

public class PerformanceMeter : MonoBehaviour
{
    private const int BufferSize = 10;
    private float[] _frameTime;
    private int _frameIndex;
    private float _prevRealtime;
    private int _prevFPS;

    private Events _events;

	private void Awake()
	{
        _events = Singleton.events;
        _frameTime = new float[BufferSize];
        _frameIndex = 0;
        _prevRealtime = Time.realtimeSinceStartup;
        _prevFPS = -1;
        for (int i = 0; i < BufferSize; ++i)
        {
            _frameTime[i] = 0f;
        }
	}

    private void Update()
    {
        // Uses realtimeSinceStartup, so the measurement ignores time scaling.
        _frameTime[_frameIndex] = Time.realtimeSinceStartup - _prevRealtime;
        _prevRealtime = Time.realtimeSinceStartup;
        ++_frameIndex;
        if (_frameIndex >= BufferSize)
        {
            float averageFrameTime = 0f;
            for (int i = 0; i < BufferSize; ++i)
            {
                averageFrameTime += _frameTime[i];
            }
            averageFrameTime /= (float) BufferSize;
            // For example, 10 frames totalling 0.2s average 0.02s per frame, which gives 50 FPS.
            // The cast truncates toward zero.
            int FPS = (int) (1f/averageFrameTime);
            if (_prevFPS >= 0)
            {
                if (FPS < _prevFPS)
                {
                    _events.onFpsDecreased(FPS);
                }
                if (FPS > _prevFPS)
                {
                    _events.onFpsIncreased(FPS);
                }
            }
            _prevFPS = FPS;
            _frameIndex = 0;
        }
    }
}
