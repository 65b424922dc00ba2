/*
 * Counts a number on a sibling UILabel from `from` to `to` as the factor advances, writing the
 * text through an optional formatter or with rounding.
 */
using System;
using UnityEngine;

public class UIAnimationCountText : UIAnimation
{
	public float from;
	public float to;
	public bool round;
	public Func<float, string> formatter;

	/// <summary>
	/// The new modifier hides an inherited member of the same name; OnPlay fills this one.
	/// </summary>
	private new UILabel _label;

	public UIAnimationCountText Setup(float from, float to, float delayBeforeStart, float duration,
		Interpolators.EasingType easingType)
	{
		return Setup(from, to, delayBeforeStart, duration, easingType, null);
	}
	
	/// <summary>
	/// The start delay goes into delayBeforeStart, and the base Setup receives 0 as its delay.
	/// </summary>
	public UIAnimationCountText Setup(float from, float to, float delayBeforeStart, float duration, 
		Interpolators.EasingType easingType, Func<float, string> formatter)
	{
		this.from = from;
		this.to = to;
		this.formatter = formatter;
		this.delayBeforeStart = delayBeforeStart;
		return Setup(0f, duration, easingType) as UIAnimationCountText;
	}
	
	protected override void OnPlay()
	{
		_label = GetComponent<UILabel>();
	}

	protected override void OnUpdate(float factor)
	{
		if (_label == null) return;

		// Mathf.Lerp clamps factor to 0..1, so from 0 to 100 at 0.25 gives 25. Mathf.Round sends
		// .5 to the even integer, so 12.5 becomes 12.
		float v = Mathf.Lerp(from, to, factor);
		if (round) v = Mathf.Round(v);
		// A formatter replaces both built-in text forms, but it still receives the rounded value
		// when round is set.
		if (formatter != null) 
			_label.text = formatter(v);
		else
			_label.text = round ? ((int) v).ToString() : v.ToString();
	}
}
