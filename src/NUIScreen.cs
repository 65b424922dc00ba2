using UnityEngine;

public class NUIScreen : NUIWindow
{
	public override DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Screen;
	}
}
