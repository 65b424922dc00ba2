/*
 * A HUD button that consumes the player's consumable named by consumableId when pressed. Each
 * frame it mirrors that consumable's readiness, remaining count and recharge progress.
 */
using UnityEngine;

public class HudConsumable : HudComponent
{
	public string consumableId;

	protected Consumable    _consumable;
	HudRingButton			_button;
	UILabel					_label;
	/// <summary>
	/// Each cached value is written back only on change. The -1 values force the first count and
	/// progress update, and readiness starts true, so the button is touched only once it is first
	/// not ready.
	/// </summary>
	bool 					_isReadyCached = true;
	int						_countCached = -1;
	float					_rechargeProgressCached = -1.0f;

	void Awake()
	{
		Util.GetComponent( this, ref _button, "Button" );
		Util.TryGetComponent( this, ref _label, "Label" );
		_button.onClick += OnButton;
	}

	protected override void OnPlayerRegistered()
	{
		_consumable = _player.consumables.GetConsumable( consumableId );
		// Hidden when the player has no consumable with this id, and Update then does nothing.
		gameObject.SetActive( _consumable != null );
	}

	protected override void OnPlayerUnregistered()
	{
		_consumable = null;
	}

	/// <summary>
	/// Readiness also needs a living player and no active point shooting.
	/// </summary>
	protected virtual bool IsReadyToConsume()
	{
		return _consumable != null && _consumable.IsReadyToConsume()
				&& _player != null && _player.IsAlive()
				&& !Singleton.nui.hud.IsPointShootingActive();
	}

	void OnButton()
	{
		if ( IsReadyToConsume() )
			_consumable.Consume();
	}

	protected virtual void Update()
	{
		if ( _consumable == null )
			return;

		if ( _isReadyCached != IsReadyToConsume() )
		{
			_isReadyCached = IsReadyToConsume();
			_button.isDisabled = !_isReadyCached;
			if ( _label != null )
				_label.alpha = _isReadyCached ? 1.0f : 0.33f;
		}

		if ( _label != null && _consumable.count != _countCached )
		{
			_countCached  = _consumable.count;
			_label.text = _countCached.ToString();
		}

		if ( _rechargeProgressCached != _consumable.GetRechargeProgress() )
		{
			_rechargeProgressCached = _consumable.GetRechargeProgress();
			_button.SetIconFillProgress( _rechargeProgressCached );
		}
	}
}
