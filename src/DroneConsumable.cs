using UnityEngine;

//----------------------------------------------------------------------------
// The drone strike: two support drones (the "frienddrone" of the mission's tier) come in beside the player, one on
// each side, attack the enemies until none is left, then fly away.

public class DroneConsumable : Consumable
{
	private const string droneName = "frienddrone";
	private const int dronesCount = 2;

	public DroneConsumable(ConsumableData data) : base(data)
	{
	}

	protected override void OnConsume()
	{
		Vector3 back = -Scene.Mission.FightingDir();
		Vector3 right = Quaternion.Euler(0f, 90f, 0f) * Scene.Mission.FightingDir();

		for (int i = 0; i < dronesCount; i++)
		{
			float side = i == 0 ? -1f : 1f;
			Scene.Hive.Spawn(Hive.NameToId(droneName), null, null, drone =>
			{
				drone.transform.position = _player.transform.position + 2f * back + 1.5f * side * right + 2f * Vector3.up;
			});
		}
	}
}
