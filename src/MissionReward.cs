/*
 * The constructor works out a mission's xp, sc, hc and rp from the exit reason, and GiveRewards
 * credits them to the player's stats once and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissionReward
{
	bool _rewardsGiven;
	
	public MissionReward(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
	{
		this.reason = reason;
		this.mission = mission;
		this.difficulty = difficulty;
		
		// A reason that is neither a success nor a failure leaves all four amounts at 0.
		if (Mission.IsSuccess(reason))
		{
			xp = mission.rewardXp_[0];
			sc = mission.rewardSc_[0];
			hc = 0;
			rp = mission.rewardRp_[0];
			
			if (mission.IsTraining())
			{
				int difficultyIndex = (int)difficulty;
				// A three-entry list is picked by difficulty, so difficulty 2 with [10, 20, 30]
				// gives 30; a list of any other length gives entry 0.
				Func<List<int>, int> GetListItem = l => (l.Count == 3) ? l[difficultyIndex] : l[0];
				
				xp = GetListItem(mission.rewardXp_);
				sc = GetListItem(mission.rewardSc_);
				rp = GetListItem(mission.rewardRp_);
			}
			
			if (mission.IsDaily())
			{
				// The boost is read here, and GiveRewards clears it after a daily success, so a
				// reward built after that call gets none.
				rp += Singleton.playerInfo.missions.boostedRp;
			}
		}
		else if (Mission.IsFailure(reason))
		{
			var trainings = Singleton.data.MissionsOfClassTier("training", mission.tier).ToList();
			
			// The player gets pennies for playing the mission.
			xp = 0;
			// A third of the cheapest same-tier training's sc, rounded up: a minimum of 100 gives
			// 33.33, then 34. With no trainings the value is 0.
			sc = trainings.Count() == 0 ? 0 : Mathf.CeilToInt(trainings.Select(m => m.rewardSc_[0]).Min() * 1 / 3f);
			hc = 0;
			rp = 0;
		}
	}
	
	public Mission.ExitReason reason { get; protected set; }
	public MissionData mission { get; protected set; }
	public Mission.Difficulty difficulty { get; protected set; }
	public int xp { get; protected set; }
	public int sc { get; protected set; }
	public int hc { get; protected set; }
	public int rp { get; protected set; }
	public float score { get; protected set; }
	public IEnumerable<MissionScore.Record> scores { get; protected set; }
	
	public virtual void GiveRewards()
	{
		// Repeat calls return here, so one instance credits stats at most once.
		if (_rewardsGiven)
		{
			return;
		}
		_rewardsGiven = true;
		
		if (mission.IsDaily() && Mission.IsSuccess(reason))
		{
			Singleton.playerInfo.missions.boostedPlace = 0;
			Singleton.playerInfo.missions.boostedRp = 0;
		}
		
		// Score and history are read when rewards are paid, not when the reward was built.
		score = Scene.Score.GetScore();
		scores = Scene.Score.GetScoreHistory();
		
		StatsSave.Controller stats = Singleton.playerInfo.stats;
		stats.xp += xp;
		stats.EarnRP(rp, "Mission", mission.id);
		stats.EarnMoney("soft", sc, "Mission", mission.id, "CREDIT_IN_GAME_AWARD");
		stats.EarnMoney("hard", hc, "Mission", mission.id, "CREDIT_IN_GAME_AWARD");
		Singleton.playerInfo.Save();
	}
}
