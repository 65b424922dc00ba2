// Stand-in for the ASocial plug-in's Zenmetor.Plugins.ASocial.FacebookEventArgs: how a Facebook login ended.
using System;

namespace Zenmetor.Plugins.ASocial
{
	public class FacebookEventArgs : EventArgs
	{
		public enum FaceBookLoginStatus
		{
			Success,
			Cancelled,
			Failed,
		}

		readonly FaceBookLoginStatus status;

		public FacebookEventArgs(FaceBookLoginStatus status)
		{
			this.status = status;
		}

		public FaceBookLoginStatus GetStatus()
		{
			return status;
		}
	}
}
