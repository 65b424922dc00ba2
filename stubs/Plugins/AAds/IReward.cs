// Stand-in for the AAds plug-in's Zenmetor.Plugins.AAds.IReward: one reward granted by an ad service, confirmed once
// it has been given to the player.
namespace Zenmetor.Plugins.AAds
{
	public interface IReward
	{
		int Amount { get; }
		string Type { get; }
		void Confirm();
	}
}
