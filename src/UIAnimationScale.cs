/*
 * Tweens a transform's local scale on X and Y and keeps the current Z. The abstract base blends
 * scaleFrom to scaleTo on each update, and the two subclasses fill those ends in OnPlay. One
 * subclass uses absolute values; the other uses multiples of the scale the object has when play
 * starts.
 */
using UnityEngine;

public abstract class UIAnimationScale : UIAnimation
{
	/// <summary>
	/// Filled by cachedTransform on first use.
	/// </summary>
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

	protected Vector3 scaleFrom = Vector3.one;
	protected Vector3 scaleTo = Vector3.one;

	protected override void OnUpdate(float factor)
	{
		// The blend is linear in factor and not clamped, so eased factors beyond 0..1 overshoot.
		cachedTransform.localScale = scaleFrom*(1 - factor) + scaleTo*factor;
	}
}

[AddComponentMenu("NGUI/Animation/Scale (Absolute)")]
public class UIAnimationScaleAbsolute : UIAnimationScale
{
    [Compact]
	public Vector2 from = Vector2.one;
    [Compact]
	public Vector2 to = Vector2.one;

	/// <summary>
	/// A single value scales both axes from 1 to `to`.
	/// </summary>
	public UIAnimationScaleAbsolute Setup(float to, float delay, float duration, Interpolators.EasingType easingType)
	{
		return Setup(1f, to, delay, duration, easingType);
	}

	public UIAnimationScaleAbsolute Setup(float from, float to, float delay, float duration,
		Interpolators.EasingType easingType)
	{
		return Setup(new Vector2(from, from), new Vector2(to, to), delay, duration, easingType);
	}

	public UIAnimationScaleAbsolute Setup(Vector2 to, float delay, float duration, Interpolators.EasingType easingType)
	{
		return Setup(Vector2.one, to, delay, duration, easingType);
	}

	public UIAnimationScaleAbsolute Setup(Vector2 from, Vector2 to, float delay, float duration,
		Interpolators.EasingType easingType)
	{
		this.from = from;
		this.to = to;
		return Setup(delay, duration, easingType) as UIAnimationScaleAbsolute;
	}

	/// <summary>
	/// Z is read at play time and kept for both ends.
	/// </summary>
	protected override void OnPlay()
	{
		Vector3 oldScale = cachedTransform.localScale;
		scaleFrom = new Vector3(from.x, from.y, oldScale.z);
		scaleTo = new Vector3(to.x, to.y, oldScale.z);
	}
}

[AddComponentMenu("NGUI/Animation/Scale (Relative)")]
public class UIAnimationScaleRelative : UIAnimationScale
{
    [Compact]
	public Vector2 from = Vector2.one;
    [Compact]
	public Vector2 to = Vector2.one;

	/// <summary>
	/// Single-value form: both axes go from 1 times to `to` times the scale at play time.
	/// </summary>
	public UIAnimationScaleRelative Setup(float to, float delay, float duration, Interpolators.EasingType easingType)
	{
		return Setup(1f, to, delay, duration, easingType);
	}

	public UIAnimationScaleRelative Setup(float from, float to, float delay, float duration,
		Interpolators.EasingType easingType)
	{
		return Setup(new Vector2(from, from), new Vector2(to, to), delay, duration, easingType);
	}

	public UIAnimationScaleRelative Setup(Vector2 to, float delay, float duration, Interpolators.EasingType easingType)
	{
		return Setup(Vector2.one, to, delay, duration, easingType);
	}

	public UIAnimationScaleRelative Setup(Vector2 from, Vector2 to, float delay, float duration,
		Interpolators.EasingType easingType = Interpolators.EasingType.Linear)
	{
		this.from = from;
		this.to = to;
		return Setup(delay, duration, easingType) as UIAnimationScaleRelative;
	}

	/// <summary>
	/// Both ends are multiples of the scale at play time: at (2, 2, 1) with from (1, 1) and to
	/// (1.5, 1.5), the scale goes from (2, 2, 1) to (3, 3, 1). Playing again compounds from
	/// whatever scale the object has then.
	/// </summary>
	protected override void OnPlay()
	{
		Vector3 oldScale = cachedTransform.localScale;
		scaleFrom = new Vector3(oldScale.x*from.x, oldScale.y*from.y, oldScale.z);
		scaleTo = new Vector3(oldScale.x*to.x, oldScale.y*to.y, oldScale.z);
	}
}
