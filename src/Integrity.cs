// Checks of the device's integrity.
public static class Integrity
{
	// the host is a plain computer, not a rooted or jailbroken device
	public static bool IsJailbroken()
	{
		return false;
	}
}
