// Stand-in for the OCL collections library: the game only names the namespace OCL.Collections in a using line and calls nothing in it,
// so it holds just this marker for the using to resolve.
namespace OCL.Collections
{
	static class Marker
	{
	}
}
