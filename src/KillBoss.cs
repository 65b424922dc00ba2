using UnityEngine;

// Put on a boss (Character adds it to an enemy with the "boss" mod). When the boss appears it reports
// "OnSpawnedKillBoss" upwards, so that a task that has to kill everybody counts the boss too; when it dies it
// completes the task it belongs to if that task is to kill the boss.
public class KillBoss : MonoBehaviour
{
	Character _boss;

	void Start()
	{
		_boss = GetComponent<Character>();
		if (_boss != null)
		{
			_boss.onDying += OnBossDying;
		}
		SendMessageUpwards("OnSpawnedKillBoss", gameObject, SendMessageOptions.DontRequireReceiver);
	}

	void OnDestroy()
	{
		if (_boss != null)
		{
			_boss.onDying -= OnBossDying;
		}
	}

	void OnBossDying(Character boss)
	{
		Task task = Util.FindComponentUpwards<Task>(gameObject);
		if (task != null && task.type == Task.Type.KillBoss && task.enabled)
		{
			task.SendMessageUpwards("OnTaskCompleted");
		}
	}
}
