// Stand-in for the Zenmetor framework's Zenmetor.AssetBundles.AssetBundles: the downloaded asset bundles. Nothing is
// ever downloaded here, so no asset is found in them.
using System;

namespace Zenmetor.AssetBundles
{
	public static class AssetBundles
	{
		/// <summary>Called with the source's address when downloading from it fails.</summary>
		public static Action<string> OnDownloadingFromSourceFailed;

		/// <summary>An asset from the downloaded bundles: none here.</summary>
		public static UnityEngine.Object Load(string path)
		{
			return null;
		}
	}
}
