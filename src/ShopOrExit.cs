/*
 * Component that accepts the OnActivate message and takes no action on it.
 */
using UnityEngine;

public class ShopOrExit : MonoBehaviour {
	void OnActivate() {
	}
}
