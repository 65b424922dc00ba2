// Stand-in for the AJavaTools plug-in (the Android Java helpers): build properties (a Google Play build), device info
// (not rooted), alert dialogs (none can be shown: written to the log, never answered), internet links, and utilities.
// The signature check keeps no key and verifies nothing.
using UnityEngine;

public static class AJavaTools
{
	public static void Init(GameObject receiver)
	{
	}

	public static class Properties
	{
		const string BuildType = "google";

		public static string GetBuildType()
		{
			return BuildType;
		}

		public static bool IsBuildGoogle()
		{
			return BuildType == "google";
		}

		public static bool IsBuildAmazon()
		{
			return BuildType == "amazon";
		}

		public static bool IsBuildTStore()
		{
			return BuildType == "tstore";
		}

		/// <summary>The build's tag, from the shipped "build_tag" resource; empty without one.</summary>
		public static string GetBuildTag()
		{
			var asset = Resources.Load("build_tag", typeof(TextAsset)) as TextAsset;
			return asset != null ? asset.text.Trim() : string.Empty;
		}
	}

	public static class DeviceInfo
	{
		public static bool IsDeviceRooted()
		{
			return false;
		}
	}

	public static class UI
	{
		/// <summary>A device alert dialog whose button would be sent back to receiver.method: there is no device to
		/// show it, so it is written to the log and no button is ever sent.</summary>
		public static void ShowAlert(string receiver, string method, string title, string message, string positiveButton, string negativeButton, string neutralButton)
		{
			Debug.Log("AJavaTools.UI: alert not shown (no device): " + title + ": " + message);
		}
	}

	public static class Internet
	{
		/// <summary>The store page of the maker's other games: none is known here.</summary>
		public static string GetMoreGamesURL()
		{
			return string.Empty;
		}
	}

	public static class Util
	{
		/// <summary>The package signature check: there is no package and no key here, so nothing is verified.</summary>
		public static void VerifySignature()
		{
			Debug.LogWarning("AJavaTools.Util: package signature not verified (no package, no key)");
		}

		public static void LogEventOBB()
		{
			Debug.Log("AJavaTools.Util: OBB event (no expansion file)");
		}

		public static void RelaunchGame(int delayMilliseconds)
		{
			Debug.Log("AJavaTools.Util: relaunch not available (no device)");
		}
	}
}
