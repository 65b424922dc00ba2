// Stand-in for the Zenmetor framework's Zenmetor.Facebook state: nobody is logged in here.
namespace Zenmetor
{
	public static class Facebook
	{
		public static bool IsLoggedIn()
		{
			return false;
		}
	}
}
