using System.Collections.Generic;
using UnityEngine;

// An area of a task that characters may come into ("GotoArea", "TriggeringArea", "RescueArea"...). When the player
// or a friend comes into it (into its collider's bounds, or within its radius when it has no collider) it reports
// "OnEnterArea" upwards with an AreaVisitInfo. showArrow: the task points the player at it with a hint arrow.
public class GotoArea : MonoBehaviour
{
	public bool showArrow = true;
	public float radius = 2.0f;

	HashSet<Character> _inside = new HashSet<Character>();

	void Update()
	{
		if (!Scene.Exists())
		{
			return;
		}

		foreach (var character in Scene.Friends)
		{
			bool inside = Contains(character.transform.position);
			if (inside && _inside.Add(character))
			{
				SendMessageUpwards("OnEnterArea", new AreaVisitInfo(character, gameObject), SendMessageOptions.DontRequireReceiver);
			}
			else if (!inside)
			{
				_inside.Remove(character);
			}
		}
	}

	bool Contains(Vector3 position)
	{
		if (collider != null)
		{
			var bounds = collider.bounds;
			bounds.Expand(new Vector3(0f, 4f, 0f));
			return bounds.Contains(position);
		}
		return Util.ZeroY(position - transform.position).magnitude <= radius;
	}
}
