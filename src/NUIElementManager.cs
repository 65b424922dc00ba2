using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class NUIElementManager
{
	private readonly Transform _root;
	private Transform _cacheRoot;

	// removed elements kept for reuse, by the prefab path they were made from
	private readonly Dictionary<string, Stack<NUIElement>> _cache = new Dictionary<string, Stack<NUIElement>>();
	private readonly HashSet<NUIElement> _cached = new HashSet<NUIElement>();

	public NUIElementManager(UICamera uiCamera)
	{
		_root = uiCamera.transform;
	}

	/// An element made from the prefab Resources/prefabPath (a cached one when there is one), placed under the UI
	/// camera; a null path gives an empty element. The element component is added when the prefab has none.
	public T CreateElement<T>(string prefabPath) where T : NUIElement
	{
		GameObject go = TakeFromCache(prefabPath);
		if (go == null)
		{
			if (prefabPath == null)
			{
				go = new GameObject(typeof(T).Name);
			}
			else
			{
				GameObject prefab = Resources.Load(prefabPath) as GameObject;
				if (prefab == null)
				{
					throw new ArgumentException("NUI: no prefab Resources/" + prefabPath);
				}
				go = (GameObject)Object.Instantiate(prefab);
			}
		}

		Transform t = go.transform;
		t.parent = _root;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.SetActive(true);

		T element = go.GetComponent<T>();
		if (element == null)
		{
			element = go.AddComponent<T>();
		}
		return element;
	}

	/// Keeps the removed element for reuse when it can be cached, else destroys it.
	public void RemoveElement(NUIElement element)
	{
		if (element == null || _cached.Contains(element))
		{
			return;
		}

		string path = element.prefabPath;
		if (path == null || !element.IsCached())
		{
			Object.Destroy(element.gameObject);
			return;
		}

		element.gameObject.SetActive(false);
		element.cachedTransform.parent = cacheRoot;

		Stack<NUIElement> stack;
		if (!_cache.TryGetValue(path, out stack))
		{
			stack = new Stack<NUIElement>();
			_cache[path] = stack;
		}
		stack.Push(element);
		_cached.Add(element);
	}

	public void ClearCache()
	{
		foreach (NUIElement element in _cached)
		{
			if (element != null)
			{
				Object.Destroy(element.gameObject);
			}
		}
		_cached.Clear();
		_cache.Clear();
	}

	private GameObject TakeFromCache(string prefabPath)
	{
		Stack<NUIElement> stack;
		if (prefabPath == null || !_cache.TryGetValue(prefabPath, out stack))
		{
			return null;
		}
		while (stack.Count > 0)
		{
			NUIElement element = stack.Pop();
			_cached.Remove(element);
			if (element != null)
			{
				return element.gameObject;
			}
		}
		return null;
	}

	private Transform cacheRoot
	{
		get
		{
			if (_cacheRoot == null)
			{
				var go = new GameObject("Cache");
				go.transform.parent = _root;
				_cacheRoot = go.transform;
			}
			return _cacheRoot;
		}
	}
}
