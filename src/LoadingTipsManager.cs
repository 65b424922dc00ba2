/*
 * Serves loading-screen tips. Tips whose tipIndex is above the last one shown, which is saved in
 * PlayerPrefs, are handed out once each in ascending index order. Each pop saves its index, and
 * once the queue is empty a random tip from the full set is returned.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoadingTipsManager : MonoBehaviour
{
	public const string LastQueuedTipPrefsKey = "LastQueuedTip";
	
	Stack<LoadingTipData> _tipsQueue;
	List<LoadingTipData> _allTips;
	
	void Awake()
	{
		int lastQueuedTip = PlayerPrefs.GetInt(LastQueuedTipPrefsKey, 0);

		var tips = Singleton.data.loadingTips;

		_allTips = new List<LoadingTipData>(tips.Count);
		_tipsQueue = new Stack<LoadingTipData>();

		var sortedTips = new List<LoadingTipData>();
		foreach (var tip in tips.Values)
		{
			if (tip.tipIndex > lastQueuedTip)
			{
				sortedTips.Add(tip);
			}
			_allTips.Add(tip);
		}

		// Sorting by descending index leaves the lowest index on top of the stack after pushing,
		// so tips with indices 3, 5, 4 sort to 5, 4, 3 and pop as 3, 4, 5.
		sortedTips.Sort((a, b) => b.tipIndex.CompareTo(a.tipIndex));

		for (int i = 0; i < sortedTips.Count; ++i)
		{
			_tipsQueue.Push(sortedTips[i]);
		}
	}

	public LoadingTipData GetTip()
	{
		if (_tipsQueue.Count > 0)
		{
			var tip = _tipsQueue.Pop();
			PlayerPrefs.SetInt(LastQueuedTipPrefsKey, tip.tipIndex);

			return tip;
		}

		return _allTips[Random.Range(0, _allTips.Count)];
	}
}
