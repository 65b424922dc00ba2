/*
 * A slide switch: a tap flips toggle, while a horizontal drag moves the knob and decides the value
 * on release. When not dragging, Update eases the knob to -50 for true or +50 for false, and the
 * knob color and label alphas follow its x.
 */
using UnityEngine;

public class UISettingsToggle : MonoBehaviour
{
	const float knobShift = 50f;
	const float dragThreshold = 6f;
	
	private UILabel _labelOn;
	private UILabel _labelOff;
	private UISprite _knob;
	
	private bool _isDragging;
	private Vector2 _startTouchPos;
	
	public bool toggle
	{
		get { return _toggle;}
		set
		{
			_toggle = value;
		}
	}
	private bool _toggle;

	UIBaseButton _button;

	void Awake()
	{
		Util.GetComponent(this, ref _labelOn, "LabelOn");
		Util.GetComponent(this, ref _labelOff, "LabelOff");
		Util.GetComponent(this, ref _knob, "Knob");
		
		_button = Util.GetOrAddComponent<UIBaseButton>(gameObject);
	}
	
	void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			_startTouchPos = GetTouchPos();
		}
		else if (_isDragging)
		{
			// A drag ending left of where it started turns toggle true, and ending right turns it
			// false.
			toggle = GetTouchPos().x - _startTouchPos.x < 0f;
		}
		else
		{
			toggle = !toggle;
		}
		
		_isDragging = false;
	}
	
	void OnDrag(Vector2 delta)
	{
		Vector2 posNow = GetTouchPos();
		// Dragging starts only after more than 6 units of horizontal travel in local space; after
		// that, the knob follows the touch, clamped to ±50.
		if (_isDragging || Mathf.Abs(posNow.x - _startTouchPos.x) > dragThreshold)
		{
			Util.SetLocalX(_knob.cachedTransform, Mathf.Clamp(posNow.x, -knobShift, knobShift));
			_isDragging = true;
		}
	}
	
	Vector2 GetTouchPos()
	{	
		Vector3 posNow = UICamera.currentCamera.ScreenToWorldPoint(UICamera.currentTouch.pos);
		posNow = transform.InverseTransformPoint(posNow);
		return posNow;
	}
	
	void Update()
	{
		if (!_isDragging)
		{	
			// Each frame covers realTimeDelta * 10 of the remaining distance, e.g. 0.16 of it at
			// 16 ms.
			float x = Mathf.Lerp(_knob.cachedTransform.localPosition.x, knobShift * (_toggle ? -1 : 1), TimeControl.realTimeDelta * 10f);
			Util.SetLocalX(_knob.cachedTransform, x);
		}
		
		UpdateColor();
	}
	
	void UpdateColor()
	{
		// t is 0 at x -50, where settingKnobOn and a fully opaque LabelOn show, and 1 at x +50.
		float t = Mathf.Clamp01(Mathf.InverseLerp(-knobShift, knobShift, _knob.cachedTransform.localPosition.x));
		UIColors colors = Singleton.nui.colors;
		_knob.color = Color.Lerp(colors.settingKnobOn, colors.settingKnobOff, t);

		_labelOn.alpha = Mathf.Lerp(1f, 0.5f, t);
		_labelOff.alpha = Mathf.Lerp(0.5f, 1f, t);
	}
}
