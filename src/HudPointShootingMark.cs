/*
 * A HUD mark with a label and a point sprite, looked up once in Awake, that shows a multiplier for
 * its count.
 */
using UnityEngine;

public class HudPointShootingMark : NUIElement
{
	private UILabel _label;
	private UISprite _point;
	private int _count;


	public static new HudPointShootingMark Create()
	{
		return NUIElement.Create<HudPointShootingMark>();
	}


	public int count { get { return _count; } set {
		_count = value;
		// A count of 3 shows "x3", while 0 or 1 leaves the label empty.
		_label.text = _count > 1 ? string.Format("x{0}", _count) : string.Empty;
	} }


	private void Awake()
	{
		this.GetComponent(ref _label, "Label");
		this.GetComponent(ref _point, "Point");
	}

}
