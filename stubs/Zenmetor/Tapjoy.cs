// Stand-in for the Zenmetor framework's Zenmetor.Tapjoy state: the offer wall is never open here.
namespace Zenmetor
{
	public static class Tapjoy
	{
		public static bool isOfferwallOpen { get { return false; } }
	}
}
