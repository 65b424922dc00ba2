/*
 * Subclasses CommonShopItemPlate without adding or overriding anything, so it behaves exactly like
 * its base.
 */
using Zenmetor.Plugins.AChartEngine;
using Zenmetor.Localization;
using UnityEngine;

public class ConsumableShopItemPlate : CommonShopItemPlate
{
}
