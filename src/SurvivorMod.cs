// Arms a human when it appears: the weapons it starts with (in place of those of its prefab).
public static class SurvivorMod
{
	public static void GiveStartWeapons(Human human, string[] weapons)
	{
		human.inventory.startWeapons = weapons;
	}
}
