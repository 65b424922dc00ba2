// Stand-in for the ASocial plug-in's Zenmetor.Plugins.ASocial.PlayGameServices (Google Play Games: sign-in, cloud
// saves): the services are not on this device, so nobody is signed in, a cloud load fails with a network error, and
// nothing is saved to the cloud.
using System;
using UnityEngine;

namespace Zenmetor.Plugins.ASocial
{
	public static class PlayGameServices
	{
#pragma warning disable 67
		public static event EventHandler onConnectedToPGSHandler;
		public static event EventHandler onConnectionToPGSFailed;
		public static event EventHandler onDisconnectedFromPGSHandler;
		public static event EventHandler<CloudDataLoadedEventArgs> onCloudLoadSuccessHandler;
		public static event EventHandler<CloudDataLoadedEventArgs> onCloudLoadSuccessPostConflictResolutionHandler;
		public static event EventHandler<EventArgs> onCloudLoadNoDataHandler;
		public static event EventHandler<EventArgs> onCloudLoadNetworkErrorHandler;
		public static event EventHandler<CloudConflictEventArgs> onCloudConflictHandler;
#pragma warning restore 67

		public static void Initialize(bool enableCloudSave, bool enableDebugLog, int requestedClients)
		{
		}

		public static bool IsPlayServicesSupportedOnDevice()
		{
			return false;
		}

		public static bool IsSignedIn { get { return false; } }

		public static void LoadFromCloud()
		{
			var handler = onCloudLoadNetworkErrorHandler;
			if (handler != null)
				handler(null, EventArgs.Empty);
		}

		public static void SaveToCloud(string description, byte[] data)
		{
			Debug.Log("PlayGameServices: not signed in, nothing saved to the cloud");
		}

		public static void ResolveConflict(bool useCloudData)
		{
		}
	}
}
