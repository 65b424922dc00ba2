// Stand-in for the Zenmetor framework's Zenmetor.Diagnostics: the game only names the namespace Zenmetor.Diagnostics in a using line and calls nothing in it,
// so it holds just this marker for the using to resolve.
namespace Zenmetor.Diagnostics
{
	static class Marker
	{
	}
}
