using System.Collections.Generic;
using UnityEngine;

// Instances of prefabs made ahead of time (while a level loads) and handed out when the game asks for one, so that
// play does not stall building them. A spare instance waits inactive under the singleton's GameObjectsCache, in its
// PerPrefabCache.
public static class GameObjectCache
{
	// a spare instance of the model if one waits, else a new one
	public static GameObject Instantiate(GameObject model)
	{
		var go = TakeSpare(model);
		if (go == null)
			return Object.Instantiate(model) as GameObject;
		go.SetActive(true);
		return go;
	}

	public static GameObject Instantiate(GameObject model, Vector3 position, Quaternion rotation)
	{
		var go = TakeSpare(model);
		if (go == null)
			return Object.Instantiate(model, position, rotation) as GameObject;
		go.transform.position = position;
		go.transform.rotation = rotation;
		go.SetActive(true);
		return go;
	}

	// always a new instance, never a spare one
	public static GameObject ForceCreate(GameObject model)
	{
		return Object.Instantiate(model) as GameObject;
	}

	// makes sure that count spare instances of the model wait
	public static void PrecacheGameObject(GameObject model, int count)
	{
		var spares = Spares(model);
		while (spares.Count < count)
			Destroy(model, ForceCreate(model));
	}

	// keeps the instance of the model as a spare one
	public static void Destroy(GameObject model, GameObject go)
	{
		go.SetActive(false);
		go.transform.parent = Singleton.cache.transform;
		Spares(model).Push(go);
	}

	// destroys the spare instances
	public static void Reset()
	{
		var cache = Singleton.cache;
		foreach (Transform child in cache.transform)
			Object.Destroy(child.gameObject);
		cache.PerPrefabCache.Clear();
	}

	private static Stack<GameObject> Spares(GameObject model)
	{
		var perPrefab = Singleton.cache.PerPrefabCache;
		Stack<GameObject> spares;
		if (!perPrefab.TryGetValue(model, out spares))
		{
			spares = new Stack<GameObject>();
			perPrefab[model] = spares;
		}
		return spares;
	}

	private static GameObject TakeSpare(GameObject model)
	{
		Stack<GameObject> spares;
		if (!Singleton.cache.PerPrefabCache.TryGetValue(model, out spares))
			return null;
		while (spares.Count > 0)
		{
			var go = spares.Pop();
			if (go != null)
			{
				go.transform.parent = null;
				return go;
			}
		}
		return null;
	}
}
