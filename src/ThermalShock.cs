/*
 * Adds nothing of its own; it keeps DestructibleElementalShock's cover-damage behaviour unchanged.
 */
using UnityEngine;

public class ThermalShock : DestructibleElementalShock {

}
