// Stand-in for the Zenmetor framework's description of a downloaded asset bundles index (which build it was made for).
namespace Zenmetor.AssetBundles
{
	public class AssetBundlesIndexInfo
	{
		public string BuildTag { get; set; }
	}
}
