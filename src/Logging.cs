using System.Collections.Generic;

// The game's log: named loggers, each with its own level. A record that passes its logger's level is formatted by
// the game's Formatter and written to the engine's log, as a warning or an error by its level.
public static class Logging
{
	public interface IFormatter
	{
		string Format(ref LogRecord record);
	}

	public struct LogRecord
	{
		public string Name;
		public int Level;
		public string Format;
		public object[] Args;
	}

	public static class SimpleFormatter
	{
		public static string FormatMessage(string format, object[] args)
		{
			if (args == null || args.Length == 0)
				return format;
			return string.Format(format, args);
		}
	}

	public class Logger
	{
		private readonly string _name;
		private int _level = LogLevel.Debug;

		internal Logger(string name)
		{
			_name = name;
		}

		public void SetLevel(int level)
		{
			_level = level;
		}

		public void Warn(UnityEngine.Object context, string format, params object[] args)
		{
			Log(LogLevel.Warn, context, format, args);
		}

		public void Error(UnityEngine.Object context, string format, params object[] args)
		{
			Log(LogLevel.Error, context, format, args);
		}

		private void Log(int level, UnityEngine.Object context, string format, object[] args)
		{
			if (level < _level)
				return;

			var record = new LogRecord { Name = _name, Level = level, Format = format, Args = args };
			string text = _formatter.Format(ref record);

			if (level >= LogLevel.Error)
				UnityEngine.Debug.LogError(text, context);
			else if (level >= LogLevel.Warn)
				UnityEngine.Debug.LogWarning(text, context);
			else
				UnityEngine.Debug.Log(text, context);
		}
	}

	private static readonly IFormatter _formatter = new Formatter();
	private static readonly Dictionary<string, Logger> _loggers = new Dictionary<string, Logger>();

	// the logger of that name (the same one each time); an empty name is the root logger
	public static Logger GetLogger(string name)
	{
		name = name ?? string.Empty;
		Logger logger;
		if (!_loggers.TryGetValue(name, out logger))
		{
			logger = new Logger(name);
			_loggers[name] = logger;
		}
		return logger;
	}

	public static string GetLevelName(int level)
	{
		switch (level)
		{
			case LogLevel.Finer: return "FINER";
			case LogLevel.Debug: return "DEBUG";
			case LogLevel.Info: return "INFO";
			case LogLevel.Warn: return "WARN";
			case LogLevel.Error: return "ERROR";
			default: return "Level " + level;
		}
	}
}
