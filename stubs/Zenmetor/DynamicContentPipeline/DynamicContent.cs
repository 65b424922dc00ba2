// Stand-in for the Zenmetor framework's Zenmetor.DynamicContentPipeline.DynamicContent: checks a content server for
// newer configs and asset bundles. There is no server here: a check finds nothing, an update fails, and there is no
// downloaded bundles index nor A/B test resolution.
using System;
using Zenmetor.ABTesting;
using Zenmetor.AssetBundles;

namespace Zenmetor.DynamicContentPipeline
{
	public static class DynamicContent
	{
		public static Action OnObsoleteForcedUpdate;
		public static Action OnDeprecatedForcedUpdate;
		public static Action OnFail;
		public static Action OnSuccess;

		static readonly CheckReport lastCheckReport = new CheckReport();

		/// <summary>What the last check found.</summary>
		public static CheckReport LastCheckReport { get { return lastCheckReport; } }

		public static AssetBundlesIndexInfo AssetBundlesIndexInfo { get { return null; } }

		public static ABTestingResolution ABTestingResolution { get { return null; } }

		public static bool IsUpdateInProgress()
		{
			return false;
		}

		/// <summary>Whether the check reached the server and found something new: never here.</summary>
		public static bool CheckForUpdates()
		{
			return false;
		}

		public static void StartContentUpdate()
		{
			if (OnFail != null)
				OnFail();
		}
	}
}
