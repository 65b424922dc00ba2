using System;
using UnityEngine;
using Zenmetor.Localization;

/// Shown while a level loads: a loading tip and the progress. It comes out of the fader's black and goes back into
/// it when the loading is over (SimulateTapOnTheScreen), then closes and the fader uncovers the new level.
public class LoadingWindow : NUIWindow
{
	public const float FadeDuration = 0.3f;

	public event Action onLoadingClosed;

	private UILabel _tipLabel;
	private UILabel _progressLabel;

	private float _progress;
	private bool _isClosing;

	public static LoadingWindow Open()
	{
		return Open<LoadingWindow>(null);
	}

	public override DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Loading;
	}

	void Awake()
	{
		GetComponent(ref _tipLabel, "TipLabel");
		GetComponent(ref _progressLabel, "ProgressLabel");
	}

	protected override void OnActivate()
	{
		_isClosing = false;
		SetProgress(0f);
		base.OnActivate();
	}

	public void Init(string level)
	{
		_tipLabel.text = GetTipText();

		Singleton.nui.fader.FadeOut(FadeDuration);
	}

	public void SetProgress(float value)
	{
		_progress = Mathf.Clamp01(value);
		_progressLabel.text = Mathf.RoundToInt(_progress * 100f) + "%";
	}

	/// loading starts once the window is uncovered
	public bool IsReadyToStartLoading()
	{
		return !Singleton.nui.fader.IsFading();
	}

	/// what a tap on the finished loading screen does: leave it for the loaded level
	public void SimulateTapOnTheScreen()
	{
		if (_isClosing)
		{
			return;
		}
		_isClosing = true;

		SetProgress(1f);

		FaderWindow fader = Singleton.nui.fader;
		fader.onFadeComplete += OnCovered;
		fader.FadeIn(FadeDuration, Color.black);
	}

	private void OnCovered(FaderWindow.State state)
	{
		FaderWindow fader = Singleton.nui.fader;
		fader.onFadeComplete -= OnCovered;

		Close();
		fader.FadeOut(FadeDuration);

		if (onLoadingClosed != null)
		{
			onLoadingClosed();
		}
	}

	private static string GetTipText()
	{
		if (Singleton.data.loadingTips == null || Singleton.data.loadingTips.Count == 0)
		{
			return string.Empty;
		}

		LoadingTipData tip = Singleton.loadingTips.GetTip();
		if (string.IsNullOrEmpty(tip.tipTextParams))
		{
			return Strings.GetString(tip.tipTextId);
		}
		return Strings.GetStringFormat(tip.tipTextId, tip.tipTextParams.HumanListToList().ToArray());
	}
}
