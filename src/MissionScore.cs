/*
 * Turns enemy kills, hostage rescues, destroyed enemy cover and the player's health at mission end
 * into scored records. Each new record joins a history, which GetScore sums and GetScoreHistory
 * returns. A record with a time also shifts the mission's time limit, with the sign flipped on
 * survival missions. Records that arrive while the display timer runs wait in a queue. Update
 * feeds them back one per frame once the timer stops, and they are not added to the history a
 * second time.
 */
using System.Collections.Generic;
using Zenmetor.Localization;
using System.Linq;
using UnityEngine;

public class MissionScore : MonoBehaviour
{
	public class Record
	{
		public string message;
		public float score;
		public float xp;
		public float sc;
		public float time;
	}

	private const float rescuedHostage = 150f;
	private const float destroyedCover = 50f;
	private const float captureInformant = 300f;
	private const float loseInformant = 0f;
	/// <summary>
	/// These multiply the victim's data.score. With a score of 100, a scanned kill adds 25, point
	/// shooting adds 200, and a kill within fastKillTime seconds adds 100.
	/// </summary>
	private const float scannedKillMult = 0.25f;
	private const float pointShootingKillMult = 2f;
	private const float muchHealth = 400f;
	private const float someHealth = 200f;
	private const float fastKillTime = 8f;
	private const float fastKillMult = 1f;
	private const float slowKillMult = -0.5f;

	private const float informantXp = 20f;
	private const float informantSc = 50f;
	private const float informantTime = 5f;
	/// <summary>
	/// Only the informant capture and the scanned bonus pass xp, sc and time. The enemy values are
	/// 0, so scanned-kill records never change the time limit.
	/// </summary>
	private const float enemyXp = 0f;
	private const float enemySc = 0f;
	private const float enemyTime = 0f;

	Queue<Record> queue = new Queue<Record>();
	CountdownTimer timer = new CountdownTimer();

	List<Record> history = new List<Record>();
	/// <summary>
	/// Counts only EnemyCover destructions, the same ones that score.
	/// </summary>
	public int coversDestoyed;

	void Awake()
	{
		Subscribe(true);
	}

	void Update()
	{
		if (queue.Any() && !timer.IsRunning())
		{
			Score(queue.Dequeue(), true);
		}
	}

	void OnDestroy()
	{
		if (Singleton.Exists())
		{
			Subscribe(false);
		}
	}

	void Subscribe(bool subscribe)
	{
		if (subscribe)
		{
			Singleton.events.onKill += OnKill;
			Singleton.events.onMissionStarted += OnMissionStarted;
			Singleton.events.onMissionFinished += OnMissionFinished;
		}
		else
		{
			Singleton.events.onKill -= OnKill;
			Singleton.events.onMissionStarted -= OnMissionStarted;
			Singleton.events.onMissionFinished -= OnMissionFinished;
		}
	}

	void OnMissionStarted(MissionData mission)
	{
	}

	void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
	{
		// For example, 80 of 100 health is 0.8 and earns muchHealth, 60 earns someHealth, and at
		// 0.5 or below nothing is scored.
		float healthRate = Scene.Player.health / Scene.Player.healthTotal;
		if (healthRate > 0.75f)
		{
			Score(Strings.GetString("robocop system damage: low"), muchHealth);
		}
		else if (healthRate > 0.5f)
		{
			Score(Strings.GetString("robocop system damage: moderate"), someHealth);
		}
	}

	void OnKill(Character killer, Character victim, DamageInfo info)
	{
		if (victim.IsEnemy())
		{
			Bot bot = victim as Bot;
			if (bot && bot.IsInformant())
			{
				if (bot.IsScanned())
				{
					Score(Strings.GetString("informant captured"), victim.data.score + captureInformant, informantXp, informantSc, informantTime);
				}
				else
				{
					Score(Strings.GetString("informant wasted"), loseInformant);
				}
			}
			else
			{
				// A score-100 enemy that was scanned, killed after 5 s while point shooting,
				// yields four records: 100, 25, 100 and 200, so 425 in all.
				Score(Strings.GetString("enemy neutralized"), victim.data.score);
				if (bot && bot.IsScanned())
				{
					Score(Strings.GetString("scanned"), scannedKillMult * victim.data.score, enemyXp, enemySc, enemyTime);
				}
				if (victim.TimeLived() < fastKillTime)
				{
					Score(Strings.GetString("fast shot"), fastKillMult * victim.data.score);
				}
			}

			if (Scene.Player.isPointShooting)
			{
				Score(Strings.GetString("point shooting"), pointShootingKillMult * victim.data.score);
			}
		}
	}

	public void OnHostageWasRescued(Hostage hostage)
	{
		Score(Strings.GetString("hostage rescued"), rescuedHostage);
	}

	public void OnDestructibleWasDestroyed(Cover cover)
	{
		if (cover is EnemyCover)
		{
			Score(Strings.GetString("cover destroyed"), destroyedCover);
			coversDestoyed++;
		}
	}

	void Score(string message, float score, float xp, float sc, float time)
	{
		Score(new Record()
		{
			message = message,
			score = score,
			xp = xp,
			sc = sc,
			time = time
		});
	}

	void Score(string message, float score)
	{
		Score(new Record()
		{
			message = message,
			score = score
		});
    }
    
	void Score(Record record)
	{
		Score(record, false);
	}

	void Score(Record record, bool fromQueue)
	{
		if (!fromQueue)
		{
			history.Add(record);
		}
		
		// The time limit changes only when the record has a time and the limit is nonzero; an
		// informant capture adds 5 s, or subtracts 5 s on a survival mission.
		bool timeIsInfluenced = record.time != 0 && Scene.Mission.timeLimit != 0;
		// The sign is flipped only on the first pass, so a record coming back from the queue is
		// not flipped again.
		if (!fromQueue && timeIsInfluenced)
		{
			if (Scene.Mission.mission.IsSurvival())
			{
				record.time *= -1;
			}
		}

		if (timeIsInfluenced)
		{
			Scene.Mission.timeLimit += record.time;
		}

		if (timer.IsRunning())
		{
			queue.Enqueue(record);
		}
		else
		{
			bool showHint = false;
			if (showHint && Singleton.nui.hud && !Tutorial.IsRunning())
			{
				Singleton.nui.hud.ShowScore(
					string.Format("{0} {1:+#;-#;0}", record.message, Mathf.CeilToInt(record.score)) +
					(timeIsInfluenced ? string.Format("\n{0:+#;-#;0} {1}", record.time, Strings.GetString("sec")) : string.Empty));
				timer.Run(1.2f);
			}
		}
	}

	public float GetScore()
	{
		// The history holds each record once, whether or not it went through the queue.
		return history.Select(r => r.score).Sum();
	}

	public IEnumerable<Record> GetScoreHistory()
	{
		return history;
	}
}
