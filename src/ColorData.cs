using UnityEngine;

public class ColorData : BaseData {
	public string material;	// material put on the enemy's skin

	public ColorData() : base() {
	}
}
