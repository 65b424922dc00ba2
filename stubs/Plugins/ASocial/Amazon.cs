// Stand-in for the ASocial plug-in's Zenmetor.Plugins.ASocial.Amazon (GameCircle and Whispersync): there is no Amazon
// service here; nobody is signed in, nothing is synced and there is no server data.
using System;
using UnityEngine;

namespace Zenmetor.Plugins.ASocial
{
	public static class Amazon
	{
		[Flags]
		public enum GameCircleFeatures
		{
			Achievements = 1,
			Leaderboards = 2,
			WhispersyncForCloud = 4,
		}

#pragma warning disable 67
		public static event EventHandler<WhispersyncConflictEventArgs> WhispersyncConflictHandler;
#pragma warning restore 67

		public static void Init(GameCircleFeatures features, float timeout)
		{
		}

		public static bool IsSignedIn()
		{
			return false;
		}

		public static void Sync(string description, byte[] data)
		{
			Debug.Log("Amazon: not signed in, nothing synced");
		}

		public static byte[] GetServerData()
		{
			return null;
		}

		public static void ResolveConflictUsingServerData()
		{
		}

		public static void ResolveConflictUsingLocalData(string description, byte[] data)
		{
		}
	}
}
