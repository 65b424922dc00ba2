// Stand-in for the Trinity library: the game only names the namespace Trinity in a using line and calls nothing in it,
// so it holds just this marker for the using to resolve.
namespace Trinity
{
	static class Marker
	{
	}
}
