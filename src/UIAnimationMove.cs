/*
 * Moves a transform's local X and Y between two points while keeping its Z. The abstract base
 * blends positionFrom to positionTo on each update. Each subclass sets those two points in OnPlay,
 * from fixed values, from the current position plus a delta, or from an offset back to the current
 * position.
 */
using UnityEngine;

public abstract class UIAnimationMove : UIAnimation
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

	protected Vector2 positionFrom;
	protected Vector2 positionTo;

	protected override void OnUpdate(float factor)
	{
		// The blend is linear in factor and not clamped.
		var v = positionFrom*(1 - factor) + positionTo*factor;
		cachedTransform.localPosition = new Vector3(v.x, v.y, cachedTransform.localPosition.z);
	}
}

[AddComponentMenu("NGUI/Animation/Move (Absolute)")]
public class UIAnimationMoveAbsolute : UIAnimationMove
{
    [Compact]
	public Vector2 from;
    [Compact]
	public Vector2 to;

	Vector3 _initialPosition;

	public UIAnimationMoveAbsolute Setup(Vector2 from, Vector2 to, float delay, float duration,
		Interpolators.EasingType easingType)
	{
		this.from = from;
		this.to = to;
		return Setup(delay, duration, easingType) as UIAnimationMoveAbsolute;
	}

	protected override void OnPlay()
	{
		// Copied on every play, so edits to from and to take effect at the next play.
		positionFrom = from;
		positionTo = to;
	}
}

[AddComponentMenu("NGUI/Animation/Move (Delta)")]
public class UIAnimationMoveDelta : UIAnimationMove
{
    [Compact]
	public Vector2 delta;

	public UIAnimationMoveDelta Setup(float dx, float dy, float delay, float duration, Interpolators.EasingType easingType)
	{
		return Setup(new Vector2(dx, dy), delay, duration, easingType);
	}

	public UIAnimationMoveDelta Setup(Vector2 delta, float delay, float duration, Interpolators.EasingType easingType)
	{
		this.delta = delta;
		return Setup(delay, duration, easingType) as UIAnimationMoveDelta;
	}

	protected override void OnPlay()
	{
		// Taken at play time: at (10, 5) with delta (0, 20), the object moves to (10, 25). Playing
		// again continues from wherever it is then.
		positionFrom = cachedTransform.localPosition;
		positionTo = positionFrom + delta;
	}
}

[AddComponentMenu("NGUI/Animation/Move (Here)")]
public class UIAnimationMoveHere : UIAnimationMove
{
    [Compact]
    public Vector2 delta;

    public UIAnimationMoveHere Setup(float dx, float dy, float delay, float duration, Interpolators.EasingType easingType)
    {
        return Setup(new Vector2(dx, dy), delay, duration, easingType);
    }

    public UIAnimationMoveHere Setup(Vector2 delta, float delay, float duration, Interpolators.EasingType easingType)
    {
        this.delta = delta;
        return Setup(delay, duration, easingType) as UIAnimationMoveHere;
    }

    protected override void OnPlay()
    {
        // The current position is the destination, so at (10, 5) with delta (-100, 0) the object
        // jumps to (-90, 5) and slides back.
        positionTo = cachedTransform.localPosition;
        positionFrom = positionTo + delta;
    }
}
