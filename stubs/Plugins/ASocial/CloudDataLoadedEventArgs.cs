// Stand-in for the ASocial plug-in's Zenmetor.Plugins.ASocial.CloudDataLoadedEventArgs: a save loaded from the cloud.
using System;

namespace Zenmetor.Plugins.ASocial
{
	public class CloudDataLoadedEventArgs : EventArgs
	{
		readonly byte[] data;

		public byte[] GetRawSaveData()
		{
			return data;
		}
	}
}
