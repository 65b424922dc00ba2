using System;
using System.Xml.Serialization;
using UnityEngine;

// a consumable of the player (Consumables.xml): which Consumable class plays it and its values
public class ConsumableData : BaseData {
	[XmlAttribute]
	public string type;		// the Consumable class, built with this data

	[XmlAttribute]
	public string hudIcon;	// texture of its button in the hud

	public ConsumableData() : base() {
	}

	public virtual Consumable Create() {
		return (Consumable)Activator.CreateInstance(Type.GetType(type), this);
	}
}
