using UnityEngine;

public class BossData : BaseData {
	public string name;
	public int tier;
	public int order;		// place among the bosses of the tier
	public string image;	// texture under Resources/Bosses/
	public bool isWide;

	public BossData() : base() {
	}
}
