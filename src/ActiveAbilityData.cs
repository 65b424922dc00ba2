using System.Xml.Serialization;
using UnityEngine;

// an ability: a consumable that recharges after use
public class ActiveAbilityData : ConsumableData {
	[XmlAttribute]
	public float cooldown = 30.0f;	// sec

	public ActiveAbilityData() : base() {
	}
}
