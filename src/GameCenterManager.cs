/*
 * Handles Play Games sign-in, leaderboard scores and achievement reporting for a Unity behaviour.
 * Login gathers callers' callbacks while a sign-in is pending and starts only one sign-in. Plugin
 * connection events route into HandleAuthenticate, which stores the sign-in preference, fires the
 * callbacks and clears them. Achievement reporting is deferred: SendAchievements sets a flag that
 * the next Update consumes. Progress is computed from global statistics and mission state.
 */
using System;

public class GameCenterManager : MonoBehaviourExt
{

	/// <summary>
	/// Holds the callbacks from every Login call made while a sign-in is pending;
	/// HandleAuthenticate invokes them once and then clears them.
	/// </summary>
	Action _onLoginSuccess;
	Action _onLoginFail;
	bool _isLoggingIn;
	bool _shouldSendAchievements;
	float lastTimeAchievementsSent;

	public GameCenterManager () { }

	/// <summary>
	/// Performs the deferred achievement send at most once per frame. The flag is cleared here even
	/// when the player is not signed in, because SendAchievementsImmediately returns before
	/// clearing it in that case.
	/// </summary>
	void Update () {
		if (_shouldSendAchievements)
		{
			SendAchievementsImmediately();
			_shouldSendAchievements = false;
		}
	}

	void Awake () {
		LogTo ("App.GameCenter");
		Zenmetor.Plugins.ASocial.PlayGameServices.onConnectedToPGSHandler += onLoginSuccess;
		Zenmetor.Plugins.ASocial.PlayGameServices.onConnectionToPGSFailed += onLoginFailure;
		// A disconnect is treated like a failed login, so it also turns off MaintainSignIn and
		// drops pending callbacks.
		Zenmetor.Plugins.ASocial.PlayGameServices.onDisconnectedFromPGSHandler += onLoginFailure;
	}

	public bool IsLoggingIn{
		get{
			return _isLoggingIn;
		}
	}

	public void Login () {
		Login(null, null);
	}

	public void Login (Action onSuccess, Action onFail) {
		// A second call during a pending sign-in only adds its callbacks, so SignIn is not started
		// twice.
		if (_isLoggingIn) {
			if (onSuccess != null) _onLoginSuccess += onSuccess;
			if (onFail != null) _onLoginFail += onFail;
			return;
		}

		if (onSuccess != null) _onLoginSuccess += onSuccess;
		if (onFail != null) _onLoginFail += onFail;
		_isLoggingIn = true;
		PlayGameServicesHelper.SignIn ();
	}

	void onLoginSuccess (object sender, EventArgs args) {
		HandleAuthenticate(true);
	}

	void onLoginFailure (object sender, EventArgs args) {
		HandleAuthenticate(false);
	}

	public void HandleAuthenticate (bool success) {
		if (success) {
			Singleton.settings.MaintainSignIn = true;
			if (_onLoginSuccess != null) _onLoginSuccess();
		} else {
			Singleton.settings.MaintainSignIn = false;
			if (_onLoginFail != null) _onLoginFail();
		}

		_onLoginSuccess = null;
		_onLoginFail = null;
		_isLoggingIn = false;
	}

	public bool isAuthenticated{
		get{
			return PlayGameServicesHelper.isSignedIn;
		}
		set{

		}
	}

	private void SetLeaderboardScore (string leaderboardID, int score) {
		if (!isAuthenticated) return;
		PlayGameServicesHelper.UpdateLeaderboardScore (leaderboardID, score);
	}

	public void SendLeaderboardScore (int score) {
		if (!isAuthenticated) return;
		SetLeaderboardScore("ROBOCOP_BOARD_DAILY_SCORE", score);
	}

	public void ShowLeaderboardsUI () {
		if (isAuthenticated)
			PlayGameServicesHelper.ShowLeaderboards ();
		else{
		}
	}

	public void SendAchievements(){
		_shouldSendAchievements = true;
	}

	float GetAchievementProgressValue(AchievementData data)
	{
		switch (data.type)
		{
			case AchievementType.EnemiesKilled:
				// Progress is a fraction of 5000 kills, so 1250 humans gives 0.25. The value is
				// not capped at 1.
				if (data.param == "human") return Singleton.statistics.globalStatistics.humansKilled/5000f;
				if (data.param == "robot") return Singleton.statistics.globalStatistics.robotsKilled/5000f;
				return 0;

			case AchievementType.MissionComplete:
				bool done = Singleton.playerInfo.missions.IsMissionCompleted(data.param);
				return done ? 1 : 0;

			case AchievementType.AllMissionsComplete:
				return Singleton.playerInfo.missions.GetStoryProgress();
		}

		return 0;
	}

	public void SendAchievementsImmediately () {
		if (!isAuthenticated) return;
		_shouldSendAchievements = false;
		lastTimeAchievementsSent = UnityEngine.Time.realtimeSinceStartup;

		foreach (var pair in Singleton.data.achievements)
		{
			float progress = GetAchievementProgressValue(pair.Value);
			// Binary achievements are sent only at exactly full completion. Incremental ones are
			// sent on any progress, scaled to a percentage, so 0.25 becomes 25.
			if ((pair.Value.isBinary && progress == 1) || (!pair.Value.isBinary && progress > 0))
				SendAchievement(pair.Value, progress * 100);
		}
	}

	void SendAchievement(AchievementData data, float progress){
		if (!isAuthenticated) return;
		PlayGameServicesHelper.UpdateAchievementProgress (data.gcId, progress);
	}

	public void ResetAchievements() {
	}

	void TrySendAchievements(){
		if (_shouldSendAchievements) {
			SendAchievementsImmediately();
		}
	}

	public void ShowAchievements () {
		if (isAuthenticated)
			PlayGameServicesHelper.ShowAchievements ();
		else{
		}
	}
}
