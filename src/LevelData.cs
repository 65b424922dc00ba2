/*
 * Holds a level number, next-level XP and three reward amounts.
 */
using UnityEngine;

public class LevelData : BaseData {
	public int level;
	public int nextLevelXP;
	public int rewardSoft;
	public int rewardHard;
	public int rewardRp;

	public LevelData() : base() {
	}
}
