/*
 * Sets a bar sprite's width to a clamped fraction of barMaxWidth, which Awake reads from the bar's
 * width.
 */
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public UISprite bar;
	private float _progressValue;
	private bool _progressApplied;
	
	public float barMaxWidth
	{
		get; set;
	}
	
	protected virtual void Awake()
	{
		if (bar == null)
		{
			Util.GetComponent(this, ref bar, "Bar");
		}
		
		barMaxWidth = UIUtil.GetWidth(bar);
	}
	
	public float progressValue
	{
		get { return _progressValue;}
		set
		{
			float val = Mathf.Clamp01(value);
			// The first assignment always applies; later ones apply only when the clamped value
			// changes.
			if (!_progressApplied || Mathf.Abs(val - _progressValue) > float.Epsilon)
			{
				_progressApplied = true;
				_progressValue = val;
				UpdateState();
			}
		}
	}

	public virtual void SetColor(Color c)
	{
		bar.color = c;
	}

	protected virtual void UpdateState()
	{
		// For example, with a max of 200, progress 0.25 gives width 50, and progress 0 gives 0.001
		// rather than zero.
		UIUtil.SetWidth(bar, Mathf.Max(0.001f, GetBarWidth()));
	}
	
	public virtual float GetBarWidth()
	{
		return barMaxWidth * _progressValue;
	}
}
