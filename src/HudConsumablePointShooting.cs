/*
 * The consumable HUD button, also gated by an availability flag.
 */
using UnityEngine;

public class HudConsumablePointShooting : HudConsumable
{
	public UIAnimation	flashingAnimation;

	bool					_isAvailable = true;

	protected override bool IsReadyToConsume()
	{
		return _isAvailable && base.IsReadyToConsume();
	}
}
