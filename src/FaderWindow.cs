using System;
using UnityEngine;

/// Full-screen colour over every other window: FadeIn covers the screen, FadeOut uncovers it.
public class FaderWindow : NUIWindow
{
	public enum State
	{
		FadeIn,
		FadeOut
	}

	public event Action<State> onFadeComplete;

	private UITexture _texture;

	private Color _color = Color.black;
	private float _alpha;
	private float _alphaFrom;
	private float _alphaTo;
	private float _duration;
	private float _startTime;
	private bool _isFading;

	private State _state = State.FadeOut;

	/// progress of the current (or last) fade, 0..1; real time, so it goes on while the game is paused
	public float fadeProgress
	{
		get;
		private set;
	}

	public static FaderWindow Open()
	{
		return Open<FaderWindow>(null);
	}

	public override DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Fader;
	}

	public override bool IsBlockingInput()
	{
		return false;
	}

	void Awake()
	{
		GetComponent(ref _texture, "Texture");
		fadeProgress = 1f;
		ApplyColor();
	}

	protected override void OnLayout()
	{
		_texture.cachedTransform.localScale = new Vector3(UIUtil.ScreenWidth(), UIUtil.ScreenHeight(), 1f);
	}

	public void FadeIn(float duration)
	{
		FadeIn(duration, _color);
	}

	public void FadeIn(float duration, Color color)
	{
		StartFade(State.FadeIn, 1f, duration, color);
	}

	public void FadeOut(float duration)
	{
		FadeOut(duration, _color);
	}

	public void FadeOut(float duration, Color color)
	{
		StartFade(State.FadeOut, 0f, duration, color);
	}

	public bool IsFading()
	{
		return _isFading;
	}

	private void StartFade(State newState, float alphaTo, float duration, Color color)
	{
		_state = newState;
		_color = color;
		_alphaFrom = _alpha;
		_alphaTo = alphaTo;
		_duration = duration;
		_startTime = Time.realtimeSinceStartup;
		_isFading = true;
		fadeProgress = 0f;
		ApplyColor();
	}

	void Update()
	{
		if (!_isFading)
		{
			return;
		}

		fadeProgress = _duration > 0f ? Mathf.Clamp01((Time.realtimeSinceStartup - _startTime) / _duration) : 1f;
		_alpha = Mathf.Lerp(_alphaFrom, _alphaTo, fadeProgress);
		ApplyColor();

		if (fadeProgress >= 1f)
		{
			_isFading = false;
			if (onFadeComplete != null)
			{
				onFadeComplete(_state);
			}
		}
	}

	private void ApplyColor()
	{
		_texture.color = new Color(_color.r, _color.g, _color.b, _alpha);
		_texture.gameObject.SetActive(_alpha > 0f || _alphaTo > 0f);
	}
}
