// Stand-in for the AAds plug-in's Zenmetor.Plugins.AAds.RewardsReceivedEventArgs: the answer to a rewards query.
using System;
using System.Collections.Generic;

namespace Zenmetor.Plugins.AAds
{
	public class RewardsReceivedEventArgs : EventArgs
	{
		public RewardsReceivedEventArgs(bool successful, string error, IList<IReward> rewards)
		{
			Successful = successful;
			Error = error;
			Rewards = rewards ?? new IReward[0];
		}

		public bool Successful { get; private set; }
		public string Error { get; private set; }
		public IList<IReward> Rewards { get; private set; }

		internal static RewardsReceivedEventArgs NotAvailable()
		{
			return new RewardsReceivedEventArgs(false, "NotAvailable", null);
		}
	}
}
