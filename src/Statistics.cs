/*
 * Keeps per-mission and lifetime player statistics by subscribing to global game events in Awake
 * and unsubscribing in OnDestroy. A mission start creates fresh MissionStatistics and counts the
 * play; a mission finish updates success or failure tallies by class and id, derives a placement
 * id from those tallies, then closes the mission statistics and merges them into the player's
 * saved statistics. OnMissionFinished relies on OnMissionStarted having run first, because
 * missionStatistics is only assigned there.
 */
using UnityEngine;

public class Statistics : MonoBehaviourExt {
	public GlobalStatistics globalStatistics { get { return Singleton.playerInfo.statistics.globalStatistics; } }
	public MissionStatistics missionStatistics { get; private set; }

	#region Lifecycle

	void Awake() {
		LogTo("App.Statistics");

		Singleton.events.onMissionStarted += OnMissionStarted;
		Singleton.events.onMissionFinished += OnMissionFinished;
		Singleton.events.onUpgradeCompleted += OnUpgradeCompleted;
	}

	void OnDestroy() {
		// Unsubscribing is skipped when the singleton is already gone, so teardown does not touch
		// it.
		if (!Singleton.Exists()) {
			return;
		}
		Singleton.events.onMissionStarted -= OnMissionStarted;
		Singleton.events.onMissionFinished -= OnMissionFinished;
		Singleton.events.onUpgradeCompleted -= OnUpgradeCompleted;
	}

	#endregion

	#region Game events

	void OnUpgradeCompleted(string entityId, UpgradesSave.Upgrade upgradeData) {
		globalStatistics.lastUpgrade[entityId] = upgradeData.GetNodeData().GetUpgradeType().ToString();
	}

	void OnMissionStarted(MissionData mission) {
		missionStatistics = new MissionStatistics();
		missionStatistics.OnMissionStarted();

		globalStatistics.lastMissionId = mission.id;
		++globalStatistics.missionsPlayed;
	}

	void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty) {
		bool storyMode = mission.IsStory();

		// The placement id is cleared before the tallies change and set again after, so it stays
		// empty if anything in between throws.
		Singleton.playerInfo.missions.lastMissionPlayhavenPlacement = string.Empty;
		if (Mission.IsSuccess(reason)) {
			++globalStatistics.missionsCompleted;

			if (globalStatistics.missionsCompletedByClass.ContainsKey(mission.@class)) {
				globalStatistics.missionsCompletedByClass[mission.@class]++;
			} else {
				globalStatistics.missionsCompletedByClass.Add(mission.@class, 1);
			}
		} else if (Mission.IsFailure(reason)) {
			++globalStatistics.missionsFailed;

			if (globalStatistics.missionsFailedByClass.ContainsKey(mission.@class)) {
				globalStatistics.missionsFailedByClass[mission.@class]++;
			} else {
				globalStatistics.missionsFailedByClass.Add(mission.@class, 1);
			}

			if (globalStatistics.missionsFailedById.ContainsKey(mission.id)) {
				globalStatistics.missionsFailedById[mission.id]++;
			} else {
				globalStatistics.missionsFailedById.Add(mission.id, 1);
			}
		}

		// Computed after the tallies above, so the counts it reads already include this result.
		Singleton.playerInfo.missions.lastMissionPlayhavenPlacement = GetPlayhavenPlacementId(mission, reason);

		missionStatistics.OnMissionExit();
		Singleton.playerInfo.statistics.Merge(missionStatistics);
	}

	#endregion

	/// <summary>
	/// Builds a placement name from mission class, a play count and the outcome; returns empty
	/// during the tutorial, for exits that are neither success nor failure, and for failures whose
	/// repeat count is not 1 or 3.
	/// </summary>
	string GetPlayhavenPlacementId(MissionData mission, Mission.ExitReason reason) {
		if (Tutorial.IsRunning()) {
			return string.Empty;
		}

		int numSuccesses = 0;
		int numFailures = 0;
		int numRepeats = 0;
		Singleton.playerInfo.statistics.globalStatistics.missionsCompletedByClass.TryGetValue(mission.@class, out numSuccesses);
		Singleton.playerInfo.statistics.globalStatistics.missionsFailedByClass.TryGetValue(mission.@class, out numFailures);
		// TryGetValue leaves 0 for classes or ids not yet recorded.
		Singleton.playerInfo.statistics.globalStatistics.missionsFailedById.TryGetValue(mission.id, out numRepeats);

		// Repeats above 3 count as 3, so failure placements exist for the first failure of an id
		// and for the third and every later one.
		if (numRepeats > 3) {
			numRepeats = 3;
		}

		// Successes for the class, plus one when this exit is a failure; earlier failures are not
		// added.
		int numTotalPlayed = numSuccesses;
		if (Mission.IsFailure(reason)) {
			++numTotalPlayed;
		}
		// Example: 4 successes then a failure gives 5, so "_05"; a count of 14 gives "_11plus".
		string cappedAtEleven = "_" + Mathf.Min(numTotalPlayed, 11).ToString("00");
		if (numTotalPlayed > 11) {
			cappedAtEleven += "plus";
		}
		// Training and daily missions get no count suffix, e.g. "Mission_daily_success_1".
		if (mission.@class == "training" || mission.@class == "daily") {
			cappedAtEleven = string.Empty;
		}

		string result = string.Empty;
		if (Mission.IsSuccess(reason)) {
			result = "Mission_" + mission.@class + cappedAtEleven + "_success_1";
		} else if (Mission.IsFailure(reason) && (numRepeats == 1 || numRepeats == 3)) {
			result = "Mission_" + mission.@class + cappedAtEleven + "_failure_" + numRepeats;
		}
		Debug.Log("PlayhavenPlacementId = " + result);
		return result;
	}
}
