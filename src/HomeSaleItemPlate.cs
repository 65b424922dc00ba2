/*
 * Shows a home screen plate for one on-sale shop item with a countdown, and hides the plate when
 * no item qualifies. Init scans every shop group except "iaps", picks one visible, unpurchased
 * sale item by discount rules, fills the labels, and wires the button to open the shop at that
 * item. Update redraws the countdown and calls Refresh, which stops animations and reruns Init,
 * once the time left reaches zero. PlayAppearAnimation collects its staggered animations in _anims
 * so they can be stopped together.
 */
using UnityEngine;

using System;

using Zenmetor.Localization;

public class HomeSaleItemPlate : MonoBehaviour 
{
	public UIBaseButton button;
    public UILabel nameLabel;
    public UILabel saleLabel;
    public UILabel timerLabel;

    /// <summary>
    /// These fields are not cleared when Init starts, so during a scan _commonShopItem holds the
    /// last chosen common item, possibly from an earlier Init.
    /// </summary>
    private CommonShopItem _commonShopItem;
    private IAPShopItem _iapShopItem;

    UIAnimationList _anims = new UIAnimationList(16);

    public void Init()
    {
        ShopConfigItem saleItem = null;
        ShopConfigGroup saleGroup = null;
        WeaponShopItem weaponItem = null;
        PackShopItem packItem = null;

		foreach (ShopConfigGroup group in Singleton.shopData.shopConfig.groups)
		{
            if (group.id == "iaps")
                continue;
            
            foreach (ShopConfigGroup.Reference iterItemRef in group.rawItemRefs)
            {
                WeaponShopItem iterWeaponItem = iterItemRef.item as WeaponShopItem;
                PackShopItem iterPackItem = iterItemRef.item as PackShopItem;
                CommonShopItem iterCommonItem = iterItemRef.item as CommonShopItem;
                IAPShopItem iterIapItem = iterItemRef.item as IAPShopItem;

                // A null visibility means there is no override. Only an explicit false hides the
                // item.
                if (iterItemRef.visible != null && !iterItemRef.visible.Value)
                    continue;

                if (iterWeaponItem != null && iterWeaponItem.IsPurchased())
                    continue;

                if (iterPackItem != null && iterPackItem.IsPurchased())
                    continue;

                // An item stays a candidate only if it is a common item on sale or an IAP item on
                // sale.
                if (iterCommonItem == null || !iterCommonItem.IsOnSale())
                {
                    if (iterIapItem == null || !iterIapItem.IsOnSale())
                    {
                        continue;
                    }
                }

                // The first candidate is taken outright. After that, a pack replaces the choice
                // when its stored discount is below 100 and no pack is chosen yet or the chosen
                // pack's value is higher. A non-pack common item replaces the choice only when no
                // pack is involved and the chosen common value is higher. With nullable values,
                // any comparison with null is false, so in that case the current choice is kept.
                if (saleItem != null)
                {
                    if (iterPackItem != null && iterPackItem.saleDiscount != null && iterPackItem.saleDiscount < 100 && (packItem == null || packItem.saleDiscount > iterPackItem.saleDiscount))
                    {
                    }
                    else
                    {
                        if (iterPackItem == null && packItem == null && iterCommonItem != null)
                        {
                            if (_commonShopItem != null && !(_commonShopItem.saleDiscount > iterCommonItem.saleDiscount))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                }

                saleGroup = group;
                saleItem = iterItemRef.item;

                weaponItem = saleItem as WeaponShopItem;
                packItem = saleItem as PackShopItem;
                _commonShopItem = saleItem as CommonShopItem;
                _iapShopItem = saleItem as IAPShopItem;
            }
        }

        if (saleItem != null && saleGroup != null)
        {
            gameObject.SetActive(true);
            // The lambda captures the chosen group and item. The shop is told to return to the
            // home screen.
            button.onClick = () => Singleton.nui.OpenShopScreenAndSelectItem(saleGroup.id, saleItem.id, Singleton.nui.OpenHomeScreen);

            // If none of these cases match, the name label keeps its previous text.
            if (packItem != null && packItem.IsOnSpecialActive())
                nameLabel.text = Strings.GetString("SPECIAL WEAPONS SALE!");
            else if (weaponItem != null)
                nameLabel.text = Strings.GetString("WEAPONS SALE!");
            else if (_commonShopItem != null)
                nameLabel.text = Strings.GetString("SALE!");

            if (_commonShopItem != null || _iapShopItem != null)
            {
                // The label shows 100 minus the stored value, so a stored 70 reads "30% OFF NOW!".
                // The common item's value takes precedence over the IAP's discountPercent.
                saleLabel.text = Strings.GetStringFormat("{0}% OFF NOW!", (_commonShopItem != null ? _commonShopItem.saleDiscount : _iapShopItem.discountPercent) != null ? 100 - ( _commonShopItem != null ? _commonShopItem.saleDiscount : _iapShopItem.discountPercent ) : null);

                long ticks = (_commonShopItem != null ? _commonShopItem.overrideTimeLeft.Ticks : _iapShopItem.overrideTimeLeft.Ticks);

                if (ticks > 0)
                {
                    DateTime saleDate = new DateTime(ticks);

                    // Remaining ticks become a date counted from day 1, so Day − 1 is whole days.
                    // For example, 1 day, 5 h, 3 min and 9 s gives Day 2, Hour 5 and shows "29 :
                    // 03 : 09".
                    int hours = (saleDate.Day > 1 ? (saleDate.Day - 1) * 24 : 0) + saleDate.Hour;
                
                    timerLabel.text = string.Format("{0:00} : {1:00} : {2:00}", hours, saleDate.Minute, saleDate.Second);
                }
            }
        }
		else
		{
			gameObject.SetActive(false);
		}
    }

	private void Refresh ()
	{
		// Animations are stopped before the item is chosen again.
		StopAllAnimations ();
		
		Init ();
	}

    void Update()
    {
        if (!gameObject.activeInHierarchy && timerLabel == null)
            return;

        // With no item chosen there is no timer to update.
        if (_commonShopItem == null && _iapShopItem == null)
            return;

        long ticks = (_commonShopItem != null ? _commonShopItem.overrideTimeLeft.Ticks : _iapShopItem.overrideTimeLeft.Ticks);

        if (ticks > 0)
        {
            DateTime saleDate = new DateTime(ticks);

            int hours = (saleDate.Day > 1 ? (saleDate.Day - 1) * 24 : 0) + saleDate.Hour;

            timerLabel.text = string.Format("{0:00} : {1:00} : {2:00}", hours, saleDate.Minute, saleDate.Second);
        }
        else 
        {
            // Runs again on every frame in which the chosen item's time left is zero or below.
            Refresh ();
        }
    }

	public void StopAllAnimations()
	{
		_anims.StopAndClear();
	}

	public virtual void PlayAppearAnimation(float delay)
    {
		// Without advanced UI animations, the widgets keep their current state.
		if (!Singleton.quality.AdvancedUIAnimations)
			return;
		
        StopAllAnimations();

		// Timeline for delay d: labels fade in over 0.2 s and the button grows over 0.4 s from d.
		// Name and sale text type in at d+0.3 and distort at d+0.4, and the timer types at d+0.5
		// and distorts at d+0.7.
		UIAnimationAlpha alpha = gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1, delay, 0.2f, Interpolators.EasingType.Linear);
		alpha.animateChildren = false;
		// The fade starts at 0.01 and is multiplied into each widget's own alpha. It touches only
		// the three listed widgets, not their children.
		alpha.multiplyOriginal = true;
		alpha.AddWidget(nameLabel);
		alpha.AddWidget(saleLabel);
		alpha.AddWidget(timerLabel);

		_anims.Add(alpha);
		
		_anims.Add(button.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
		
		_anims.Add(nameLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
		// Distortion components are reused through GetOrAddComponent, while the typing and scale
		// components are added anew on every call.
		_anims.Add(AnimationPresets.SetupPresetForText(nameLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
		
		_anims.Add(saleLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
		_anims.Add(AnimationPresets.SetupPresetForText(saleLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
		
		_anims.Add(timerLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.5f, 0.4f, Interpolators.EasingType.Linear));
		_anims.Add(AnimationPresets.SetupPresetForText(timerLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.7f, 0.4f, Interpolators.EasingType.Linear));
        
		_anims.Play();
    }
}
