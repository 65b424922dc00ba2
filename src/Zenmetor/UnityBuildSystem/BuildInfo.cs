using UnityEngine;

namespace Zenmetor.UnityBuildSystem
{
	// What the build is: its tag (Resources/build_tag, NOT_TAGGED for a build without one), the application's bundle
	// id and version.
	public static class BuildInfo
	{
		public static string buildTag
		{
			get
			{
				string tag = BuildTag.Get();
				return tag.Length > 0 ? tag : "NOT_TAGGED";
			}
		}

		public static string bundleId
		{
			get { return Application.bundleIdentifier; }
		}

		public static string bundleVersion
		{
			get { return Application.version; }
		}
	}
}
