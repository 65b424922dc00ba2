using UnityEngine;

// counts the player's kills made in quick succession (cheat: "Combo Counter")
public class ComboCounter : MonoBehaviour
{
	private const float ComboTime = 2f;

	private int _count;
	private float _lastKillTime;

	void OnEnable()
	{
		Singleton.events.onKill += OnKill;
	}

	void OnDisable()
	{
		Singleton.events.onKill -= OnKill;
	}

	void OnKill(Character killer, Character victim, DamageInfo info)
	{
		if (!(killer is Player))
		{
			return;
		}
		_count = Time.time - _lastKillTime <= ComboTime ? _count + 1 : 1;
		_lastKillTime = Time.time;
		if (_count > 1)
		{
			Debug.Log("Combo x" + _count);
		}
	}
}
