/*
 * Shows a weapon type header with an icon, a localized name and two side lines. Clicks report a
 * null item, and Init ignores its argument. The type comes only from SetType, and GetWeaponType
 * returns null until SetType is called.
 */
using System;
using UnityEngine;
using Zenmetor.Plugins.AChartEngine;
using Zenmetor.Localization;

public class WeaponTypePlate : BaseShopItemPlate
{
    public UISprite typeIcon;
    public UISprite lineLeft;
    public UISprite lineRight;
    public UILabel nameLabel;

    private WeaponData.Type? _weaponType;

    protected override void Awake()
    {
        base.Awake();

        this.GetComponent<UIBaseButton>().onClick += () => 
        {
            if (onClick != null)
            {
                onClick(null);
            }
        };
    }

    public override void Init(BaseShopItem item)
    {
    }

    public void SetWidth(float width)
    {
        // Places the lines at ±width/2 and sets the collider to the same width. For example, width
        // 400 puts the lines at -200 and 200.
        Util.SetLocalX(lineLeft.cachedTransform, -width / 2F);
        Util.SetLocalX(lineRight.cachedTransform, width / 2F);
		_collider.size = new Vector3(width, _collider.size.y, _collider.size.z);
    }

    public void SetType(WeaponData.Type type)
    {
        _weaponType = type;
        // The sprite name is the enum name followed by "Type", and the icon is then resized to 1.5
        // times the sprite's size.
        typeIcon.spriteName = type.ToString() + "Type";
        UIUtil.ResizeToSpriteSize(typeIcon, 1.5F);

        nameLabel.text = type.ToLocalizedName(true);
    }

    public WeaponData.Type? GetWeaponType()
    {
        return _weaponType;
    }
}
