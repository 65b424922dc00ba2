using System.Collections.Generic;
using UnityEngine;

// The game's caches, on the object "GameObjectsCache" under the singleton (so they outlive a level): objects by
// name, spare instances by prefab (GameObjectCache keeps them, as inactive children of this object), resources by
// path. The loader clears them between levels.
public class GameObjectsCache : MonoBehaviour
{
	public Dictionary<string, GameObject> PerStringCache { get; private set; }
	public Dictionary<GameObject, Stack<GameObject>> PerPrefabCache { get; private set; }
	public Dictionary<string, Object> PerResourceCache { get; private set; }

	private void Awake()
	{
		PerStringCache = new Dictionary<string, GameObject>();
		PerPrefabCache = new Dictionary<GameObject, Stack<GameObject>>();
		PerResourceCache = new Dictionary<string, Object>();
	}
}
