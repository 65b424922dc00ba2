public enum AchievementType {
	EnemiesKilled,
	MissionComplete,
	AllMissionsComplete
}
