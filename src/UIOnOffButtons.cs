/*
 * Two buttons that trade places and ON/OFF labels. Clicking OffButton flips Toggle, whose setter
 * moves and relabels both buttons; Start applies the initial false state.
 */
using UnityEngine;

public class UIOnOffButtons : MonoBehaviour
{
	UISimpleButton OnButton;
	UISimpleButton OffButton;
	
	bool _toggle;
	
	Vector3 _pos1;
	Vector3 _pos2;

	void Awake()
	{
		OnButton = transform.Find("OnButton").GetComponent<UISimpleButton>();
		OffButton = transform.Find("OffButton").GetComponent<UISimpleButton>();
		
		_pos1 = OnButton.transform.localPosition;
		_pos2 = OffButton.transform.localPosition;
		
		OffButton.onClick += () => { Toggle = !Toggle; };
	}
	
	void Start ()
	{
		UpdateToggle();
	}
	
	public bool Toggle 
	{	
		get { return _toggle;}
		set 
		{ 
			_toggle = value;
			UpdateToggle();
		}
	}
	
	void UpdateToggle()
	{
		// Either way, ON shows at OnButton's original spot and OFF at OffButton's; only which
		// button carries each label changes.
		OnButton.transform.localPosition = _toggle ? _pos1 : _pos2;
		OffButton.transform.localPosition = _toggle ? _pos2 : _pos1;
		var on = "ON";
		var off = "OFF";
		OnButton.SetText(_toggle ? on : off);
		OffButton.SetText(_toggle ? off : on);
	}
}
