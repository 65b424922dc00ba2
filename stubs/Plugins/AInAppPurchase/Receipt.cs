// Stand-in for the AInAppPurchase plug-in's Zenmetor.Plugins.AInAppPurchase.Receipt: the proof of a paid item,
// confirmed (consumed) once the game has delivered it. Only a paid answer (a test's own switch) makes one.
namespace Zenmetor.Plugins.AInAppPurchase
{
	public class Receipt
	{
		public Receipt(string sku, ItemType type)
		{
			SKU = sku;
			Type = type;
			DeveloperPayload = string.Empty;
			Data = string.Empty;
		}

		public string SKU { get; private set; }
		public ItemType Type { get; private set; }
		public string DeveloperPayload { get; private set; }
		public string Data { get; private set; }
		public bool IsConfirmed { get; private set; }

		public void Confirm()
		{
			IsConfirmed = true;
		}
	}
}
