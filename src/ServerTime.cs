using System;

// The time told by the game's time server, which the device's clock cannot be trusted to give. There is no time
// server to ask here, so the server time is never synchronised: GetCurrentUTCTime answers DateTime.MinValue, which
// its callers take for "not synchronised" (they then count on the device's clock), and GetCurrentLocalTime answers
// the device's local clock.
public static class ServerTime
{
	public static void Init(bool synchronise)
	{
		// no time server to synchronise with
	}

	public static DateTime GetCurrentUTCTime()
	{
		return DateTime.MinValue;
	}

	public static DateTime GetCurrentLocalTime()
	{
		return DateTime.Now;
	}
}
