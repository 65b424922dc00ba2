using UnityEngine;

public class AchievementData : BaseData {
	public AchievementType type;
	public string param;	// kind of enemies, or id of the mission
	public bool isBinary;	// sent only when done, not by progress
	public string gcId;		// id of the achievement in the game services

	public AchievementData() : base() {
	}
}
