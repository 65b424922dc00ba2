using UnityEngine;

/// The home screen's missions button: the arrows beside its text run towards the missions while it can be pressed.
public class MissionArrowsButton : UISimpleButton
{
	public float animDuration = 1f;
	public float animAlphaFrom = 0.3f;
	public float animAlphaTo = 1f;

	private UISprite[] _arrows = new UISprite[0];

	protected override void Awake()
	{
		base.Awake();

		Transform arrows = cachedTransform.Find("Arrows");
		if (arrows != null)
		{
			_arrows = arrows.GetComponentsInChildren<UISprite>(true);
			System.Array.Sort(_arrows, (a, b) => a.cachedTransform.localPosition.x.CompareTo(b.cachedTransform.localPosition.x));
		}
	}

	void Update()
	{
		if (_arrows.Length == 0)
		{
			return;
		}

		// one bright arrow goes along the row, from the first to the last
		float t = Mathf.Repeat(TimeControl.realTime, animDuration) / animDuration;
		float lit = t * _arrows.Length;
		for (int i = 0; i < _arrows.Length; ++i)
		{
			float glow = isDisabled ? 0f : 1f - Mathf.Clamp01(Mathf.Abs(i + 0.5f - lit));
			_arrows[i].alpha = Mathf.Lerp(animAlphaFrom, animAlphaTo, glow);
		}
	}
}
