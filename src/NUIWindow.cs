using UnityEngine;

public class NUIWindow : NUIElement
{
	/// Windows are drawn in this order, the later above; within one priority the later opened is above.
	public enum DepthOrderPriority
	{
		Screen,
		Overlay,
		Popup,
		Loading,
		Fader
	}

	public const string DefaultOpenSound = "window_open";

	// depth of the full-screen collider of a blocking window, behind its own widgets
	private const float InputBlockerDepth = 10f;

	private static int _openCounter = 0;

	private static NUIWindowManager windowManager
	{
		get
		{
			return Singleton.nui.windowManager;
		}
	}

	private BoxCollider _inputBlocker;

	/// order in which the window was opened; a window opened while another one is opening comes after it
	public int openOrder
	{
		get;
		private set;
	}

	public static T Open<T>(string soundName = DefaultOpenSound) where T : NUIWindow
	{
		int order = ++_openCounter;

		T window = Create<T>();
		window.openOrder = order;
		windowManager.AddWindow(window);

		if (!string.IsNullOrEmpty(soundName) && Zenmetor.SoundManager.SoundManager.Instance != null)
		{
			var sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(soundName);
			if (sound != null)
			{
				sound.Play();
				sound.Dispose();
			}
		}
		return window;
	}

	public virtual DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Overlay;
	}

	/// a blocking window takes the touches that reach it, so the windows and the world below it get none
	public virtual bool IsBlockingInput()
	{
		return true;
	}

	/// places the window's content for the current screen size; called on open and when the screen size changes
	protected virtual void OnLayout()
	{
	}

	public void Close()
	{
		if (isActivated)
		{
			Remove();
		}
	}

	public override void Remove()
	{
		bool wasOpen = windowManager.RemoveWindow(this);

		// the listeners hear of it while the window is still in place (the HUD shows itself again when the last
		// popup closes, also when it is the HUD that closes); then it is put away
		if (wasOpen)
		{
			windowManager.NotifyWindowClosed(this);
		}

		base.Remove();
	}

	internal void OnOpened()
	{
		_inputBlocker = IsBlockingInput() ? AddTempComponent<BoxCollider>() : null;
		Layout();
	}

	internal void Layout()
	{
		if (_inputBlocker != null)
		{
			_inputBlocker.size = new Vector3(UIUtil.ScreenWidth(), UIUtil.ScreenHeight(), 1f);
			_inputBlocker.center = new Vector3(0f, 0f, InputBlockerDepth);
		}
		OnLayout();
	}

	protected void RefreshPanel()
	{
		foreach (var panel in GetComponentsInChildren<UIPanel>())
		{
			panel.Refresh();
		}
	}

	protected void GetComponent<T>(out T component, string path) where T : Component
	{
		component = null;
		GetComponent(ref component, path);
	}
}
