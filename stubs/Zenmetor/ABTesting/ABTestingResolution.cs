// Stand-in for the Zenmetor framework's A/B test resolution: the variant (group) this install was put in.
namespace Zenmetor.ABTesting
{
	public class ABTestingResolution
	{
		public string VariantId { get; set; }
	}
}
