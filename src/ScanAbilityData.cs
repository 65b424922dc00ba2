using System.Xml.Serialization;
using UnityEngine;

public class ScanAbilityData : ActiveAbilityData {
	[XmlAttribute]
	public float accuracyModifier = 0.5f;

	[XmlAttribute]
	public float timeSpeed = 0.3f;

	[XmlAttribute]
	public float damageModifier = 1.5f;

	[XmlAttribute]
	public float weakSpotDamageModifier = 3.0f;

	[XmlAttribute]
	public float scanDuration = 5.0f;		// sec of the scan mode

	[XmlAttribute]
	public float modifierDuration = 5.0f;	// sec the modifiers stay on the weapon

	public ScanAbilityData() : base() {
	}

	public override Consumable Create() {
		return new ScanAbility(this);
	}
}
