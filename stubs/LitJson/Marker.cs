// Stand-in for the LitJson library: the game only names the namespace LitJson in using lines (Scene, Human,
// DestructibleBox, DestructibleBarrel) and calls nothing in it, so it holds just this marker for the using to resolve.
namespace LitJson
{
	static class Marker
	{
	}
}
