using UnityEngine;

// a point of an intensity curve: how many enemies of the wave (of 'base') may do each thing from this moment
public class IntensityData : BaseData {
	public string type;
	public float time;	// sec since the start of the curve; the curve repeats after its last point
	public int @base = 10;
	public int move;
	public int shoot;
	public int sniper;
	public int grenade;
	public int rocket;
	public int shootOnMove;
	public int drone;

	public IntensityData() : base() {
	}
}
