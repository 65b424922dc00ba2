using System.Collections.Generic;
using UnityEngine;

/// A column of stat rows (StatsInfoElement) spread over the grid's height. The rows are made once and reused.
public class StatsGrid : NUIElement
{
	public float height = 328f;

	private readonly List<StatsInfoElement> _rows = new List<StatsInfoElement>();
	private int _usedRows = 0;

	/// makes the rows the grid starts with
	public void Init(int rowsCount)
	{
		while (_rows.Count < rowsCount)
		{
			CreateRow();
		}
		ClearStats();
	}

	public void ClearStats()
	{
		foreach (StatsInfoElement row in _rows)
		{
			row.gameObject.SetActive(false);
		}
		_usedRows = 0;
	}

	public StatsInfoElement AddStat(string name, float val, float alternativeVal, float maxVal, StatsInfoElement.Mode mode)
	{
		StatsInfoElement row = NextRow();
		row.SetInfo(name, val, alternativeVal, maxVal, mode);
		return row;
	}

	public StatsInfoElement AddStat(string name, float val, float alternativeVal, float maxVal, StatsInfoElement.Mode mode, string iconSprite, Color iconColor)
	{
		StatsInfoElement row = NextRow();
		row.SetInfo(name, val, alternativeVal, maxVal, mode, iconSprite, iconColor);
		return row;
	}

	/// a stat shown on the scale minValue..maxValue instead of 0..maxVal
	public StatsInfoElement AddStatWithSubstitutions(string name, float val, float alternativeVal, float maxVal, float minValue, float maxValue, StatsInfoElement.Mode mode, string iconSprite, Color iconColor)
	{
		StatsInfoElement row = NextRow();
		row.SetSubstituteValues(minValue, maxValue);
		row.SetInfo(name, val, alternativeVal, maxVal, mode, iconSprite, iconColor);
		return row;
	}

	public void PlayAppearAnimation()
	{
		for (int i = 0; i < _usedRows; ++i)
		{
			_rows[i].PlayAppearAnimation(i * 0.1f);
		}
	}

	private StatsInfoElement CreateRow()
	{
		StatsInfoElement row = AttachElement<StatsInfoElement>(cachedTransform);
		_rows.Add(row);
		return row;
	}

	private StatsInfoElement NextRow()
	{
		StatsInfoElement row = _usedRows < _rows.Count ? _rows[_usedRows] : CreateRow();
		++_usedRows;

		row.gameObject.SetActive(true);
		row.SetSubstituteValues(0f, 0f);

		float rowHeight = height / _usedRows;
		for (int i = 0; i < _usedRows; ++i)
		{
			_rows[i].cachedTransform.localPosition = new Vector3(0f, -i * rowHeight, 0f);
		}
		return row;
	}
}
