/*
 * Shows where damage comes from and warns of incoming threats. Damage events flash one of four
 * edge indicators, chosen by the source's screen position. Hive grenading and sniping events and
 * the player's cover changes toggle three pulsing alerts. All three hide while point shooting is
 * active and are re-evaluated when it toggles. Visible alerts are spread horizontally by how many
 * are on, and the grenade and sniper pulses quicken as their soonest timer runs down.
 */
using UnityEngine;
using Zenmetor.Localization;

public class HudDamageFeedback : HudComponent
{
	public AnimationCurve		damageIndicatorCurve;

	GameObject			_grenadeAlert;
	UIAnimationAlphaPanel
						_grenadeAlertAnim;

	GameObject			_coverAlert;
	UIAnimationAlphaPanel
						_coverAlertAnim;

	GameObject			_sniperAlert;
	UILabel				_sniperAlertLabel;
	UIAnimationAlphaPanel
						_sniperAlertAnim;
	Character			_lastSniper;

	Zenmetor.SoundManager.ISoundEffect		_alertSoundEffect;

	UISprite			_damageIndicatorTop;
	UIAnimationAlpha	_damageIndicatorTopAnim;
	UISprite			_damageIndicatorRight;
	UIAnimationAlpha	_damageIndicatorRightAnim;
	UISprite			_damageIndicatorBottom;
	UIAnimationAlpha	_damageIndicatorBottomAnim;
	UISprite			_damageIndicatorLeft;
	UIAnimationAlpha	_damageIndicatorLeftAnim;
	CountdownTimer		_grenadeTimer;
	CountdownTimer		_sniperTimer;
	HudInfo				_hudInfo;
	HudPointShooting	_hudPointShooting;

	void Awake()
	{
		Util.GetComponent<UISprite>( this, ref _damageIndicatorTop, "Center/DamageIndicatorTop" );
		Util.GetComponent<UISprite>( this, ref _damageIndicatorRight, "Right/DamageIndicatorRight" );
		Util.GetComponent<UISprite>( this, ref _damageIndicatorBottom, "Center/DamageIndicatorBottom" );
		Util.GetComponent<UISprite>( this, ref _damageIndicatorLeft, "Left/DamageIndicatorLeft" );
		// Top and bottom indicators take their height from screen width, e.g. 1344 at a width of
		// 1920.
		UIUtil.SetHeight( _damageIndicatorTop, UIUtil.ScreenWidth() * 0.7f );
		UIUtil.SetHeight( _damageIndicatorBottom, UIUtil.ScreenWidth() * 0.7f );
		_damageIndicatorTopAnim    = SetupDamageIndicatorAnim( _damageIndicatorTop );
		_damageIndicatorRightAnim  = SetupDamageIndicatorAnim( _damageIndicatorRight );
		_damageIndicatorBottomAnim = SetupDamageIndicatorAnim( _damageIndicatorBottom );
		_damageIndicatorLeftAnim   = SetupDamageIndicatorAnim( _damageIndicatorLeft );

		_grenadeAlert = transform.Find( "Center/GrenadeAlert" ).gameObject;
		_grenadeAlert.transform.Find( "Label" ).GetComponent<UILabel>().text = Zenmetor.Localization.Strings.GetString( "GRENADE\nDETECTED" );
		_grenadeAlertAnim = SetupAlertAnim( _grenadeAlert );

		_coverAlert = transform.Find( "Center/CoverAlert" ).gameObject;
		UILabel		coverAlertLabel = _coverAlert.transform.Find( "Label" ).GetComponent<UILabel>();
		coverAlertLabel.text = Strings.GetString( "Cover Destroyed" ).Replace( " ", "\n" );
		UISpriteCustom	coverAlertIcon = _coverAlert.transform.Find( "Icon" ).GetComponent<UISpriteCustom>();
		_coverAlertAnim = SetupAlertAnim( _coverAlert );
		// Centres icon plus label as one group with a 10-unit gap. For a label 200 wide and an
		// icon 60 wide, the group is 270, the icon sits at -105 and the label at -65, just past
		// the icon's right edge at -75.
		float combinedWidth = coverAlertLabel.GetWidth() * coverAlertLabel.relativeSize.x + coverAlertIcon.GetWidth() + 10.0f;
		coverAlertIcon.transform.SetLocalX( coverAlertIcon.GetWidth() / 2.0f - combinedWidth / 2.0f );
		coverAlertLabel.transform.SetLocalX( combinedWidth / 2.0f - coverAlertLabel.GetWidth() * coverAlertLabel.relativeSize.x );

		_sniperAlert = transform.Find( "Center/SniperAlert" ).gameObject;
		_sniperAlertLabel = _sniperAlert.transform.Find( "Label" ).GetComponent<UILabel>();
		_sniperAlertAnim = SetupAlertAnim( _sniperAlert );

		// One effect serves every alert and is disposed in OnDestroy.
		_alertSoundEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("onscreen_red_warning");

		// Going through the setters hides both alerts, stops their pulses and sets the initial
		// layout.
		grenadeAlertEnabled = false;
		sniperAlertEnabled  = false;
	}

	void OnDestroy()
	{
		if(_alertSoundEffect != null)
		{
			_alertSoundEffect.Dispose();
		}
	}

	/// <summary>
	/// Must run before RegisterPlayer, because registering refreshes every alert, which reads
	/// _hudPointShooting, and damage events use _hudInfo.
	/// </summary>
	public void Init( HudInfo hudInfo, HudPointShooting hudPointShooting )
	{
		_hudInfo = hudInfo;
		_hudPointShooting = hudPointShooting;
		_hudPointShooting.onActivate   += UpdateAllAlerts;
		_hudPointShooting.onDeactivate += UpdateAllAlerts;
	}

	UIAnimationAlphaPanel SetupAlertAnim( GameObject alert )
	{
		// Looped ping-pong and kept after finishing, so one component pulses the alert for as long
		// as it is shown.
		UIAnimationAlphaPanel anim = alert.AddComponent<UIAnimationAlphaPanel>().Setup( 0.2f, 1, 0, 1, Interpolators.EasingType.Linear );
		anim.pingPong = true;
		anim.looped = true;
		anim.destroyOnFinish = false;
		return anim;
	}

	UIAnimationAlpha SetupDamageIndicatorAnim( UISprite damageIndicator )
	{
		damageIndicator.alpha = 0f;
		// Each indicator starts invisible and plays once along damageIndicatorCurve; the component
		// stays so later hits can replay it.
		UIAnimationAlpha anim = damageIndicator.gameObject.AddComponent<UIAnimationAlpha>().Setup( 0, 1, 0, 0.6f, Interpolators.EasingType.Linear );
		anim.animationCurve   = damageIndicatorCurve;
		anim.multiplyOriginal = false;
		anim.looped           = false;
		anim.destroyOnFinish  = false;
		return anim;
	}

	/// <summary>
	/// The alert's own active state is the flag, so there is no separate field to keep in sync.
	/// </summary>
	bool grenadeAlertEnabled {
		get { return _grenadeAlert.activeSelf; }
		set { SwitchAlert( _grenadeAlert, _grenadeAlertAnim, value ); }
	}

	bool coverAlertEnabled {
		get { return _coverAlert.activeSelf; }
		set { SwitchAlert( _coverAlert, _coverAlertAnim, value ); }
	}

	bool sniperAlertEnabled {
		get { return _sniperAlert.activeSelf; }
		set { SwitchAlert( _sniperAlert, _sniperAlertAnim, value ); }
	}

	void SwitchAlert( GameObject alert, UIAnimation alertAnim, bool toggle )
	{
		// The warning sound plays only on a hidden-to-shown change, so repeated refreshes of a
		// visible alert stay silent.
		bool stateChanged = alert.activeSelf != toggle;
		alert.SetActive( toggle );
		if ( toggle )
		{
			alertAnim.Play();
			
			if(stateChanged && _alertSoundEffect != null)
			{
				_alertSoundEffect.Play();
			}
		}
		else
			alertAnim.Stop();
		UpdateAlertsLayout();
	}

	void UpdateAlertsLayout()
	{
		// With all three on: grenade -400, cover 0, sniper 400. With two: grenade and sniper at
		// -200 and 200, grenade and cover at 200 and -200, cover and sniper at -200 and 200. A
		// lone alert sits at 0.
		int cnt = (grenadeAlertEnabled ? 1 : 0) + (sniperAlertEnabled ? 1 : 0) + (coverAlertEnabled ? 1 : 0);
		bool sep = grenadeAlertEnabled && sniperAlertEnabled && coverAlertEnabled;
		_grenadeAlert.transform.SetLocalX( sep ? -400 : cnt > 1 ? ( sniperAlertEnabled ? -200 : 200 ) : 0 );
		_coverAlert.transform.SetLocalX( sep ? 0 : cnt > 1 ? -200 : 0 );
		_sniperAlert.transform.SetLocalX( sep ? 400 : cnt > 1 ? 200 : 0 );
	}

	void UpdateGrenadeAlert()
	{
		// Keeps the grenading timer with the least time left, or null when the hive lists none,
		// which hides the alert; the kept timer also sets the pulse speed in Update.
		var dict = Scene.Hive.grenading;
		_grenadeTimer = null;
		foreach ( var pair in dict )
		{
			if ( _grenadeTimer == null || pair.Value.LeftTime() < _grenadeTimer.LeftTime() )
				_grenadeTimer = pair.Value;
		}

		grenadeAlertEnabled = _grenadeTimer != null && !_hudPointShooting.IsActive();
	}

	void UpdateCoverAlert( Character character )
	{
		// Only a player in a fully broken cover shows the alert; any other character, no cover or
		// active point shooting hides it.
		if ( character != null && character is Player )
		{
			Cover cover = ( character as Player ).GetCover();
			if ( cover != null )
				 coverAlertEnabled = cover.IsFullyBroken() && !_hudPointShooting.IsActive();
			else
				coverAlertEnabled = false;
		}
		else
			coverAlertEnabled = false;
	}

	void UpdateSniperAlert()
	{
		// Finds the threat whose timer ends soonest, keeping both the timer and the attacker.
		Character curSniper = null;
		var dict = Scene.Hive.snipering;
		_sniperTimer = null;
		foreach ( var pair in dict )
		{
			if ( _sniperTimer == null || pair.Value.LeftTime() < _sniperTimer.LeftTime() )
			{
				_sniperTimer = pair.Value;
				curSniper = pair.Key;
			}
		}

		// The label is rewritten only when the soonest attacker changes. A cannon-firing Chicken
		// or any Drone reads cannon, another Chicken or a rocket-firing Bot reads rockets, and
		// anything else reads sniper.
		if ( _lastSniper != curSniper )
		{
			if ( curSniper is Chicken )
			{
				Chicken chicken = curSniper as Chicken;
				if ( chicken.IsShootingCannon() )
					_sniperAlertLabel.text = Zenmetor.Localization.Strings.GetString( "CANNON\nDETECTED" );
				else
					_sniperAlertLabel.text = Zenmetor.Localization.Strings.GetString( "ROCKETS\nDETECTED" );
			}
			else if ( curSniper is Drone )
			{
				_sniperAlertLabel.text = Zenmetor.Localization.Strings.GetString( "CANNON\nDETECTED" );
			}
			else if ( curSniper is Bot && ( curSniper as Bot ).IsShootingRocket() )
			{
				_sniperAlertLabel.text = Zenmetor.Localization.Strings.GetString( "ROCKETS\nDETECTED" );
			}
			else
				_sniperAlertLabel.text = Zenmetor.Localization.Strings.GetString( "SNIPER\nDETECTED" );
			
			_lastSniper = curSniper;
		}

		sniperAlertEnabled = _sniperTimer != null && !_hudPointShooting.IsActive();
	}

	/// <summary>
	/// Hooked to point shooting toggling, so alerts hide when it starts and return when it ends.
	/// </summary>
	void UpdateAllAlerts()
	{
		UpdateSniperAlert();
		UpdateGrenadeAlert();
		UpdateCoverAlert( Scene.Player );
	}

	void Update()
	{
		// Pulse duration goes from 1.0 with two or more seconds left down to 0.05 at zero; with 1
		// second left the lerp factor is 0.5, giving 0.525.
		if ( sniperAlertEnabled && _sniperTimer != null )
			_sniperAlertAnim.duration = Mathf.Lerp( 1.0f, 0.05f, 1.0f - Mathf.Clamp01(_sniperTimer.LeftTime() / 2.0f) );
		if ( grenadeAlertEnabled && _grenadeTimer != null )
			_grenadeAlertAnim.duration = Mathf.Lerp( 1.0f, 0.05f, 1.0f - Mathf.Clamp01(_grenadeTimer.LeftTime() / 2.0f) );
	}

	void OnPlayerDamage( Character c, DamageInfo info )
	{
		if ( info.source != null )
		{
			// Explosions from a Chicken advise avoiding rockets and other explosions advise
			// avoiding grenades; a sniper Bot adds its own message.
			if ( info is ExplosionInfo )
			{
				if ( info.source is Chicken )
					_hudInfo.ShowAlertMessage( Strings.GetString( "AVOID ROCKETS" ) );
				else
					_hudInfo.ShowAlertMessage( Strings.GetString( "AVOID GRENADES" ) );
			}

			if ( info.source is Bot && ( info.source as Bot ).IsSniper() )
				_hudInfo.ShowAlertMessage( Strings.GetString( "AVOID SNIPER FIRE" ) );

			// Viewport coordinates run from 0 to 1 across the screen, so only off-screen sources
			// light an edge. Left and right are checked before top and bottom, and on-screen
			// sources light none.
			Vector3 rel2d = Scene.MainCamera.WorldToViewportPoint( info.source.transform.position );
			if ( rel2d.x < 0 )
				_damageIndicatorLeftAnim.Play();
			else if ( rel2d.x > 1 )
				_damageIndicatorRightAnim.Play();
			else if ( rel2d.y > 1 )
				_damageIndicatorTopAnim.Play();
			else if ( rel2d.y < 0 )
				_damageIndicatorBottomAnim.Play();
		}
	}

	/// <summary>
	/// Subscribes to the hive and to Scene.Player, then syncs all alerts to the current state.
	/// </summary>
	protected override void OnPlayerRegistered()
	{
		if ( _player != null )
			_player.onDamage += OnPlayerDamage;

		Scene.Hive.onGrenadingChanged += UpdateGrenadeAlert;
		Scene.Hive.onSniperingChanged += UpdateSniperAlert;
		Scene.Player.onCoverStateChange += UpdateCoverAlert;
		Scene.Player.onCurrentCoverDestroyed += UpdateCoverAlert;
		UpdateGrenadeAlert();
		UpdateSniperAlert();
		UpdateCoverAlert( Scene.Player );
	}

	protected override void OnPlayerUnregistered()
	{
		if ( _player != null )
			_player.onDamage -= OnPlayerDamage;
		// Scene events are detached only while the scene still exists.
		if ( Scene.Exists() )
		{
			Scene.Hive.onGrenadingChanged -= UpdateGrenadeAlert;
			Scene.Hive.onSniperingChanged -= UpdateSniperAlert;
			Scene.Player.onCoverStateChange -= UpdateCoverAlert;
			Scene.Player.onCurrentCoverDestroyed -= UpdateCoverAlert;
		}
	}
}
