// Stand-in for the Zenmetor framework's boot script: the forced-update check has no update server to ask here, so
// there is never an update to force; the decoration of localized strings is a switch that Strings reads.
using UnityEngine;

public static class Boot
{
	public static bool DecorationOfLocalizedStringsEnabled { get; private set; }

	public static void EnableDecorationOfLocalizedStrings(bool enable)
	{
		DecorationOfLocalizedStringsEnabled = enable;
	}

	public static void CheckForcedUpdate()
	{
		Debug.Log("Boot: no update server, no forced update");
	}
}
