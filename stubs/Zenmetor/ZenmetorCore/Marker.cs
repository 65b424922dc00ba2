// Stand-in for the Zenmetor framework's ZenmetorCore: the game only names the namespace ZenmetorCore in a using line and calls nothing in it,
// so it holds just this marker for the using to resolve.
namespace ZenmetorCore
{
	static class Marker
	{
	}
}
