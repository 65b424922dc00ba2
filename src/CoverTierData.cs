using UnityEngine;

// values of a destructible cover for the missions of a tier; a negative value keeps the value of the prefab
public class CoverTierData : BaseData {
	public string coverName;
	public int tier;
	public float maxHitPoints = -1.0f;
	public float explosionDamageCenter = -1.0f;
	public float explosionDamageBorders = -1.0f;
	public float explosionRadius = -1.0f;
	public float explosionImpulse = -1.0f;

	public CoverTierData() : base() {
	}
}
