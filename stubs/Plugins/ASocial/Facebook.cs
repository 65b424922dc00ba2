// Stand-in for the ASocial plug-in's Zenmetor.Plugins.ASocial.Facebook: there is no Facebook here; nobody is logged
// in, a login attempt fails (FacebookLoginHandler), and posts and requests are not sent.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Plugins.ASocial
{
	public static class Facebook
	{
		public enum FeedType
		{
			Name,
			Caption,
			Description,
			Picture,
			Link,
		}

		public enum AppRequestType
		{
			RequestSent,
		}

		public static event EventHandler<FacebookEventArgs> FacebookLoginHandler;

		public static void Init()
		{
		}

		public static bool IsLoggedIn()
		{
			return false;
		}

		public static void Login()
		{
			var handler = FacebookLoginHandler;
			if (handler != null)
				handler(null, new FacebookEventArgs(FacebookEventArgs.FaceBookLoginStatus.Failed));
		}

		public static void Post(Dictionary<FeedType, string> feed, bool showDialog)
		{
			Debug.Log("Facebook: not logged in, nothing posted");
		}

		public static void Request(Dictionary<AppRequestType, string> request)
		{
			Debug.Log("Facebook: not logged in, no request sent");
		}
	}
}
