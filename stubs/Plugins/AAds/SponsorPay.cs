// Stand-in for the AAds plug-in's Zenmetor.Plugins.AAds.SponsorPay offer wall: a query for rewards answers that the
// service is not available.
using System;

namespace Zenmetor.Plugins.AAds
{
	public static class SponsorPay
	{
		public static event EventHandler<RewardsReceivedEventArgs> RewardsReceived;

		public static void Init()
		{
		}

		public static void QueryRewards()
		{
			var handler = RewardsReceived;
			if (handler != null)
				handler(null, RewardsReceivedEventArgs.NotAvailable());
		}
	}
}
