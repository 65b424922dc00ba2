using System;
using UnityEngine;

/// A button on NGUI's touch messages: OnPress while the touch is down, OnClick when it is released on the button.
public class UIBaseButton : MonoBehaviour
{
	public Action onClick;
	public Action<bool> onPress;

	/// sound effect played when the button is clicked
	public string pressSound = "generic_button_tap";

	private bool _isDisabled;
	private Transform _transform;
	private BoxCollider _boxCollider;

	public bool isPressed
	{
		get;
		private set;
	}

	/// a disabled button ignores touches
	public bool isDisabled
	{
		get
		{
			return _isDisabled;
		}
		set
		{
			if (_isDisabled == value)
			{
				return;
			}
			_isDisabled = value;
			if (value)
			{
				isPressed = false;
			}
			OnDisabled(value);
		}
	}

	public Transform cachedTransform
	{
		get
		{
			if (_transform == null)
			{
				_transform = transform;
			}
			return _transform;
		}
	}

	public BoxCollider boxCollider
	{
		get
		{
			if (_boxCollider == null)
			{
				_boxCollider = GetComponent<BoxCollider>();
			}
			return _boxCollider;
		}
	}

	protected virtual void Awake()
	{
		_transform = transform;
	}

	protected void GetComponent<T>(ref T component, string path) where T : Component
	{
		Util.GetComponent<T>(this, ref component, path);
	}

	/// takes the current scale as the button's own (for buttons that change their scale)
	public virtual void ResetOriginalScale()
	{
	}

	protected virtual void OnDisabled(bool disabled)
	{
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (_isDisabled)
		{
			this.isPressed = false;
			return;
		}

		this.isPressed = isPressed;

		if (onPress != null)
		{
			onPress(isPressed);
		}
	}

	protected virtual void OnClick()
	{
		if (_isDisabled || !enabled)
		{
			return;
		}

		if (!string.IsNullOrEmpty(pressSound) && Zenmetor.SoundManager.SoundManager.Instance != null)
		{
			var sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(pressSound);
			if (sound != null)
			{
				sound.Play();
				sound.Dispose();
			}
		}

		if (onClick != null)
		{
			onClick();
		}
	}

	protected virtual void OnDisable()
	{
		isPressed = false;
	}
}
