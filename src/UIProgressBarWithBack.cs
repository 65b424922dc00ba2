/*
 * Sizes the back and the bar's maximum together, minus widthOffset each side: width 300 with
 * offset 4 gives 292.
 */
using UnityEngine;

public class UIProgressBarWithBack : UIProgressBar
{
	private UISprite _back;
	public float widthOffset;
	
	protected override void Awake()
	{
		base.Awake();
		Util.GetComponent(this, ref _back, "Back");
		SetWidth(UIUtil.GetWidth(_back));
	}
	
	public virtual void SetWidth(float width)
	{
		barMaxWidth = width - 2f * widthOffset;
		UIUtil.SetWidth(_back, width);
		UpdateState();
	}
}
