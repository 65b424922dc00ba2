/*
 * A pause overlay that slows time and fans the player's consumable buttons out above a central
 * button. The central button is either toggled by clicks or held down and released over an
 * ability. UpdateLayout rebuilds the buttons on registration. Activate starts bullet time and
 * tweens the buttons out, and Deactivate stops it and plays every tween backwards. Choosing an
 * ability closes the overlay before consuming it.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class HudActivePause : HudComponent
{
	const float animationDuration = 0.3f;

	UIBaseButton 			_activateButton;
	Transform				_buttonGroup;

	List<GameObject>		_abilityButtons = new List<GameObject>();
	bool					_activated;

	void Awake()
	{
		gameObject.SetActive( false );

		_activateButton = transform.Find( "ActivePauseButton" ).GetComponent<UIBaseButton>();
		_activateButton.onClick += OnActivateButtonClick;
		UIEventListener.Get( _activateButton.gameObject ).onPress += OnActivateButtonPress;
		UIEventListener.Get( _activateButton.gameObject ).onDrag += OnActivateButtonDrag;

		_buttonGroup = new GameObject( "Buttons" ).transform;
		Util.AddChild( transform, _buttonGroup );
		Util.Reset( _buttonGroup );
	}

	protected override void OnPlayerRegistered()
	{
		UpdateLayout();
	}

	void UpdateLayout()
	{
		foreach ( var button in _abilityButtons )
			Destroy( button );
		_abilityButtons.Clear();

		foreach ( var consumable in _player.consumables.consumables )
		{
			if ( !consumable.IsShownInActivePause() )
				continue;

			HudAbilityButton abilityButton = Util.CreateGameObject( "HudAbilityButton" ).GetComponent<HudAbilityButton>();
			abilityButton.Init( consumable );
			Util.SetParent( abilityButton.transform, _buttonGroup );
			Util.Reset( abilityButton.transform );
			// Each button starts hidden and stacked on the activate button, and Activate tweens it
			// outward from there.
			abilityButton.transform.localPosition = _activateButton.transform.localPosition;
			abilityButton.gameObject.SetActive( false );
			// Closing the overlay runs before Consume, so bullet time is already stopped when the
			// consumable acts.
			abilityButton.onActivateAbility  += ()=>{
				Deactivate();
				abilityButton.consumable.Consume();
			};

			_abilityButtons.Add( abilityButton.gameObject );
		}
	}

	void Activate()
	{
		if ( _activated )
			return;

		Singleton.timeControl.RunBulletTime( 10000 );
		int i = 0;
		int n = _abilityButtons.Count;
		foreach ( var obj in _abilityButtons )
		{
			obj.gameObject.SetActive( true );
			obj.transform.localScale = new Vector3( 0.2f, 0.2f, 0.2f );
			// For n = 4 this gives x of -335, -145, 145, 335 and rows 2, 1, 1, 2, so y is 320,
			// 480, 480, 320: an arch centred above the button with a wider gap in the middle.
			float offsetX  = ( i - ( n - 1 ) / 2 ) * 190f - 95.0f + ( i < n / 2 ? -50.0f : 50.0f );
			int rowOffset  = Mathf.CeilToInt( Mathf.Abs( i - ( n - 1 ) * 0.5f ) );
			float offsetY  = 640.0f - rowOffset * 160;
			Vector3 offset = new Vector3( offsetX, offsetY, 0 );

			TweenPosition position = TweenPosition.Begin( obj, animationDuration, _activateButton.transform.localPosition + offset );
			position.from = _activateButton.transform.localPosition;
			TweenAlpha alpha = TweenAlpha.Begin( obj, animationDuration, 1.0f );
			alpha.from = 0.0f;
			TweenScale scale = TweenScale.Begin( obj, animationDuration, Vector3.one );
			// Buttons stay active only after a forward play, so when Deactivate reverses the
			// tweens they switch off at the end.
			scale.onFinished = ( tween ) => tween.gameObject.SetActive( tween.direction == AnimationOrTween.Direction.Forward );

			++i;
		}

		// With limited pause time an added script ends the pause through Deactivate; its other
		// callback destroys the script if the pause has already been closed another way.
		if ( Singleton.settings.LimitedActivePauseTime )
		{
			gameObject.AddComponent<RTMiniScript>().Charge( 3.0f, null, null,
				( MiniScript s ) => {
						if ( !_activated )
							Destroy( s );
					},
				( MiniScript s ) => {
						Deactivate();
					} );
		}

		_activated = true;
	}

	void Deactivate()
	{
		if ( !_activated )
			return;

		Singleton.timeControl.StopBulletTime();
		foreach ( var obj in _abilityButtons )
		{
			foreach ( var tween in obj.GetComponents<UITweener>() )
				tween.Play( false );
		}
		_activated = false;
	}

	void Toggle()
	{
		if ( _activated )
			Deactivate();
		else
			Activate();
	}

	void OnActivateButtonClick()
	{
		if ( !Singleton.settings.HoldToUseActivePause )
			Toggle();
	}

	void OnActivateButtonPress( GameObject go, bool isPressed )
	{
		if ( Singleton.settings.HoldToUseActivePause )
		{
			if ( isPressed )
				Activate();
			else if ( !isPressed )
			{
				// In hold mode the press stays with the activate button, so the release checks
				// which object is under the touch and fires that ability; the Deactivate after it
				// returns early if the ability already closed the overlay.
				UICamera.MouseOrTouch touch = UICamera.currentTouch;
				if ( touch != null && touch.current != null )
				{
					HudAbilityButton abilityButton = touch.current.GetComponent<HudAbilityButton>();
					if ( abilityButton != null )
						abilityButton.ActivateAbility();
				}

				Deactivate();
			}
		}
	}

	void OnActivateButtonDrag( GameObject go, Vector2 delta )
	{
		UICamera.MouseOrTouch touch = UICamera.currentTouch;
		if ( touch != null && touch.current != null )
		{
			// This highlights the ability being dragged over, and the button's own Update fades it
			// back once the tween stops.
			HudAbilityButton abilityButton = touch.current.GetComponent<HudAbilityButton>();
			if ( abilityButton != null )
				TweenColor.Begin( abilityButton.gameObject, 0.2f, Color.cyan );
		}
	}
}
