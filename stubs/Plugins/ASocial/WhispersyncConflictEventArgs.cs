// Stand-in for the ASocial plug-in's Zenmetor.Plugins.ASocial.WhispersyncConflictEventArgs: the Whispersync save's
// description when it conflicts with the local one.
using System;

namespace Zenmetor.Plugins.ASocial
{
	public class WhispersyncConflictEventArgs : EventArgs
	{
		readonly string descriptor;

		public string GetCloudStringDescriptor()
		{
			return descriptor;
		}
	}
}
