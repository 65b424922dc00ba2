// Stand-in for the AChartEngine plug-in: the game only names the namespace Zenmetor.Plugins.AChartEngine in a using line and calls nothing in it,
// so it holds just this marker for the using to resolve.
namespace Zenmetor.Plugins.AChartEngine
{
	static class Marker
	{
	}
}
