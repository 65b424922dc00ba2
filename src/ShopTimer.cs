using System;
using UnityEngine;

/// The time left of a shop plate's sale, on its label (on the timer's object or under it).
public class ShopTimer : MonoBehaviour
{
	private UILabel _label;
	private CommonShopItemPlate _plate;

	void Awake()
	{
		_label = GetComponentInChildren<UILabel>();
	}

	void Update()
	{
		if (_plate == null)
		{
			_plate = gameObject.FindComponentUpwards<CommonShopItemPlate>();
		}

		CommonShopItem item = _plate != null ? _plate.item : null;
		long ticks = item != null ? item.overrideTimeLeft.Ticks : 0;

		if (ticks > 0)
		{
			TimeSpan left = new TimeSpan(ticks);
			_label.text = string.Format("{0:00} : {1:00} : {2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
		}
		else
		{
			_label.text = string.Empty;
		}
	}

	public void AddAppearAnimations(ref UIAnimationList anims, float delay)
	{
		anims.Add(_label.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3F, 0.4F, Interpolators.EasingType.Linear));
		anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_label.gameObject)).Setup(delay + 0.4F, 0.4F, Interpolators.EasingType.Linear));
	}
}
