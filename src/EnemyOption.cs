using System.Collections.Generic;

// Tuning of the enemies, from the table "enemyOptions" (name, value):
// how long an enemy changing cover plans to shoot for, how much worse it aims while moving,
// and what share of its planned damage reaches a player who is moving.
public class EnemyOption : BaseOption {
	static Dictionary<string, EnemyOption> _options;

	protected static new T Get<T>(string name) {
		if (_options == null) {
			ConfigsToData.Load(ref _options, "enemyOptions");
		}
		return BaseOption.Get<T, EnemyOption>(name, _options);
	}

	public static float damageOnMoveTime { get { return Get<float>("damageOnMoveTime"); } }
	public static float damageOnMoveTimeRobot { get { return Get<float>("damageOnMoveTimeRobot"); } }
	public static float shootOnMoveAccuracyPenalty { get { return Get<float>("shootOnMoveAccuracyPenalty"); } }
	public static float shootOnMoveAccuracyPenaltyRobot { get { return Get<float>("shootOnMoveAccuracyPenaltyRobot"); } }
	public static float damageToMovingRatio { get { return Get<float>("damageToMovingRatio"); } }
	public static float damageToMovingRatioRobot { get { return Get<float>("damageToMovingRatioRobot"); } }
}
