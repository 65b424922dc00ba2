/*
 * Stores the first start time, a leaderboard day marker and global statistics. The controller
 * accumulates each day's total score, resets it when ServerTime reports a new day, and sends the
 * total to the leaderboard whenever it exceeds the stored maximum.
 */
using System;
using System.Xml.Serialization;

public class StatisticsSave : BaseSave<StatisticsSave, StatisticsSave.Controller>
{
    public class Controller : BaseController
    {
	    public Controller()
	    {
	    }

        public DateTime startGameTime
        {
            get { return _save.startGameTime; }
        }
        
        public DateTime lastDayGCLeaderboardsCalculated
        {
            get
            {
                return _save.lastDayGCLeaderboardsCalculated;
            }
            set
            {
                _save.lastDayGCLeaderboardsCalculated = value;
                flush = true;
            }
        }

        /// <summary>
        /// The day start is the current time with its hours, minutes, seconds and milliseconds
        /// removed. For example, 14:30:15.250 becomes 00:00:00.000 of the same day. A marker
        /// earlier than that resets the day's total. If server time is unavailable (MinValue), the
        /// method returns before adding the score. previousMaximumTotalScore is never reset, so a
        /// new day's total is sent only once it beats the highest earlier total.
        /// </summary>
        public void AddTotalScore(int score)
        {
            if (lastDayGCLeaderboardsCalculated == DateTime.MinValue)
            {
                lastDayGCLeaderboardsCalculated = ServerTime.GetCurrentLocalTime();
            }

            DateTime currentTime = ServerTime.GetCurrentLocalTime();
            if (currentTime == DateTime.MinValue) return;

            DateTime dayStartTime = currentTime.Subtract(new TimeSpan(0, currentTime.Hour, currentTime.Minute, currentTime.Second, currentTime.Millisecond));

            if (lastDayGCLeaderboardsCalculated < dayStartTime)
            {
                lastDayGCLeaderboardsCalculated = currentTime;
                globalStatistics.accumulatedTotalScore = 0;
            }

            globalStatistics.accumulatedTotalScore += score;
            if (globalStatistics.accumulatedTotalScore > globalStatistics.previousMaximumTotalScore)
                SendNewScores();
            flush = true;
        }

        private void SendNewScores()
        {
            globalStatistics.previousMaximumTotalScore = globalStatistics.accumulatedTotalScore;
            Singleton.gameCenter.SendLeaderboardScore(globalStatistics.accumulatedTotalScore);
        }

        /// <summary>
        /// Records local time only once; later calls leave the stored value unchanged.
        /// </summary>
        public void SaveStartGameTime()
        {
            if (startGameTime == DateTime.MinValue)
            {
                _save.startGameTime = DateTime.Now;
                flush = true;
            }
        }

        public GlobalStatistics globalStatistics
        {
            get { return _save.globalStatistics; }
        }

	    public void Merge(MissionStatistics missionStatistics)
	    {
            _save.globalStatistics.Merge(missionStatistics);
            flush = true;
	    }

    } // class Controller

    public GlobalStatistics globalStatistics = new GlobalStatistics();

    public DateTime startGameTime = DateTime.MinValue;

	public DateTime lastDayGCLeaderboardsCalculated = DateTime.MinValue;

} // class StatisticsSave
