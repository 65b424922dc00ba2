// Stand-in for the FastGUI tool's FastGUIExcludedDynamic: the game only names the namespace FastGUIExcludedDynamic in a using line and calls nothing in it,
// so it holds just this marker for the using to resolve.
namespace FastGUIExcludedDynamic
{
	static class Marker
	{
	}
}
