using UnityEngine;

//----------------------------------------------------------------------------
// Something a character carries in its inventory (the weapons are equippable items).

public class Item : MonoBehaviour
{
}
