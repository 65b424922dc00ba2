// Stand-in for the AAds plug-in's Zenmetor.Plugins.AAds.Gifting: gift rewards; the service is not supported here, so
// it never launches and never raises RewardsReceived.
using System;
using UnityEngine;

namespace Zenmetor.Plugins.AAds
{
	public static class Gifting
	{
#pragma warning disable 67
		public static event EventHandler<RewardsReceivedEventArgs> RewardsReceived;
#pragma warning restore 67

		public static bool Supported { get { return false; } }

		public static void Init()
		{
		}

		public static void Launch()
		{
			Debug.Log("AAds.Gifting: not supported");
		}
	}
}
