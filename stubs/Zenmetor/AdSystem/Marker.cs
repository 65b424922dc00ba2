// Stand-in for the Zenmetor framework's Zenmetor.AdSystem: the game only names the namespace Zenmetor.AdSystem in a using line and calls nothing in it,
// so it holds just this marker for the using to resolve.
namespace Zenmetor.AdSystem
{
	static class Marker
	{
	}
}
