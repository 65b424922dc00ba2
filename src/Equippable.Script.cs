/*
 * Declares Equippable as an Item subtype with no members of its own.
 */
using UnityEngine;

public class Equippable : Item
{

}
