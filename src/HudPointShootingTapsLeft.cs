/*
 * Keeps one mark per remaining tap under the Taps child. Setting count trims marks from the end of
 * the list or creates zero-count marks until the two match. It then spaces the marks evenly around
 * zero and shows the info label only while taps remain.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class HudPointShootingTapsLeft : MonoBehaviour
{
	private Transform _taps;
	private UILabel _infoLabel;
	private int _count;
	private List<HudPointShootingMark> _marks = new List<HudPointShootingMark>();


	private void Awake()
	{
		_taps = transform.Find("Taps");
		this.GetComponent(ref _infoLabel, "Label");
	}


	public int count { get { return _count; } set {
		_count = value;
		while (_marks.Count > _count)
		{
			_marks[_marks.Count - 1].Remove();
			_marks.RemoveAt(_marks.Count - 1);
		}

		while (_marks.Count < _count)
		{
			var mark = HudPointShootingMark.Create();
			mark.count = 0;
			mark.cachedTransform.SetParentAndReset(_taps.transform);

			_marks.Add(mark);
		}

		RefreshLayout();
	} }


	private void RefreshLayout()
	{
		for (int i = 0; i < _marks.Count; i++)
		{
			// Marks sit 130 units apart, centred on zero: a count of 3 gives x = -130, 0 and 130.
			_marks[i].cachedTransform.SetLocalX((+ 130.0f) * (i + 0.5f * (1 - count)));
		}

		_infoLabel.gameObject.SetActive(count > 0);
	}

}
