/*
 * Specializes the common plate for a WeaponShopItem. It keeps its own typed item reference and
 * writes an equipped, bought or placeholder status into the soft price label before the base
 * refresh lets the item finish the layout.
 */
using Zenmetor.Plugins.AChartEngine;
using Zenmetor.Localization;
using UnityEngine;

public class WeaponShopItemPlate : CommonShopItemPlate
{
    private UILabel _powerLabel;

    public WeaponShopItem item { get; private set; }

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Init(BaseShopItem item)
    {
        // Assigned before base.Init, because base.Init calls RefreshState and the override reads
        // this typed item.
        this.item = (item as WeaponShopItem);

        base.Init(item);
    }

    protected override void RefreshState()
    {
        if (item.IsEquipped())
        {
            priceSoftLabel.text = "Equipped";
        }
        else if (item.IsBought())
        {
            priceSoftLabel.text = "Bought";
        }
        else
        {
            priceSoftLabel.text = ".......";
        }

        // The base refresh runs last, after the status label has been written.
        base.RefreshState();
    }
}
