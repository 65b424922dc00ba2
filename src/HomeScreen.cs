/*
 * Builds and runs the game's home menu. Awake wires the shop, missions and robocop buttons, then
 * clones the get-more-games button into gifting and sign-in buttons whose icons come from a
 * shared, lazily loaded Android atlas. Update shows at most one queued popup per frame while no
 * popup is open, and counts down an idle timer that slides the menu away to show the full robocop
 * view. OnActivate captures the base positions that ShowFullRobocop and HideFullRobocop animate
 * away from and back to. Play Game Services events keep the static sign-in button's icon in step
 * with the connection state.
 */
using System;
using System.Text;
using static AAds;
using UnityEngine;
using Zenmetor.Localization;
using static AJavaTools;
using Zenmetor.Plugins.ASocial;
using Zenmetor.Plugins.AAds;
using Zenmetor.Plugins.AInAppPurchase;

/// <summary>
/// Home menu window; opened through NUIWindow and driven by the OnActivate, OnLayout and
/// OnDeactivate overrides.
/// </summary>
public class HomeScreen : BaseHomeScreen
{
	const float	buttonsSideOffset = 210;					// from buttons to edge of screen

	UISimpleButton _weaponsButton;
	UISimpleButton _consumablesButton;
	UISimpleButton _socialButton;
	MissionArrowsButton _missionsButton;
	
	UISimpleButton _settingsButton;
	UISimpleButton _leaderboardsButton;
	UISimpleButton _getMoreGamesButton;
	UISimpleButton _giftingButton;
	/// <summary>
	/// Static so that SignInSetActive can reach it without an instance; each Awake overwrites it
	/// with a newly cloned button.
	/// </summary>
	static UISimpleButton _signInButton;

	/// <summary>
	/// Backing field for AndroidAtlas; shared by every HomeScreen and kept alive across scene
	/// loads.
	/// </summary>
	static GameObject atlas;
	GameObject _leaderboardSprite;
	GameObject _acheivementSprite;

	UISimpleButton _robocopButton;
	UISimpleButton _robocopFullButton;

	HomeBottomMenu _bottomMenu;

	HomeWeaponItemPlate _weaponPlate;
	HomeSuitItemPlate _suitPlate;
	HomeSaleItemPlate _salePlate;

	/// <summary>
	/// Holds the move animations of the current full-robocop show or hide; it is cleared before
	/// each new set is added.
	/// </summary>
	UIAnimationList _anims = new UIAnimationList( 16 );

	/// <summary>
	/// Limits the rate-me prompt to one try per activation; OnDeactivate resets it.
	/// </summary>
	bool _isRateMePrompted;

	/// <summary>
	/// Rest positions of the groups that ShowFullRobocop shifts and HideFullRobocop restores. Left,
	/// right and buttons are read in Awake; the others in OnActivate.
	/// </summary>
	Vector2 _basePosLeft;
	Vector2 _basePosRight;
	Vector2 _basePosDownOverlay;
	Vector2	_basePosDownButtons;
	Vector2 _basePosHomeOverlay;
	Vector2 _basePosBackButton;

	Transform _buttonsTransform;
	Transform _leftObjectsTransform;
	Transform _rightObjectsTransform;						// Contains cam/logo/arrows/billboard etc

	/// <summary>
	/// Idle seconds left before Update opens the full robocop view; refilled from the robocop
	/// view's TimeBeforeHideAll.
	/// </summary>
	float _timeLeft;

	/// <summary>
	/// Kept so that HideFullRobocop can stop the back-button slide before snapping that button back
	/// to its base position.
	/// </summary>
	UIAnimationMoveAbsolute _backButtonAnimation;
	
	public static HomeScreen Open()
	{
		return NUIWindow.Open<HomeScreen>();
	}
	
	void Awake()
	{
		GetComponent(ref _weaponsButton, "Buttons/WeaponsButton");
		GetComponent(ref _consumablesButton, "Buttons/ConsumablesButton");
		GetComponent(ref _socialButton, "Buttons/SocialButton");
		GetComponent(ref _missionsButton, "Buttons/MissionsButton");
		GetComponent(ref _robocopButton, "Right/Objects/RobocopButton");
		GetComponent(ref _robocopFullButton, "RobocopFullButton");
		GetComponent(ref _weaponPlate, "Right/Objects/WeaponShopItemPlate");
		GetComponent(ref _suitPlate, "Right/Objects/SuitItemPlate");
		GetComponent(ref _salePlate, "Right/Objects/SaleItemPlate");

		_weaponsButton.onClick += () => { Singleton.nui.OpenShopScreenWeapons(); };
		_consumablesButton.onClick += () => { Singleton.nui.OpenShopScreenItems(); };
		// The Facebook login runs only when Util.DoRarelyReal passes for the "fb_antispam" key, so
		// repeated taps don't each start a login.
		_socialButton.onClick += () => { if( Util.DoRarelyReal( this, "fb_antispam", 1.5f ) ){ FacebookManager.Login(); } };
		_missionsButton.onClick += () => { Singleton.nui.OpenMissionsScreen(); };

		if( HomeRobocopView.enabledFullRobocop )
		{
			// Taps open the full view only after the tutorial has reached the "CompleteTutorial"
			// state.
			_robocopButton.onClick += () => { if( Singleton.tutorial.state.name == "CompleteTutorial" ){ ShowFullRobocop(); } };
			
			// Stretches the full-screen button's box collider to the screen size so that a tap
			// anywhere lands on it.
			if( _robocopFullButton.collider as BoxCollider != null )
			{
				(_robocopFullButton.collider as BoxCollider).size = new Vector3( UIUtil.ScreenWidth(), UIUtil.ScreenHeight(), 0 );
			}
			
			_robocopButton.gameObject.SetActive( true );
			_robocopFullButton.gameObject.SetActive( false );
		}
		else
		{
			_robocopButton.gameObject.SetActive( false );
			_robocopFullButton.gameObject.SetActive( false );
		}

		GetComponent( ref _settingsButton, "Left/Objects/SettingsButton");
		GetComponent( ref _leaderboardsButton, "Left/Objects/LeaderboardsButton");
		GetComponent( ref _getMoreGamesButton, "Left/Objects/GetMoreGamesButton");
		
		_settingsButton.onClick += () => { Singleton.nui.ShowPausePopup(); };

		if( _leaderboardsButton )
		{
			_leaderboardsButton.onClick += () => { Singleton.gameCenter.ShowAchievements(); };
		}
		if( _getMoreGamesButton )
		{
			_getMoreGamesButton.onClick += () => { App.Instance.GetMoreGames(); };
		}

		GetComponent( ref _leftObjectsTransform, "Left/Objects" );
		GetComponent( ref _rightObjectsTransform, "Right/Objects" );
		GetComponent( ref _buttonsTransform, "Buttons" );
		
		_basePosLeft = _leftObjectsTransform.localPosition;
		_basePosRight = _rightObjectsTransform.localPosition;
		_basePosDownButtons = _buttonsTransform.localPosition;

		// Starts the idle countdown; Update refills it whenever its conditions stop holding.
		_timeLeft = Home.instance.robocopView.TimeBeforeHideAll;

		if( !Properties.IsBuildTStore() && Advertising.GetMoreGamesSupported )
		{
			UISimpleButton _GetMoreGames = _getMoreGamesButton.gameObject.GetComponent<UISimpleButton>();
			_getMoreGamesButton.gameObject.SetActive( true );
			AlignWithButton( ref _getMoreGamesButton, _settingsButton );
			
			// Assignment, not +=, so this platform-specific handler replaces the one added above
			// for this button.
			_GetMoreGames.onClick = () =>
			{
				if( Properties.IsBuildGoogle() == true )
				{
					PlayHaven.Show( "GetMoreGames" );
					Advertising.LaunchGetMoreGames();
				}
				else if( Properties.IsBuildAmazon() )
				{
					Application.OpenURL( Internet.GetMoreGamesURL() );
				}
				else
				{				
					Advertising.LaunchGetMoreGames();
				}
			};
		}
		
		if( Gifting.Supported )
		{
			// The clone starts with an empty click handler; the real handler is set below once the
			// clone is placed.
			_giftingButton = CreateButton( () => {} ).GetComponent<UISimpleButton>();
			_giftingButton.gameObject.SetActive( true );
			
			_giftingButton.gameObject.name = "GiftingButton";
			// Instantiate leaves the clone at the scene root, so it is reparented beside the
			// settings button before it is aligned with it.
			AssignParent( ref _giftingButton, _settingsButton.transform.parent );
			AlignWithButton( ref _giftingButton, _settingsButton );

			// The icon must use the Android atlas before ChangeButtonSprite runs, because sprite
			// indices are looked up in that atlas's spriteList.
			Util.FindChild(_giftingButton.gameObject, "Icon").GetComponent<UISprite>().atlas = AndroidAtlas.GetComponent<UIAtlas>();
			UISimpleButton _GiftingButton = _giftingButton.gameObject.GetComponent<UISimpleButton>();
			
			_GiftingButton.onClick = () =>
			{
				Gifting.Launch();
			};
			ChangeButtonSprite(ref _giftingButton, 0);
			Util.SetScale( _giftingButton.transform, 1, 1, 1 );
		}
		     // The sign-in button is created on every platform; only its press visuals and its
		     // starting icon depend on the build.
		     _signInButton = CreateButton( () => {} ).GetComponent<UISimpleButton>();
		     _signInButton.gameObject.SetActive( true );
			
			_signInButton.gameObject.name = "SocialSignInButton";
			AssignParent( ref _signInButton, _settingsButton.transform.parent );
			AlignWithButton( ref _signInButton, _settingsButton );
			Util.FindChild(_signInButton.gameObject, "Icon").GetComponent<UISprite>().atlas = AndroidAtlas.GetComponent<UIAtlas>();
	     
		if( PlayGameServicesHelper.isPGSSupported )
		{
			// Pressed and released icons follow the sign-in state read at the moment of the press:
			// signed in uses 3 then 2, signed out uses 5 then 4.
			ButtonPressLogic(_signInButton, () => {
				if (Zenmetor.Plugins.ASocial.PlayGameServices.IsSignedIn) {
					ChangeButtonSprite(ref _signInButton, 3);
				} else {
					ChangeButtonSprite(ref _signInButton, 5);
				}
			}, () => {
				if (Zenmetor.Plugins.ASocial.PlayGameServices.IsSignedIn) {
					ChangeButtonSprite(ref _signInButton, 2);
				} else {
					ChangeButtonSprite(ref _signInButton, 4);
				}
			});
		}
		
		if(Properties.IsBuildAmazon())
		{
			// ButtonPressLogic replaces onPress, so on Amazon builds these handlers (6 pressed, 7
			// released) take the place of any set above.
			ButtonPressLogic(_signInButton, () => {
				ChangeButtonSprite(ref _signInButton, 6);
			}, () => {
				ChangeButtonSprite(ref _signInButton, 7);
			});
			ChangeButtonSprite(ref _signInButton, 7);
		}
		
		// When signed out, a tap starts the login. When signed in, it opens a popup with
		// achievements and leaderboards buttons.
		ButtonClickLogic(_signInButton, () => {
			if(!PlayGameServicesHelper.isSignedIn)
			{
				Singleton.gameCenter.Login();
			}
			else
			{
				InfoPopup popup = InfoPopup.Open();
				popup.gameObject.name = "Sign In Android";
				popup.CenterButtons();
				popup.SetTitleActive(false);
				popup.gameObject.name = "SocialPopUp";
				UIMainButton AchieveButton = popup.AddButton(Strings.GetString("IDS_ACHIEVEMENTS_ANDROID"),UIMainButton.Style.Normal,() => {
					PlayGameServicesHelper.ShowAchievements();
				}, false, 0, true);
				UIMainButton LeaderButton = popup.AddButton(Strings.GetString("IDS_LEADERBOARDS_ANDROID"),UIMainButton.Style.Normal, () => {
				    PlayGameServicesHelper.ShowLeaderboards();
				}, false, 0, true);
				popup.SetHeight(500);
				
				//Create Acheive Sprite
				_acheivementSprite = new GameObject("AcheivementSprite");
				UISprite AcheiveSprite = _acheivementSprite.AddComponent<UISprite>();
				AcheiveSprite.atlas = AndroidAtlas.GetComponent<UIAtlas>();
				AcheiveSprite.depth = 4;
				AcheiveSprite.spriteName = AndroidAtlas.GetComponent<UIAtlas>().spriteList[8].name;
				_acheivementSprite.transform.parent = AchieveButton.transform.parent;
				_acheivementSprite.transform.position = AchieveButton.transform.position;
				Util.SetScale(_acheivementSprite.transform,125,125,1);
				Util.SetLocalX(_acheivementSprite.transform, -410);
				
				//Create Leader Sprite
				_leaderboardSprite = new GameObject("LeaderBoardSprite");
				UISprite LeaderSprite = _leaderboardSprite.AddComponent<UISprite>();
				LeaderSprite.atlas =  AndroidAtlas.GetComponent<UIAtlas>();
				LeaderSprite.depth = 4;
				LeaderSprite.spriteName = AndroidAtlas.GetComponent<UIAtlas>().spriteList[9].name;
				_leaderboardSprite.transform.parent = LeaderButton.transform.parent;
				_leaderboardSprite.transform.position = LeaderButton.transform.position;
				Util.SetScale(_leaderboardSprite.transform,125,125,1);
				Util.SetLocalX(_leaderboardSprite.transform, -410);
			}
		});
		
		// These handlers swap the sign-in icon when the Play Game Services connection changes; see
		// the handlers near the end of the class.
		PlayGameServices.onConnectedToPGSHandler += onConnectedToPGSHandler;
		PlayGameServices.onConnectionToPGSFailed += onConnectionToPGSFailed;
		PlayGameServices.onDisconnectedFromPGSHandler += onDisconnectedFromPGSHandler;
		
		// Starting icon: 7 on Amazon, 4 (signed out, released) where Play Game Services is
		// supported; otherwise the cloned icon stays.
		if(Properties.IsBuildAmazon())
		{
			ChangeButtonSprite(ref _signInButton, 7);
		}
		else if (PlayGameServicesHelper.isPGSSupported)
		{
			ChangeButtonSprite(ref _signInButton, 4);
		}	
		// Stacks the sign-in, settings and gifting buttons 175 apart; when all three are active
		// they land at y 0, 175 and 350.
		DisplaceVertically(175,175, new UISimpleButton[3]{_signInButton,_settingsButton,_giftingButton});
		_leaderboardsButton.gameObject.SetActive(false);
		_getMoreGamesButton.gameObject.SetActive(false);
		// Runs the press handler once with true, so the icon starts on whichever sprite that
		// handler picks.
		ButtonPress(_signInButton);
		Util.SetScale(_signInButton.transform,1,1,1);
	}
	
	void Start()
	{
		// Queries owned in-app purchases each time the screen starts.
		AInAppPurchase.QueryOwnedItems();
		UIUtil.SetMaterial( _weaponsButton.textLabel, Singleton.nui.effectsManager.fontDistortion );
		UIUtil.SetMaterial( _consumablesButton.textLabel, Singleton.nui.effectsManager.fontDistortion );
		UIUtil.SetMaterial( _socialButton.textLabel, Singleton.nui.effectsManager.fontDistortion );
		UIUtil.SetMaterial( _missionsButton.textLabel, Singleton.nui.effectsManager.fontDistortion );
		// Disabled here and again in OnActivate, so the social button stays disabled after every
		// reactivation.
		_socialButton.isDisabled = true;
	}

	void Update()
	{
		int	numActivePopups = Singleton.nui.GetActivePopupsCount();
		
		// Popups are raised one at a time and only when none is open, in priority order: the
		// story-failure notice, then the rate-me prompt, then level-up.
		if( numActivePopups == 0 )
		{
			MissionData lastMission = Singleton.game.lastMission;

			if( !Singleton.game.storyFailPopupWasShown && lastMission != null && lastMission.IsStory() && Mission.IsFailure( Singleton.game.lastMissionResult ) )
			{
				TutorialInfoPopup.Open().Init( Strings.GetString( "Test failed!" ), Strings.GetString( "Try to upgrade your weapons and suit to complete test easily." ), Strings.GetString( "Ok" ), Tutorial.Speakers.Kim );
				
				Singleton.game.storyFailPopupWasShown = true;
			}
			else if( !_isRateMePrompted && !Tutorial.IsRunning() )
			{
				_isRateMePrompted = true;
				
				PromptRateMe();
			}
			else if( Singleton.playerInfo.stats.levelUpState > 0 )
			{
				LevelUpPopup.Open();
			}
		}

		if( HomeRobocopView.enabledFullRobocop )
		{
			// The countdown runs only while the small robocop button is showing, the tutorial is
			// complete and no popup is open. Otherwise the timer is refilled, so any interruption
			// restarts the full wait.
			if( _robocopButton.gameObject.activeSelf && Singleton.tutorial.state.name == "CompleteTutorial" && Singleton.nui.GetActivePopupsCount() == 0 )
			{
				_timeLeft -= Time.deltaTime;
				
				if( _timeLeft <= 0 )
				{
					// ShowFullRobocop hides _robocopButton, so on later frames the else branch
					// refills the timer instead of opening the view again.
					ShowFullRobocop();
				}
			}
			else
			{
				_timeLeft = Home.instance.robocopView.TimeBeforeHideAll;
			}
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		
		// atlas was created through AndroidAtlas during Awake's sign-in setup, which this call
		// relies on.
		atlas.SetActive( true );
		
		_bottomMenu = AttachElement<HomeBottomMenu> (cachedTransform);
		// The bottom menu is attached per activation and pinned to the bottom edge; for an
		// 800-high screen it sits at y -400.
		Util.SetLocal( _bottomMenu.cachedTransform, 0, -UIUtil.ScreenHeight() / 2, 0 );
		_bottomMenu.PlayAppear( false );

		_basePosDownOverlay = new Vector2( 0, -UIUtil.ScreenHeight() / 2 );
		// Captured here, not in Awake, because the overlay and bottom menu positions that
		// ShowFullRobocop shifts are only settled on activation.
		_basePosHomeOverlay = _homeOverlay.transform.localPosition;
		_basePosBackButton = _homeOverlay.backButtonTransform.localPosition;
		
		SetBackButtonAction( null );
		
		_homeOverlay.ShowBlackSuitInfo( true );
		Home.instance.SwitchView( Home.Views.Robocop );

		Home.instance.robocopView.robocopCamera.Toggle( true );
		
		_salePlate.Init();
		
		PlayAppearAnimation();
		_socialButton.isDisabled = true;
		
		if( Singleton.quality.canSetMaxAntiAliasingOnMenu )
		{
			// Raises anti-aliasing to 8 samples for the menu only when the quality settings allow
			// it.
			QualitySettings.antiAliasing = 8;
		}
		
		// Refills the idle countdown so that each activation waits the full time before showing
		// the full robocop view.
		_timeLeft = Home.instance.robocopView.TimeBeforeHideAll;
	}

	protected override void OnDeactivate()
	{
		// Lets the next activation try the rate-me prompt again, and hides the shared atlas while
		// the screen is inactive.
		_isRateMePrompted = false;
		atlas.SetActive ( false );
		base.OnDeactivate();
	}

	void PlayAppearAnimation()
	{
		// Side buttons slide in from 500 to the left over 1.2 seconds, and the item plates follow
		// with delays of 0.3, 0.6 and 0.9 seconds.
		Util.GetOrAddComponent<UIAnimationMoveHere>(_settingsButton.gameObject).Setup(-500, 0, 0, 1.2f, Interpolators.EasingType.QuinticOut).Play();
		Util.GetOrAddComponent<UIAnimationMoveHere>(_leaderboardsButton.gameObject).Setup(-500, 0, 0, 1.2f, Interpolators.EasingType.QuinticOut).Play();
		
		if( _getMoreGamesButton )
		{
			Util.GetOrAddComponent<UIAnimationMoveHere>(_getMoreGamesButton.gameObject).Setup(-500, 0, 0, 1.2f, Interpolators.EasingType.QuinticOut).Play();
		}
		
		if( _giftingButton )
		{
			Util.GetOrAddComponent<UIAnimationMoveHere>(_giftingButton.gameObject).Setup(-500, 0, 0, 1.2f, Interpolators.EasingType.QuinticOut).Play();
		}
		
		if( _signInButton )
		{
			Util.GetOrAddComponent<UIAnimationMoveHere>(_signInButton.gameObject).Setup(-500, 0, 0, 1.2f, Interpolators.EasingType.QuinticOut).Play();
		}
		
		_weaponPlate.PlayAppearAnimation( 0.3f );
		_suitPlate.PlayAppearAnimation( 0.6f );
		_salePlate.PlayAppearAnimation( 0.9f );
	}
	
	protected override void OnLayout()
	{
		float halfScreenWidth = UIUtil.ScreenWidth() * 0.5f;
		
		// Places the three visible buttons symmetrically. For a width of 1280, buttonsLeft is -640
		// + 210 = -430, so weapons sits at -430, consumables at 0 and missions at 430.
		float buttonsLeft = -halfScreenWidth + buttonsSideOffset;
		
		Util.SetLocalX( _weaponsButton.transform, buttonsLeft );
		Util.SetLocalX( _consumablesButton.transform, 0 );
		// Moving the social button far off-screen hides it without deactivating its GameObject.
		Util.SetLocalX( _socialButton.transform, -1000000 );								// Hide social
		Util.SetLocalX( _missionsButton.transform, -buttonsLeft );
	}

	/// <summary>
	/// Shows the rate-me prompt based on saved global statistics. It stops early when the singleton
	/// is missing, on TStore builds, or once the player has accepted.
	/// </summary>
	void PromptRateMe()
	{
		if( !Singleton.Exists() )
		{
			return;
		}

		if (AJavaTools.Properties.IsBuildTStore()) {
			return;
		}
		
		GlobalStatistics gs = Singleton.playerInfo.statistics.globalStatistics;
		
		if( gs.numRateMeAcceptances > 0 )
		{
			return;
		}
		
		int num = 0;
		
		// num stays 0 when no "story" entry exists, since TryGetValue writes the default on a
		// miss.
		gs.missionsCompletedByClass.TryGetValue( "story", out num );
			
		// Under this condition, the first prompt (numRateMePrompts 0) shows whatever num is; the
		// second needs at least 5 story completions; from the third on, it never shows.
		if( ( num >= 2 && gs.numRateMePrompts == 0 ) ||
			( num >= 5 && gs.numRateMePrompts == 1 ) ||
			( gs.numRateMePrompts == 0 ) )
		{
			string msg =  Strings.GetString( "IF YOU ENJOY PLAYING [ffff00]ROBOCOP[-], PLEASE RATE US." );
			
			TutorialInfoPopup	popup = TutorialInfoPopup.Open();
			
			popup.Init( Strings.GetString( "ENJOYING THE GAME?" ), msg, Strings.GetString( "RATE\nNOW" ), Strings.GetString( "LATER" ),
				UIMainButton.Style.Positive, UIMainButton.Style.Negative, Tutorial.Speakers.Kim, OnRateMeAccepted, () => {} );
			
			// The count rises and is saved as soon as the popup opens, so choosing LATER still
			// uses up a prompt.
			gs.numRateMePrompts++;
			
			Singleton.playerInfo.Save();
		}
	}
	
	/// <summary>
	/// Records the acceptance, which stops every later PromptRateMe, then opens the store listing.
	/// </summary>
	void OnRateMeAccepted()
	{
		Singleton.playerInfo.statistics.globalStatistics.numRateMeAcceptances++;
		Singleton.playerInfo.Save();
		
		Application.OpenURL( "market://details?id=com.zenmetor.robocop" );
	}

	/// <summary>
	/// Returns the weapon plate background's rectangle in viewport units as (left, bottom, right,
	/// top), or all zeros when there is no background.
	/// </summary>
	public Vector4 GetWeaponPlateWindow()
	{
		Vector4	window = new Vector4( 0, 0, 0, 0 );
		
		if( _weaponPlate.back != null )
		{
			Vector3 pos = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint( _weaponPlate.back.transform.position );
			
			window.x = pos.x;
			// The sprite's local scale is treated as its pixel size. With pos (0.2, 0.7), scale
			// (300, 200) and a 1280x800 screen, the result is y 0.45, z about 0.434 and w 0.7.
			window.y = pos.y - _weaponPlate.back.transform.localScale.y / UIUtil.ScreenHeight();
			window.z = window.x + _weaponPlate.back.transform.localScale.x / UIUtil.ScreenWidth();
			window.w = pos.y;
		}
		
		return window;
	}
	
	/// <summary>
	/// Expose the plate buttons and main menu buttons read-only to other code.
	/// </summary>
	public UIMainButton suitUpgradeButton
	{
		get { return _suitPlate.button1; }
	}

	public UIMainButton weaponUpgradeButton
	{
		get { return _weaponPlate.button1; }
	}
	
	public UIMainButton weaponSwapButton
	{
		get { return _weaponPlate.button2; }
	}
	
	public UISimpleButton weaponsButton
	{
		get { return _weaponsButton; }
	}
	
	public UISimpleButton consumablesButton
	{
		get { return _consumablesButton; }
	}
	
	public UISimpleButton socialButton
	{
		get { return _socialButton; }
	}
	
	public MissionArrowsButton missionsButton
	{
		get { return _missionsButton; }
	}
	
	/// <summary>
	/// Clones the get-more-games button, so it must run after Awake has found _getMoreGamesButton.
	/// The clone keeps that button's layout and its "Icon" child.
	/// </summary>
	GameObject CreateButton( Action onClick )
	{
		GameObject go = (GameObject)Instantiate( _getMoreGamesButton.gameObject );
		UISimpleButton button = go.GetComponent<UISimpleButton>();
		
		button.onClick = onClick;
		
		return go;
	}

	/// <summary>
	/// Same as CreateButton, but clones any given button.
	/// </summary>
	public static GameObject CopyButton( Action onClick, UISimpleButton SimpleButton )
	{
		GameObject go = (GameObject)Instantiate( SimpleButton.gameObject );
		UISimpleButton button = go.GetComponent<UISimpleButton>();
		
		button.onClick = onClick;
		
		return go;
	}
	
	public static void AssignParent( ref UISimpleButton child, Transform Parent )
	{
		Util.SetParent( child.transform , Parent );
	}
	
	/// <summary>
	/// Copies only the local position, so both buttons should share a parent, as AssignParent
	/// arranges in Awake.
	/// </summary>
	public static void AlignWithButton( ref UISimpleButton Button, UISimpleButton ButtonTwo )
	{
		Button.transform.localPosition = ButtonTwo.transform.localPosition;
	}
	
	public static void DisplaceVertically( ref UISimpleButton Button, float Displacement )
	{
		// Reads the world position but writes it back as a local position.
		Vector3 Pos = Button.transform.position;
		Pos.y += Displacement;
		Button.transform.localPosition = Pos;
	}
	
	/// <summary>
	/// Sets y for each active button from its index minus the inactive ones before it, so gaps
	/// close up. With spacing and offset both 175 and an inactive first entry, the second button
	/// lands at 175*(1-1-1)+175 = 0. Null or inactive entries are left untouched.
	/// </summary>
	public static void DisplaceVertically( float Spacing, float Displacement, params UISimpleButton[] Buttons)
	{
		int locationSwap = 0;
		for (int i = 0; i < Buttons.Length; i++)
		{
			if(Buttons[i] != null && Buttons[i].gameObject.activeSelf)
			{
				Vector3 Pos = Buttons[i].transform.localPosition;
				Pos.y = (Spacing*(i-locationSwap-1)) + Displacement;
				Buttons[i].transform.localPosition = Pos;
			}
			else
			{
				locationSwap++;
			}
		}
	}
	
	/// <summary>
	/// Loads the atlas prefab from Resources on first access, instantiates it once and keeps it
	/// through scene loads. Later reads return the same instance until it is destroyed.
	/// </summary>
	public static GameObject AndroidAtlas   {
		get {if (atlas == null){
				atlas = (GameObject)(Instantiate(Resources.Load("AndroidAtlas/AndroidAtlas", typeof (GameObject))));
				DontDestroyOnLoad(atlas);
			}
			
			return atlas;
		}
		private set {}
	}
	
	/// <summary>
	/// Replaces the button's onPress, so only the most recent pressed/released pair for a button
	/// stays in effect.
	/// </summary>
	public static void ButtonPressLogic(UISimpleButton Button, Action Pressed, Action Released)
	{
		UISimpleButton Back = Button.GetComponent<UISimpleButton>();
		Back.onPress = delegate (bool pressed) {
			if (pressed) {
				Pressed();
			} else {
				Released();
			}
		};
	}
	
	/// <summary>
	/// Simulates a press; nothing happens if no onPress handler is set.
	/// </summary>
	public static void ButtonPress(UISimpleButton Button)
	{
		UISimpleButton Back = Button.GetComponent<UISimpleButton>();
		if(Back.onPress != null)
		{
			Back.onPress(true);
		}
	}
	
	/// <summary>
	/// Replaces the button's onClick, dropping any earlier handlers.
	/// </summary>
	public static void ButtonClickLogic(UISimpleButton Button, Action OnClick)
	{
		UISimpleButton Back = Button.GetComponent<UISimpleButton>();
		Back.onClick = OnClick;
	}
	
	/// <summary>
	/// Swaps the child sprite's name for the entry at SpriteIndex in that sprite's own atlas
	/// spriteList; the index must be within that list.
	/// </summary>
	public static void ChangeButtonSprite(ref UISimpleButton Button, int SpriteIndex, string ChildName = "Icon") 
	{
		if(Util.FindChild(Button.gameObject, ChildName).GetComponent<UISprite>() != null)
		{
			Util.FindChild(Button.gameObject, ChildName).GetComponent<UISprite>().spriteName = 
				Util.FindChild(Button.gameObject, ChildName).GetComponent<UISprite>().atlas.spriteList[SpriteIndex].name;
		}
	}
	
	/// <summary>
	/// The disconnect and failure events both show icon 4 and a successful connection shows icon 2,
	/// the same released sprites the PGS press handler uses.
	/// </summary>
	public void onDisconnectedFromPGSHandler(object sender, EventArgs args) {
		ChangeButtonSprite(ref _signInButton, 4);
	}
	
	public void onConnectionToPGSFailed(object sender, EventArgs args) {
		ChangeButtonSprite(ref _signInButton, 4);
	}
	
	public void onConnectedToPGSHandler(object sender, EventArgs args) {
		ChangeButtonSprite(ref _signInButton, 2);
	}
	
	/// <summary>
	/// Shows or hides the shared sign-in button; does nothing until some Awake has created it.
	/// </summary>
	public static void SignInSetActive(bool OnOff) {
        if (_signInButton) {
			_signInButton.gameObject.SetActive(OnOff);			
		}
	}
	
	// Full Robocop
	
	public void HideFullRobocop()
	{
		// Undoes ShowFullRobocop: each group moves over one second from where it is now back to
		// its base position.
		_anims.Clear();
		
		HomeRobocopView	robocopView = Home.instance.robocopView;
		
		_anims.Add( _leftObjectsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup( _leftObjectsTransform.localPosition, _basePosLeft, 0, 1, Interpolators.EasingType.Linear ) );
		_anims.Add( _rightObjectsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup( _rightObjectsTransform.localPosition, _basePosRight, 0, 1, Interpolators.EasingType.Linear ) );
		_anims.Add( _buttonsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup( _buttonsTransform.localPosition, _basePosDownButtons, 0, 1, Interpolators.EasingType.Linear ) );
		_anims.Add( _bottomMenu.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup( _bottomMenu.transform.localPosition, _basePosDownOverlay, 0, 1, Interpolators.EasingType.Linear ) );
		_anims.Add( _homeOverlay.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup( _homeOverlay.transform.localPosition, _basePosHomeOverlay, 0, 1, Interpolators.EasingType.Linear ) );
		
		if( _backButtonAnimation != null )
		{
			_backButtonAnimation.Stop();
		}
		
		// The back button is snapped straight to its base position instead of being animated.
		Util.SetLocalX( _homeOverlay.backButtonTransform, _basePosBackButton.x );
		Util.SetLocalY( _homeOverlay.backButtonTransform, _basePosBackButton.y );
		
		_anims.Play();
		
		robocopView.SetCameraPos( true );
		
		_robocopButton.gameObject.SetActive( true );
		_robocopFullButton.gameObject.SetActive( false );
		// Re-arms the small robocop button and the idle countdown, and clears the back action that
		// ShowFullRobocop registered.
		_timeLeft = robocopView.TimeBeforeHideAll;
		
		_homeOverlay.SetBackButtonAction( null );
	}

	/// <summary>
	/// Slides each group from its current place to its base position plus the robocop view's shift
	/// over one second, and moves the camera for the full view.
	/// </summary>
	void ShowFullRobocop()
	{
		_anims.Clear();
		
		HomeRobocopView	robocopView = Home.instance.robocopView;

		_anims.Add( _leftObjectsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup( _leftObjectsTransform.localPosition, _basePosLeft + robocopView.leftShift, 0, 1, Interpolators.EasingType.Linear ) );
		_anims.Add( _rightObjectsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup( _rightObjectsTransform.localPosition, _basePosRight + robocopView.rightShift, 0, 1, Interpolators.EasingType.Linear ) );
		_anims.Add( _buttonsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup( _buttonsTransform.localPosition, _basePosDownButtons + robocopView.downShift, 0, 1, Interpolators.EasingType.Linear ) );
		_anims.Add( _bottomMenu.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup( _bottomMenu.transform.localPosition, _basePosDownOverlay + robocopView.downShift, 0, 1, Interpolators.EasingType.Linear ) );
		_anims.Add( _homeOverlay.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup( _homeOverlay.transform.localPosition, _basePosHomeOverlay + robocopView.upShift, 0, 1, Interpolators.EasingType.Linear ) );
		
		// The back button moves from its current position plus upShift to its base minus upShift.
		// Keeping this animation lets HideFullRobocop stop it.
		_backButtonAnimation = _homeOverlay.backButtonTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(new Vector2(_homeOverlay.backButtonTransform.localPosition.x ,_homeOverlay.backButtonTransform.localPosition.y)  + robocopView.upShift, _basePosBackButton - robocopView.upShift, 0, 1, Interpolators.EasingType.Linear);
		_anims.Add(_backButtonAnimation);
		// Registers HideFullRobocop as the back action so the back button leaves the full view.
		_homeOverlay.AddBackButtonActionNoSignInUpdate( HideFullRobocop );
		
		_anims.Play();
		
		robocopView.SetCameraPos( false );		
		
		// Swaps in the full-screen button, whose collider Awake sized to the whole screen.
		_robocopButton.gameObject.SetActive( false );
		_robocopFullButton.gameObject.SetActive( true );
	}
}
