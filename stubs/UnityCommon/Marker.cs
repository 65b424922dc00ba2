// Stand-in for the UnityCommon helper library: the game only names the namespace UnityCommon in a using line and calls nothing in it,
// so it holds just this marker for the using to resolve.
namespace UnityCommon
{
	static class Marker
	{
	}
}
