// Levels of the game's log records: a logger passes a record whose level is at or above its own.
public static class LogLevel
{
	public const int Finer = 5;
	public const int Debug = 10;
	public const int Info = 20;
	public const int Warn = 30;
	public const int Error = 40;
}
