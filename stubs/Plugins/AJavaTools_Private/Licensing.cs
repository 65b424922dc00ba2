// Stand-in for the AJavaTools plug-in's Zenmetor.Plugins.AJavaTools_Private.Licensing: the licence texts of the
// bundled third-party plug-ins for the About page; none is bundled here.
namespace Zenmetor.Plugins.AJavaTools_Private
{
	public static class Licensing
	{
		public static string GetPluginsLicenses()
		{
			return string.Empty;
		}
	}
}
