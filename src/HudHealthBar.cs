/*
 * Stretches the health bar and its pips to the screen width, and each frame shows the player's
 * health as a fraction and a rounded-up number. Below a third of full health the bar blinks and
 * drives the low-health colour correction.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

public sealed class HudHealthBar : HudComponent
{
	UIProgressBarWithBack		_bar;
	Transform					_pipsParent;
	UILabel						_label;
	UISprite					_line;

	List<Transform>				_pips = new List<Transform>();

	float						_healthCached = -1.0f;
	float						_blinkTime;

	void Awake()
	{
		Util.GetComponent<UIProgressBarWithBack>( this, ref _bar, "Bar" );
		Util.GetComponent<Transform>             ( this, ref _pipsParent, "Pips" );
		Util.GetComponent<UILabel>               ( this, ref _label, "Label" );
		Util.GetComponent<UISprite>              ( this, ref _line, "Line" );
		foreach ( Transform t in _pipsParent )
			_pips.Add( t );
		// Sorted left to right, so pip i gets the i-th slot in RefreshLayout.
		_pips.Sort( ( Transform x, Transform y ) => x.localPosition.x.CompareTo( y.localPosition.x ) );

		_blinkTime = -Mathf.PI / 2;
	}

	void Start()
	{
		RefreshLayout();
	}

	public override void OnLayout()
	{
		RefreshLayout();
	}

	public void RefreshLayout()
	{
		// A 1920-wide screen gives an 860-wide bar spanning -430 to 430, with the pips evenly
		// spaced from its left end to its right.
		float width = UIUtil.ScreenWidth() - 1060.0f;

		_bar.SetWidth( width );
		_bar.transform.SetLocalX( -width / 2 );
		float pipsInterval = width / ( _pips.Count - 1 );
		for ( int i = 0 ; i != _pips.Count ; ++i )
			_pips[i].SetLocalX( pipsInterval * i - width / 2 );
		_label.cachedTransform.SetLocalX( -width / 2 );
		_line.SetWidth( width - 20.0f );
	}

	void Update()
	{
		if ( _player == null )
			return;

		float health          = Mathf.Max( 0, _player.health );
		float barOffsetFactor = _player.IsAlive() ? health / _player.healthTotal : 0; 
		_bar.progressValue    = barOffsetFactor;

		float criticalThreshold       = 0.53f; // magic numbers are HERE. Sorry.
		// The fade-in starts below 0.53: at 0.43 the intensity is 0.5 and the base alpha 0.75,
		// reaching full alpha at 0.33.
		float blinkIntensity          = 1.0f - Mathf.InverseLerp( 0.33f, criticalThreshold, barOffsetFactor );
		float baseAlpha               = Mathf.Lerp( 0.5f, 1.0f, blinkIntensity );
		// Blinking runs at two sine cycles per second, starting from the minimum at -π/2.
		// rotationsCount counts full cycles, so colour correction follows the blink for 3 of every
		// 7 cycles.
		int rotationsCount            = (int)( ( _blinkTime + Mathf.PI / 2 ) / ( Mathf.PI * 2.0f ) );
		float oscilation              = ( Mathf.Sin( _blinkTime ) + 1.0f ) / 2;
		bool criticalHealth           = barOffsetFactor < 0.33f;
		if ( criticalHealth )
		{
			_blinkTime += Time.deltaTime * Mathf.PI * 4;
			baseAlpha = Mathf.Lerp( baseAlpha, 0.5f, oscilation );
		}
		else
			_blinkTime = -Mathf.PI / 2;
		
		Scene.PostEffects.SetLowHealthColorCorrectionFactor( criticalHealth && rotationsCount % 7 < 3 ? oscilation : 0 );

		_bar.bar.alpha = baseAlpha;

		if ( health != _healthCached )
		{
			_label.text = Mathf.CeilToInt( health ).ToString();
			_healthCached = health;
		}
	}
}
