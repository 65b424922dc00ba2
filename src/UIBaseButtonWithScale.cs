using UnityEngine;

/// A button that shrinks while it is pressed.
public class UIBaseButtonWithScale : UIBaseButton
{
	public float pressedScale = 0.9f;

	private Vector3 _originalScale = Vector3.one;

	protected override void Awake()
	{
		base.Awake();
		ResetOriginalScale();
	}

	public override void ResetOriginalScale()
	{
		_originalScale = cachedTransform.localScale;
	}

	protected override void OnPress(bool isPressed)
	{
		base.OnPress(isPressed);
		cachedTransform.localScale = this.isPressed ? _originalScale * pressedScale : _originalScale;
	}

	protected override void OnDisabled(bool disabled)
	{
		cachedTransform.localScale = _originalScale;
		base.OnDisabled(disabled);
	}
}
