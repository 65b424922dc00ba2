// Stand-in for the ALogging plug-in's Zenmetor.Plugins.ALogging.ALogging: the game names it only in a using alias
// (Formatter.cs) and calls nothing on it.
namespace Zenmetor.Plugins.ALogging
{
	public static class ALogging
	{
	}
}
