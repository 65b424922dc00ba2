/*
 * A popup title of a label and a line sprite. Activation resets the font size to 46 and both parts
 * to full alpha, and SetText without a size also uses 46.
 */
using UnityEngine;

public class UIPopupTitle : NUIElement
{
	UILabel _label;
	UISprite _line;
	
	public UILabel label { get { return _label; }}
	public UISprite line { get { return _line; }}
	
	public override bool IsCached()
	{
		return false;
	}
	
	void Awake()
	{
		GetComponent(ref _label, "Label");
		GetComponent(ref _line, "Line");
	}
	
	protected override void OnActivate()
	{
		UIUtil.SetFontSize(label, 46f);
		SetAlpha(1f);
	}
	
	public void SetAlpha(float alpha)
	{
		_label.alpha = alpha;
		_line.alpha = alpha;
	}
	
	public void SetText(string text)
	{
		SetText(text, 46);
	}
	
	public void SetText(string text, int size)
	{
		_label.text = text;
		UIUtil.SetFontSize(_label, size);
	}
}
