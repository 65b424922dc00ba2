/*
 * Controls the home-screen robot scene. It spawns the white or black robot model under
 * robocopAnchor, points HomeRobocopCamera at homeAnchor or viewPosition, and slides the
 * documentation plate in or out. In full view this object becomes the UICamera generic event
 * handler, so OnPress and OnDrag receive touches. There, drags spin the model with decaying
 * momentum in LateUpdate, and a short, small press leaves full view. Outside full view the model
 * eases back to its spawn rotation. Player upgrade events rebuild the model when the black suit
 * unlock state changes.
 */
using Zenmetor;
using UnityEngine;

public class HomeRobocopView : MonoBehaviour
{
	/// <summary>
	/// A press counts as a tap only while its total movement stays under 24 local units (576
	/// squared) and it lasts under 0.7 seconds.
	/// </summary>
	private const float MaxSqrMagnitudeToLookLikeTap = 576;
	private const float MaxPressDurationToLookLikeTap = 0.7f;

	public Transform homeAnchor = null;
	public Transform robocopAnchor = null;
	
	public Transform viewPosition = null;
	
	public HomeRobocopCamera robocopCamera = null;
	public HomeRobocop robocop = null;
	private HomeScreen _home = null;
	
	public UIPanel backPanel = null;
	
	public float TimeBeforeHideAll = 10.0f;
	
	public ParticleSystem smoke = null;
	public ParticleSystem atmospherics = null;
	
	private bool _fullView = false;
	private Quaternion _baseRobocopRotation;
	
	public float dragSpeed = 0.01f;
	public float rotationDamping = 10.0f;
	public float swipeDamping = 10.0f;
	
	public RobocopDocumentationPlate robocopDocumentationPlate = null;
	
	public Vector2 leftShift = Vector2.zero;
	public Vector2 rightShift = Vector2.zero;
	public Vector2 upShift = Vector2.zero;
	public Vector2 downShift = Vector2.zero;
	public Vector2 documentationShift = Vector2.zero;
	
	private bool _isPressed;
	private bool _isTapping;
	private bool _isBlackCached;
	
	private float _pressTime;
	
	private float _lastPosTime = 1;
	/// <summary>
	/// These hold the last drag magnitude times dragSpeed and the opposite sign of its x;
	/// LateUpdate spends them as rotation momentum.
	/// </summary>
	private float _lastTouchPos = 0;
	private float _lastTouchSign = 1;
	
	private Vector2 _pressTouchPos = Vector2.zero;
	private Vector2 _totalDelta = Vector2.zero;
	private Vector2 _screenPointToLocal;
	
	private Vector2 _baseDocumentationPos = Vector2.zero;
	
	private UIAnimationList _anims = new UIAnimationList(16);
	
	private HomeScreen _homeScreen
	{
		get 
		{ 
			if (_home == null)
			{
				_home = Singleton.nui.windowManager.FindActiveWindowOfType<HomeScreen>();
			}
			
			return _home; 
		} 
	}
	
	public static bool enabledFullRobocop = true;

	private void Awake()
	{
		Singleton.events.onUpgradeCompleted += OnUpgradeCompleted;

        if (smoke != null)
        {
            smoke.gameObject.SetActive(Singleton.quality.smokeInMainMenu);
        }

        if (atmospherics != null)
        {
            atmospherics.gameObject.SetActive(Singleton.quality.smokeInMainMenu);
        }

		// The plate starts offset by documentationShift and slides back to this base position when
		// full view opens.
		_baseDocumentationPos = robocopDocumentationPlate.transform.localPosition;
		robocopDocumentationPlate.transform.localPosition += new Vector3(documentationShift.x, documentationShift.y, 0);
		
		ReloadRobocop();
		
		_screenPointToLocal = new Vector2(UIUtil.PixelsToLocal(), UIUtil.PixelsToLocal());
	}
	
	public void ShowRobocop(bool show)
	{
		robocopCamera.gameObject.SetActive(show);
		robocop.gameObject.SetActive(show);
	}
	private void OnDestroy()
	{
		if (Singleton.Exists())
		{
			Singleton.events.onUpgradeCompleted -= OnUpgradeCompleted;
		}
	}
	
	private void OnUpgradeCompleted(string entityId, UpgradesSave.Upgrade u)
	{
		if (entityId == "player")
		{
			CheckReloadRobocop();
		}
	}
	
	private void CheckReloadRobocop()
	{
		// Rebuilds only when the black suit unlock state differs from that of the model currently
		// spawned.
		if (_isBlackCached != Singleton.playerInfo.upgrades.IsBlackSuitUnlocked())
		{
			ReloadRobocop();
		}
	}

	private void ReloadRobocop()
	{
		if(robocop != null)
		{
			Destroy(robocop.gameObject);
		}

		_isBlackCached = Singleton.playerInfo.upgrades.IsBlackSuitUnlocked();
		GameObject model = Util.CreateGameObject(_isBlackCached ? "Home/RobocopBlack" : "Home/RobocopWhite");
		Util.SetParentAndReset(model.transform, robocopAnchor);
		robocop = Util.GetOrAddComponent<HomeRobocop>(model);

		// Captured so LateUpdate can ease the model back to its spawn rotation outside full view.
		_baseRobocopRotation = model.transform.rotation;

		LookAtRobocop(homeAnchor);
	}
	
	public void LookAtRobocop(Transform newpos)
	{
		robocopCamera.SetAnchor(newpos, robocop.GetHead());
		if (enabledFullRobocop) 
		{
			robocop.GiveWeapon(Singleton.playerInfo.weapons.GetEquippedWeapon());
		}
	}
	
	public void SetCameraPos(bool standard)
	{
		_fullView = !standard;
		
		LookAtRobocop(standard ? homeAnchor : viewPosition);
		
		ShowDocumentationPlate(_fullView);
		
		UICamera.genericEventHandler = _fullView ? gameObject : null;
	}
	
	public float GetPressDuration()
	{
		return _isPressed ? TimeControl.realTime - _pressTime : 0.0f;
	}
	
	private void OnPress(bool isPressed)
	{
		if (_fullView)
		{
			if (isPressed)
			{
				ProcessTouch(true);
			}
			else
			{
				// Releasing a press that stayed within both tap thresholds leaves full view
				// through the home screen.
				if (_isTapping && GetPressDuration() < MaxPressDurationToLookLikeTap)
				{
					if (_homeScreen != null)
					{
						_homeScreen.HideFullRobocop();
					}
					_isTapping = false;
				}
				
				_totalDelta = Vector2.zero;
				_isPressed = false;
			}
		}
	}
	
	private void OnDrag(Vector2 drag)
	{
		if (_fullView)
		{
			ProcessTouch(false);

			_lastTouchPos = Mathf.Abs(drag.x * dragSpeed);
			_lastTouchSign = - Mathf.Sign(drag.x);
		}
	}
	
	private void ProcessTouch(bool isFirst)
	{
		UICamera.MouseOrTouch touch = UICamera.currentTouch;
		Vector2 localPos = Vector2.Scale(touch.pos, _screenPointToLocal);
		
		float time = TimeControl.realTime;
		
		float dt = time - _lastPosTime;

		float pressDuration = GetPressDuration();
		
		if (isFirst)
		{
			// Keeps the original press time if a new press arrives while one is already active.
			if (!_isPressed) _pressTime = time;
			_pressTouchPos = localPos;

			_totalDelta = Vector2.zero;
			_isPressed = true;

			_isTapping = true;
		}
		else
		{
			_totalDelta = _pressTouchPos - localPos;

			if (_isTapping)
			{
				// Once a drag breaks either threshold, the press stays a non-tap until the next
				// press.
				_isTapping = _totalDelta.sqrMagnitude < MaxSqrMagnitudeToLookLikeTap && pressDuration < MaxPressDurationToLookLikeTap;
			}
		}

		_lastPosTime = time;
	}
	
	private void LateUpdate()
	{
		if (_fullView)
		{
			// Swipe acceleration move
			if (_lastTouchPos > 0.0f)
			{
				// Lerp with t = deltaTime × swipeDamping removes that fraction of the momentum
				// each frame. For example, momentum 1, dt 0.02 and damping 10 give a shift of 0.2
				// and leave 0.8, so the spin decays geometrically until it is zeroed.
				float shift = Mathf.Lerp(0.0f, _lastTouchPos, Time.deltaTime * swipeDamping);
				
				if (robocop != null)
				{
					robocop.transform.RotateAround(Vector3.up, _lastTouchPos * _lastTouchSign);
				}
				
				_lastTouchPos -= shift;
				
				if (_lastTouchPos <= 0f || Mathf.Approximately(_lastTouchPos, 0f)) 
				{
					_lastTouchPos = 0.0f;
				}
			}
		}
		else
		{
			_lastTouchPos = 0;

			// Get back in non-full view mode
			robocop.transform.rotation = Quaternion.Lerp(robocop.transform.rotation, _baseRobocopRotation, Time.deltaTime * rotationDamping);
		}
	}
	
	private void ShowDocumentationPlate(bool show)
	{
		_anims.Clear();
		
		// Each call adds a new UIAnimationMoveAbsolute component. It moves the plate linearly from
		// its current position to the base position, or to base plus documentationShift when
		// hiding.
		if (show)
		{
			_anims.Add(robocopDocumentationPlate.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(robocopDocumentationPlate.transform.localPosition, _baseDocumentationPos, 0, 1.0f, Interpolators.EasingType.Linear));
			robocopDocumentationPlate.PlayAnimations(true);
		}
		else
		{
			_anims.Add(robocopDocumentationPlate.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(robocopDocumentationPlate.transform.localPosition, _baseDocumentationPos + documentationShift, 0, 1.0f, Interpolators.EasingType.Linear));
			robocopDocumentationPlate.PlayAnimations(false);
		}
		
		_anims.Play();
	}
}
