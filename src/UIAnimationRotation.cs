/*
 * Tweens a transform's local Euler angles from `from` to `to` as the animation advances.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/Rotation")]
public class UIAnimationRotation : UIAnimation
{
	Transform _transform;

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

	[Compact]
	public Vector3 from = Vector3.one;
	[Compact]
	public Vector3 to = Vector3.one;

	public UIAnimationRotation Setup(Vector3 from, Vector3 to, float delay, float duration,
		Interpolators.EasingType easingType)
	{
		this.from = from;
		this.to = to;
		return Setup(delay, duration, easingType) as UIAnimationRotation;
	}

	protected override void OnUpdate(float factor)
	{
		// The angles are blended per axis, not as a rotation: going from 350 to 10 on Z turns back
		// through 180, covering 340 degrees instead of 20.
		cachedTransform.localEulerAngles = from*(1 - factor) + to*factor;
	}
}
