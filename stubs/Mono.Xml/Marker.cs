// Stand-in for Mono's Mono.Xml: the game only names the namespace Mono.Xml in a using line and calls nothing in it,
// so it holds just this marker for the using to resolve.
namespace Mono.Xml
{
	static class Marker
	{
	}
}
