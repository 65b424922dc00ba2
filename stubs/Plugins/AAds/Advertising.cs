// Stand-in for the AAds plug-in's Zenmetor.Plugins.AAds.Advertising: the "more games" and "free credits" pages; there
// is none here.
using UnityEngine;

namespace Zenmetor.Plugins.AAds
{
	public static class Advertising
	{
		public static bool GetMoreGamesSupported { get { return false; } }

		public static void LaunchGetMoreGames()
		{
			Debug.Log("AAds.Advertising: no more-games page");
		}

		public static void LaunchGetFreeCredits()
		{
			Debug.Log("AAds.Advertising: no free-credits page");
		}
	}
}
