// Measures the time since Start, on the real time or on the game time (TimeControl's: it stands still while the
// game is paused; the default). Stop keeps the time measured until then.
public class StopwatchTimer
{
	public enum TimeType
	{
		RealTime,
		GameTime,
	}

	private readonly TimeType _timeType;
	private float _startTime;
	private float _stoppedTime;

	public StopwatchTimer() : this(TimeType.GameTime)
	{
	}

	public StopwatchTimer(TimeType timeType)
	{
		_timeType = timeType;
	}

	public bool isRunning { get; private set; }

	public float time
	{
		get { return isRunning ? Now() - _startTime : _stoppedTime; }
	}

	// starts measuring again from zero
	public void Start()
	{
		_startTime = Now();
		isRunning = true;
	}

	public void Stop()
	{
		if (!isRunning)
			return;
		_stoppedTime = Now() - _startTime;
		isRunning = false;
	}

	private float Now()
	{
		return _timeType == TimeType.RealTime ? TimeControl.realTime : TimeControl.gameTime;
	}
}
