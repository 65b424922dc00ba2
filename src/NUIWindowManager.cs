using System;
using System.Collections.Generic;
using UnityEngine;

public class NUIWindowManager
{
	// ticks the manager once a frame from the UI camera's object
	private class FrameWatcher : MonoBehaviour
	{
		public NUIWindowManager manager;

		void LateUpdate()
		{
			if (manager != null)
			{
				manager.Update();
			}
		}
	}

	// distance between two windows along the camera's view, the upper one nearer
	private const float DepthStep = 100f;

	private readonly UICamera _uiCamera;
	private readonly List<NUIWindow> _windows = new List<NUIWindow>();

	private int _screenWidth;
	private int _screenHeight;

	// darkens the screen behind the top popup
	private UITexture _popupFade;

	public event Action<NUIWindow> onWindowOpen;
	public event Action<NUIWindow> onWindowClose;
	public event Action onScreenSizeChanged;

	public NUIWindowManager(UICamera uiCamera)
	{
		_uiCamera = uiCamera;
		_screenWidth = Screen.width;
		_screenHeight = Screen.height;

		uiCamera.gameObject.AddComponent<FrameWatcher>().manager = this;
	}

	/// the open windows from the lowest to the topmost (a copy: windows may be closed while it is walked)
	public List<NUIWindow> activeWindows
	{
		get
		{
			_windows.RemoveAll(w => w == null);
			return new List<NUIWindow>(_windows);
		}
	}

	/// the topmost open window of the type
	public T FindActiveWindowOfType<T>() where T : NUIWindow
	{
		for (int i = _windows.Count - 1; i >= 0; --i)
		{
			NUIWindow window = _windows[i];
			if (window != null && window is T)
			{
				return (T)window;
			}
		}
		return null;
	}

	public int GetActiveWindowsCount(Predicate<NUIWindow> match)
	{
		int count = 0;
		foreach (NUIWindow window in _windows)
		{
			if (window != null && match(window))
			{
				++count;
			}
		}
		return count;
	}

	internal void AddWindow(NUIWindow window)
	{
		if (!_windows.Contains(window))
		{
			_windows.Add(window);
		}
		UpdateDepthOrder();

		window.OnOpened();

		if (onWindowOpen != null)
		{
			onWindowOpen(window);
		}
	}

	internal bool RemoveWindow(NUIWindow window)
	{
		if (!_windows.Remove(window))
		{
			return false;
		}
		UpdateDepthOrder();
		return true;
	}

	internal void NotifyWindowClosed(NUIWindow window)
	{
		if (onWindowClose != null)
		{
			onWindowClose(window);
		}
	}

	private void UpdateDepthOrder()
	{
		_windows.RemoveAll(w => w == null);
		_windows.Sort(CompareDepth);

		for (int i = 0; i < _windows.Count; ++i)
		{
			Transform t = _windows[i].cachedTransform;
			Vector3 pos = t.localPosition;
			t.localPosition = new Vector3(pos.x, pos.y, -(i + 1) * DepthStep);
		}
	}

	private static int CompareDepth(NUIWindow a, NUIWindow b)
	{
		int result = a.GetDepthOrderPriority().CompareTo(b.GetDepthOrderPriority());
		return result != 0 ? result : a.openOrder.CompareTo(b.openOrder);
	}

	private void Update()
	{
		if (Screen.width != _screenWidth || Screen.height != _screenHeight)
		{
			_screenWidth = Screen.width;
			_screenHeight = Screen.height;

			if (onScreenSizeChanged != null)
			{
				onScreenSizeChanged();
			}
			foreach (NUIWindow window in activeWindows)
			{
				window.Layout();
			}
		}

		UpdatePopupFade();
	}

	private void UpdatePopupFade()
	{
		NUIPopup popup = FindActiveWindowOfType<NUIPopup>();
		float alpha = popup != null ? popup.GetFadeAlpha() : 0f;

		if (_popupFade == null)
		{
			if (alpha <= 0f)
			{
				return;
			}
			var fade = new GameObject("PopupFade");
			fade.layer = _uiCamera.gameObject.layer;
			fade.transform.parent = _uiCamera.transform;
			fade.transform.localRotation = Quaternion.identity;
			_popupFade = fade.AddComponent<UITexture>();
		}

		_popupFade.gameObject.SetActive(alpha > 0f);
		if (alpha > 0f)
		{
			_popupFade.color = new Color(0f, 0f, 0f, alpha);
			Transform t = _popupFade.cachedTransform;
			t.localPosition = new Vector3(0f, 0f, popup.cachedTransform.localPosition.z + DepthStep * 0.5f);
			t.localScale = new Vector3(UIUtil.ScreenWidth(), UIUtil.ScreenHeight(), 1f);
		}
	}
}
