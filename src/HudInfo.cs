/*
 * Drives the central HUD text: the alert, the mission timer, the score, the task line and the
 * left, right and center tips, plus tutorial hints about aiming. Awake finds the child widgets by
 * path and blanks their text. Init must then supply the HudTouch, which Update reads while the
 * aiming tip is enabled. Other HUD code pushes messages through the Show methods. Update refreshes
 * the timer under a Util.DoRarely gate with a 0.5 interval. While the player has no kills and
 * autofire is on, it also times how long they stay in or out of cover to decide when the right or
 * center tip appears.
 */
using System;
using System.Linq;

using UnityEngine;

using Zenmetor;


public class HudInfo : HudComponent
{	
	public const float scoreReplaceTime = 1.2f;

	private UILabel _alertLabel;
	private UIAnimationAlpha _alertLabelAnim;
	private StopwatchTimer _coverOutTipTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);
	private StopwatchTimer _shootingTipTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);

	private UILabel _timer;
	private UILabel _score;
	private UILabel _taskLabel;		
	private UIAnimation _taskLabelAnim;
	
	private HudTouchZoneTip _leftTip;
	private HudTouchZoneTip _rightTip;
	private UILabel _centerTipLabel;
	private HudPointShooting _hudPointShooting;
	private HudTouch _hudTouch;

	private void Awake()
	{
		Util.GetComponent(this, ref _alertLabel, "Center/AlertLabel");
		Util.GetComponent(this, ref _timer, "Center/TimerLabel");
		Util.GetComponent(this, ref _score, "Center/Score");
		Util.GetComponent(this, ref _taskLabel, "Left/PauseButton/TaskLabel");
		Util.GetComponent(this, ref _rightTip, "Right/RightTouchZoneTip");
		Util.GetComponent(this, ref _leftTip, "Left/LeftTouchZoneTip");
		Util.GetComponent(this, ref _centerTipLabel, "Center/CenterTipLabel");
		
		_alertLabel.text = string.Empty;	
		_score.text = string.Empty;
		_taskLabel.text = string.Empty;
		
		_alertLabelAnim = _alertLabel.gameObject.GetComponent<UIAnimationAlpha>();
	}

	public void Init(HudPointShooting hudPointShooting, HudTouch hudTouch)
	{
		_hudPointShooting = hudPointShooting;
		_hudTouch = hudTouch;
	}
	
	protected override void OnPlayerRegistered()
	{		
		_timer.text = string.Empty;
		_alertLabel.text = string.Empty;
	} 

	/// <summary>
	/// Sets the text and restarts the alpha animation with ForcePlay, so a repeated alert replays
	/// even while one is still showing.
	/// </summary>
	public void ShowAlertMessage(string message)
	{
		_alertLabel.text = message;
		_alertLabelAnim.ForcePlay();
	}
	
	
	/// <summary>
	/// Each call attaches a new typing animation to the label and keeps only the newest in
	/// _taskLabelAnim, which Update re-enables on each throttled tick.
	/// </summary>
	public void ShowTaskMessage(string message)
	{		
		_taskLabel.text = message;
		_taskLabelAnim = _taskLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.0f, 0.4f, Interpolators.EasingType.SinusoidalOutIn);
		_taskLabelAnim.Play();
	}
	
	
	/// <summary>
	/// The score appears at full alpha, then NGUI's tween fades it to 0 over 0.1 seconds after a 1
	/// second delay.
	/// </summary>
	public void ShowScore(string text)
	{
		_score.text = text;
		_score.alpha = 1;
		
		TweenAlpha a = TweenAlpha.Begin(_score.gameObject, 0.1f, 0.0f);
		a.delay = 1.0f;		
	}

	public void ShowCenterTipLabel(string text)
	{
		ShowCenterTipLabel(text, Color.white, Color.white);
	}

	/// <summary>
	/// Null or empty text deactivates the label. Otherwise the label shows and its TweenColor runs
	/// between the two given colors, which the one-argument overload sets both to white.
	/// </summary>
	public void ShowCenterTipLabel(string text, Color color1, Color color2)
	{
		_centerTipLabel.gameObject.SetActive(!String.IsNullOrEmpty(text));
		_centerTipLabel.text = text;
		_centerTipLabel.gameObject.GetComponent<TweenColor>().from = color1;
		_centerTipLabel.gameObject.GetComponent<TweenColor>().to = color2;
	}

	public void ShowLeftTipLabel(string text)
	{
		_leftTip.Show(text);
	}

	public void ShowRightTipLabel(string text)
	{
		_rightTip.Show(text);
	}

	/// <summary>
	/// Each Animate method adds a new component of the requested animation type to the tip object
	/// and returns it so the caller can configure and play it.
	/// </summary>
	public T AnimateLeftTip<T> () where T: UIAnimation
	{			
		return _leftTip.gameObject.AddComponent<T>();
	}

	public T AnimateRightTip<T> () where T: UIAnimation
	{			
		return _rightTip.gameObject.AddComponent<T>();
	}

	public T AnimateCenterTip<T>() where T: UIAnimation
	{
		return _centerTipLabel.gameObject.AddComponent<T>();
	}

	private void Update()
	{
		if (_player == null)
		{
			return;
		}

		if (Util.DoRarely(this, "update", 0.5f))
		{
			if (_taskLabelAnim != null)
			{
				_taskLabelAnim.enabled = true;
			}
			
			// Example: a timeLimitLeft of 75.4 becomes a TimeSpan whose ticks build a DateTime
			// printed as "01:15". Negative values clamp to "00:00", and only minutes and seconds
			// print, so 3700 s shows "01:40". When timeLimit is 0 the label keeps its old text,
			// which OnPlayerRegistered blanks.
			if (Scene.Mission.timeLimit != 0)
			{
				_timer.text = Scene.Mission.timeLimit != 0 ?
					string.Format("{0}", (new DateTime(TimeSpan.FromSeconds(Mathf.Max (0, Scene.Mission.timeLimitLeft)).Ticks).ToString("mm:ss"))) :
					string.Empty;
			}
		}

		bool noKills = Singleton.statistics.missionStatistics.numEnemyKills.Count == 0;

		// These tutorial checks run on every frame, outside the throttle.
		if (Tutorial.aimingTipEnabled)
		{
			if (noKills && _player.IsCoveredIn() && Singleton.settings.AutoFire)
			{
				if (!_coverOutTipTimer.isRunning)
				{
					_coverOutTipTimer.Start();																
				}

				// The cover-out timer counts real time, so it keeps running through slowed game
				// time. After more than 10 seconds covered in, the hint shows only while the left
				// zone is held.
				if (_coverOutTipTimer.time > 10.0f && _hudTouch.IsLeftZonePressed())
				{
					ShowRightTipLabel(Zenmetor.Localization.Strings.GetString("Use right side of screen to aim and autofire when an enemy is targeted"));
				}
			}
			else
			{
				// Because this clears the right tip on every frame the condition fails, any other
				// text put there is overwritten while the aiming tip is enabled.
				ShowRightTipLabel(null);
				_coverOutTipTimer.Stop();
			}

			if (noKills && _player.IsCoveredOut() && Singleton.settings.AutoFire)
			{
				// Firing stops the timer, and it is started again on the next frame without
				// shooting. The tip therefore needs more than 6 seconds of covered-out time
				// without a shot.
				if (_player.IsActuallyShooting(null))
				{
					_shootingTipTimer.Stop();
				}
				else if (!_shootingTipTimer.isRunning)
				{
					_shootingTipTimer.Start();																
				}
					
				if (_shootingTipTimer.time > 6.0f)
				{					
					_centerTipLabel.text = Zenmetor.Localization.Strings.GetString("Point on enemies or covers to shoot");					
					_centerTipLabel.gameObject.GetComponent<TweenColor>().from = Util.ColorFromBytes(0xff, 0xff, 0xff, 0xff);
					_centerTipLabel.gameObject.GetComponent<TweenColor>().to = Util.ColorFromBytes(0xe3, 0xff, 0xa9, 0x88);
					_centerTipLabel.gameObject.SetActive(true);
				}
				else
				{
					_centerTipLabel.gameObject.SetActive(false);
				}
			}
			else
			{
				// Like the right tip, this forces the center label off on every frame outside the
				// condition, which overrides ShowCenterTipLabel calls.
				_centerTipLabel.gameObject.SetActive(false);
				_shootingTipTimer.Stop();
			}
		}
	}

}
