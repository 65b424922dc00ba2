/*
 * Ability plate reuses the common shop plate unchanged, adding no members.
 */
using UnityEngine;

public class AbilityShopItemPlate : CommonShopItemPlate
{
}
