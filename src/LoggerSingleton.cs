// Base of a logger kept for one purpose (saves, shop, data loading): names the logger it writes to and sets its level.
public class LoggerSingleton<T> where T : LoggerSingleton<T>
{
	protected static class Level
	{
		public const int Finer = LogLevel.Finer;
	}

	private Logging.Logger _logger = Logging.GetLogger(null);

	protected void SetLoggerName(string name)
	{
		_logger = Logging.GetLogger(name);
	}

	protected void SetLevel(int level)
	{
		_logger.SetLevel(level);
	}
}
