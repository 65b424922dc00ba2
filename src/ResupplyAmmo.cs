using UnityEngine;

//----------------------------------------------------------------------------
// Refills the ammo the weapons carry.

public static class ResupplyAmmo
{
	// adds `part` of the maximum ammo to each weapon of the inventory (1 fills them up)
	public static void ResupplyAll(HumanInventory inventory, float part)
	{
		foreach (Weapon weapon in inventory.weapons)
		{
			if (weapon.IsAmmoInfinite())
				continue;

			weapon.AddTotalAmmo(Mathf.CeilToInt(weapon.GetMaxAmmo() * part));
		}
	}
}
