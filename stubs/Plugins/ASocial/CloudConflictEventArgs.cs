// Stand-in for the ASocial plug-in's Zenmetor.Plugins.ASocial.CloudConflictEventArgs: the cloud save's description
// when it conflicts with the local one.
using System;

namespace Zenmetor.Plugins.ASocial
{
	public class CloudConflictEventArgs : EventArgs
	{
		readonly string cloudData;

		public string GetCloudData()
		{
			return cloudData;
		}
	}
}
