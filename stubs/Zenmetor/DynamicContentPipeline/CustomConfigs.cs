// Stand-in for the Zenmetor framework's Zenmetor.DynamicContentPipeline.CustomConfigs: the downloaded config files.
using System;

namespace Zenmetor.DynamicContentPipeline
{
	public static class CustomConfigs
	{
		/// <summary>Called with the file's name when downloading a config fails.</summary>
		public static Action<string> OnDownloadingFailed;
	}
}
