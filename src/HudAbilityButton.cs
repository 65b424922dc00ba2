/*
 * A consumable's icon button in the active-pause menu. Init binds the consumable to the button. A
 * click fires onActivateAbility and flashes the button cyan; in hold-to-use mode the release does
 * this instead.
 */
using UnityEngine;

public class HudAbilityButton : MonoBehaviour
{
	public System.Action onActivateAbility;

	UITexture		_texture;
	UIBaseButton	_button;
	bool			_enabled;

	public Consumable consumable			{ get; private set; }

	void Awake()
	{
		_texture	= GetComponentInChildren<UITexture>();
		_button		= GetComponent<UIBaseButton>();
	}

	public void Init( Consumable consumable_ )
	{
		consumable = consumable_;
		_button.onClick += OnButtonClick;
		_button.onPress += OnButtonPress;
		_texture.mainTexture = consumable.hudIconTexture;
		_enabled   = true;
	}

	void OnButtonClick()
	{
		if ( !Singleton.settings.HoldToUseActivePause )
			ActivateAbility();
	}

	void OnButtonPress( bool isPressed )
	{
		if ( Singleton.settings.HoldToUseActivePause && !isPressed )
			ActivateAbility();
	}

	public void ActivateAbility()
	{
		if ( onActivateAbility != null )
			onActivateAbility();

		if ( _enabled )
			TweenColor.Begin( this.gameObject, 0.2f, Color.cyan );
	}

	void OnEnable()
	{
		TweenColor.Begin( this.gameObject, 0.0f, _enabled ? Color.white : Color.grey );
	}

	void Update()
	{
		TweenColor colorTween = GetComponent<TweenColor>();
		// Whenever no colour tween is running, this eases back to white, or to grey before Init,
		// so a cyan flash from activation or dragging fades once it ends.
		if ( colorTween != null && !colorTween.enabled )
			TweenColor.Begin( this.gameObject, 0.2f, _enabled ? Color.white : Color.grey );
	}
}
