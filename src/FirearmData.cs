using UnityEngine;

public class FirearmData : WeaponData {
	public float tracerProgressiveDistance = 10.0f;
	public float tracerProgressiveWidth = 0.05f;
	public float tracerWidth = 0.03f;
	public float tracerLengthScale = 1.0f;
	public float bulletMass = 0.01f;

	public FirearmData() : base()
	{
	}

	override public Weapon Create() {
		return new GameObject(id).AddComponent<Firearm>().Init(this);
	}
}
