using System;

// The time told by the game's time server, which the device's clock cannot be trusted to give. The time server is
// outside the project and this machine's clock stands in for it: Init(true) synchronises with this machine's UTC clock,
// and GetCurrentUTCTime answers it from then on (DateTime.MinValue before, which its callers take for "not
// synchronised"); GetCurrentLocalTime answers the device's local clock.
public static class ServerTime
{
	static bool _synchronised;

	public static void Init(bool synchronise)
	{
		_synchronised = synchronise;
	}

	public static DateTime GetCurrentUTCTime()
	{
		return _synchronised ? DateTime.UtcNow : DateTime.MinValue;
	}

	public static DateTime GetCurrentLocalTime()
	{
		return DateTime.Now;
	}
}
