using UnityEngine;

// Easing functions in Penner's form f(t, b, c, d): the value at time t of a change from b by c over the duration d.
public static class Interpolators
{
	public delegate float Interpolator(float t, float b, float c, float d);

	public enum EasingType
	{
		Linear,
		ExponentialIn,
		ExponentialOut,
		QuinticOut,
		BackIn,
		BounceOut,
		SinusoidalOut,
		SinusoidalOutIn,
	}

	public static Interpolator GetInterpolator(EasingType easingType)
	{
		switch (easingType)
		{
			case EasingType.ExponentialIn: return expIn;
			case EasingType.ExponentialOut: return expOut;
			case EasingType.QuinticOut: return quintOut;
			case EasingType.BackIn: return backIn;
			case EasingType.BounceOut: return bounceOut;
			case EasingType.SinusoidalOut: return sinOut;
			case EasingType.SinusoidalOutIn: return sinOutIn;
			default: return linear;
		}
	}

	private static float linear(float t, float b, float c, float d)
	{
		return c * t / d + b;
	}

	private static float expIn(float t, float b, float c, float d)
	{
		return t == 0f ? b : c * Mathf.Pow(2f, 10f * (t / d - 1f)) + b;
	}

	public static float expOut(float t, float b = 0f, float c = 1f, float d = 1f)
	{
		return t == d ? b + c : c * (1f - Mathf.Pow(2f, -10f * t / d)) + b;
	}

	public static float cubicOut(float t, float b, float c, float d)
	{
		t = t / d - 1f;
		return c * (t * t * t + 1f) + b;
	}

	private static float quintOut(float t, float b, float c, float d)
	{
		t = t / d - 1f;
		return c * (t * t * t * t * t + 1f) + b;
	}

	private static float backIn(float t, float b, float c, float d)
	{
		const float s = 1.70158f;
		t /= d;
		return c * t * t * ((s + 1f) * t - s) + b;
	}

	private static float bounceOut(float t, float b, float c, float d)
	{
		t /= d;
		if (t < 1f / 2.75f)
			return c * (7.5625f * t * t) + b;
		if (t < 2f / 2.75f)
		{
			t -= 1.5f / 2.75f;
			return c * (7.5625f * t * t + 0.75f) + b;
		}
		if (t < 2.5f / 2.75f)
		{
			t -= 2.25f / 2.75f;
			return c * (7.5625f * t * t + 0.9375f) + b;
		}
		t -= 2.625f / 2.75f;
		return c * (7.5625f * t * t + 0.984375f) + b;
	}

	private static float sinIn(float t, float b, float c, float d)
	{
		return -c * Mathf.Cos(t / d * (Mathf.PI / 2f)) + c + b;
	}

	private static float sinOut(float t, float b, float c, float d)
	{
		return c * Mathf.Sin(t / d * (Mathf.PI / 2f)) + b;
	}

	// out for the first half, in for the second
	private static float sinOutIn(float t, float b, float c, float d)
	{
		if (t < d / 2f)
			return sinOut(t * 2f, b, c / 2f, d);
		return sinIn(t * 2f - d, b + c / 2f, c / 2f, d);
	}
}
