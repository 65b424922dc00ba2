// Stand-in for the Zenmetor framework's report of a dynamic content check (DynamicContent.LastCheckReport).
namespace Zenmetor.DynamicContentPipeline
{
	public class CheckReport
	{
		public bool isBinaryObsolete;
		public bool areAssetBundlesOutdated;
	}
}
