/*
 * Shows a row of dots cloned from a hidden "Dot" child, with the dot at currentDot shown full and
 * the rest empty. Setting either property runs Refresh. Refresh adds or destroys clones from the
 * end until their count matches, then repositions and re-skins them all.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIDotsIndicator : NUIElement
{
	public string dotFullSpriteName;
	public string dotEmptySpriteName;
	
	UISprite _dot;
	int _dotsCount;
	int _selectedDot;

	public float spacingX = 30f;

	List<UISprite> _dots = new List<UISprite>();
	
	void Awake()
	{
		GetComponent(ref _dot, "Dot");
		_dot.gameObject.SetActive(false);
	}
	
	public int dotsCount
	{
		get { return _dots.Count;}
		set
		{
			_dotsCount = Mathf.Max(0, value);
			Refresh();
		}
	}
	
	public int currentDot
	{
		get { return _selectedDot;}
		set
		{
			_selectedDot = value;
			Refresh();
		}
	}
	
	void Refresh()
	{
		while (_dots.Count < _dotsCount)
		{
			UISprite dot = (Instantiate(_dot.gameObject) as GameObject).GetComponent<UISprite>();
			dot.gameObject.SetActive(true);
			
			Util.SetParent(dot.transform, cachedTransform);
			dot.transform.localScale = _dot.transform.localScale;
			
			_dots.Add(dot);
		}
		while (_dots.Count > _dotsCount)
		{
			UISprite dot = _dots[_dots.Count - 1];
			_dots.RemoveAt(_dots.Count - 1);
			Destroy(dot.gameObject);
		}

		for (int i = 0; i < _dots.Count; i++)
		{
			UISprite dot = _dots[i];
			// Dots are centred on this object, e.g. 3 dots at spacing 30 sit at x -30, 0 and 30.
			var posX = (i - (_dotsCount - 1) * 0.5f) * spacingX;
			dot.transform.localPosition = new Vector3(posX, 0f, 0f);
			// A currentDot outside the range leaves every dot empty, since it is not clamped.
			dot.spriteName = i == _selectedDot ? dotFullSpriteName : dotEmptySpriteName;
		}
	}
}
