// The shop, the bank, the boxes and the upgrades, touched from the Home screen as a player does.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// touches and looks-ups on the interface, as the start program's tap/show do
static class MenuTouch
{
    // a touch, then a second for what it starts (the texts type themselves in)
    public static void Tap(Component target, float seconds = 1f)
    {
        Assert.True(UICamera.Tap(target.gameObject), target.name + " takes no touch");
        World.Run(seconds);
    }

    // the active button under the UI camera whose labels read the given texts
    public static UIBaseButton Button(params string[] texts)
    {
        var button = Singleton.nui.uiCamera.GetComponentsInChildren<UIBaseButton>()
            .LastOrDefault(b => texts.All(t => b.GetComponentsInChildren<UILabel>().Any(l => l.text == t)));
        Assert.True(button != null, "no button " + string.Join(" ", texts));
        return button;
    }

    // a player past the first-time tutorial (as the save keeps it), the game started again at Home and the rate-me
    // prompt a player gets there put off
    public static void StartPastTheTutorial()
    {
        World.Boot();
        Singleton.playerInfo.stats.tutorialState = Tutorial.FinalStateName;
        Singleton.playerInfo.Save();
        World.Run(0.5f);
        World.Restart();
        World.StartAtHome();
        World.Run(1f);
        if (Window<TutorialInfoPopup>() != null) Tap(Button("LATER"));
        Assert.Equal(0, Singleton.nui.GetActivePopupsCount());
    }

    public static T Window<T>() where T : NUIWindow
    {
        return Singleton.nui.windowManager.FindActiveWindowOfType<T>();
    }

    public static string Text(Component root)
    {
        return string.Join("\n", root.GetComponentsInChildren<UILabel>().Select(l => l.text));
    }
}

public class ShopMenuTests
{
    public ShopMenuTests() { World.NewDevice(); }

    static StatsSave.Controller Stats { get { return Singleton.playerInfo.stats; } }

    static ShopScreen OpenShop(string homeButton)
    {
        MenuTouch.StartPastTheTutorial();
        MenuTouch.Tap(Singleton.nui.windowManager.FindActiveWindowOfType<HomeScreen>().transform.Find("Buttons/" + homeButton));
        return Assert.IsType<ShopScreen>(Singleton.nui.screen);
    }

    static CommonShopItemPlate Plate(ShopScreen shop, string itemId)
    {
        return shop.GetComponentsInChildren<CommonShopItemPlate>().Single(p => p.item.id == itemId);
    }

    static void OpenWeaponGroup(ShopScreen shop, WeaponData.Type type)
    {
        MenuTouch.Tap(shop.GetComponentsInChildren<WeaponTypePlate>().Single(p => p.GetWeaponType() == type));
    }

    [Fact]
    public void Each_shop_group_shows_the_plates_of_its_items()
    {
        var shop = OpenShop("WeaponsButton");
        var types = shop.GetComponentsInChildren<WeaponTypePlate>().Select(p => p.GetWeaponType().Value).ToList();
        Assert.Equal(new[] { WeaponData.Type.Smg, WeaponData.Type.Shotgun, WeaponData.Type.Railgun, WeaponData.Type.Plasma, WeaponData.Type.Machinegun }, types);

        foreach (var type in types)
        {
            OpenWeaponGroup(shop, type);
            var expected = Singleton.shopData.shopConfig.FindGroup(type.ToShopGroupName()).rawItemRefs
                .Where(r => (r.visible ?? true) || (r.item as WeaponShopItem).IsPurchased()).Select(r => r.item.id);
            Assert.Equal(expected, shop.GetComponentsInChildren<WeaponShopItemPlate>().Select(p => p.item.id));
            MenuTouch.Tap(MenuTouch.Window<HomeOverlay>().backButtonTransform.GetComponent<UIBaseButton>());
        }

        shop = OpenShopItemsFromHome();
        var plates = shop.GetComponentsInChildren<CommonShopItemPlate>().ToList();
        Assert.Equal(Singleton.shopData.shopConfig.FindGroup("consumables").rawItemRefs.Select(r => r.item.id), plates.Select(p => p.item.id));
        Assert.Equal(plates.Select((p, i) => (i + 1).ToString()), plates.Select(p => p.numberLabel.text));   // separators uncounted
        Assert.Contains(plates, p => p is ConsumableShopItemPlate && p.item is ConsumableShopItem && !(p.item is BoxShopItem));
        Assert.DoesNotContain(plates, p => p.item is AbilityShopItem);   // the screen cannot select an ability
        Assert.Contains(plates, p => p.item is BoxShopItem);
        Assert.Contains(plates, p => p.item is PackShopItem);
        World.NoExceptions();
    }

    static ShopScreen OpenShopItemsFromHome()
    {
        MenuTouch.Tap(MenuTouch.Window<HomeOverlay>().backButtonTransform.GetComponent<UIBaseButton>());
        MenuTouch.Tap(MenuTouch.Window<HomeScreen>().transform.Find("Buttons/ConsumablesButton"));
        return Assert.IsType<ShopScreen>(Singleton.nui.screen);
    }

    [Fact]
    public void A_weapon_bought_for_soft_currency_is_owned_and_the_other_can_be_equipped_again()
    {
        var shop = OpenShop("WeaponsButton");
        Stats.EarnMoney("soft", 1000, "test", "test");
        int soft = Stats.softCurrency;
        OpenWeaponGroup(shop, WeaponData.Type.Shotgun);

        MenuTouch.Tap(Plate(shop, "shotgun1"));
        MenuTouch.Tap(MenuTouch.Button("BUY", "[8ce659]$2,500"));

        Assert.Equal(soft - 2500, Stats.softCurrency);
        Assert.True(Singleton.playerInfo.weapons.HasWeapon("shotgun1"));
        Assert.Equal("shotgun1", Singleton.playerInfo.weapons.GetEquippedWeapon());
        Assert.Equal("Equipped", Plate(shop, "shotgun1").statusLabel.text);

        MenuTouch.Tap(MenuTouch.Window<HomeOverlay>().backButtonTransform.GetComponent<UIBaseButton>());
        OpenWeaponGroup(shop, WeaponData.Type.Smg);
        MenuTouch.Tap(Plate(shop, "smg1"));
        MenuTouch.Tap(MenuTouch.Button("EQUIP"));
        Assert.Equal("smg1", Singleton.playerInfo.weapons.GetEquippedWeapon());
        Assert.True(Singleton.playerInfo.weapons.HasWeapon("shotgun1"));
        World.NoExceptions();
    }

    [Fact]
    public void A_purchase_without_enough_money_is_refused_and_the_offered_box_costs_its_price_or_leads_to_the_next_offer()
    {
        var shop = OpenShop("WeaponsButton");
        int soft = Stats.softCurrency, hard = Stats.hardCurrency;

        // hard currency: the bank opens
        OpenWeaponGroup(shop, WeaponData.Type.Smg);
        MenuTouch.Tap(Plate(shop, "smg2"));
        MenuTouch.Tap(MenuTouch.Button("BUY", "[ffcc33]G40"));
        Assert.False(Singleton.playerInfo.weapons.HasWeapon("smg2"));
        var bank = MenuTouch.Window<BankPopup>();
        Assert.NotNull(bank);
        Assert.Equal(Singleton.shopData.shopConfig.FindGroup("iaps").itemRefs.Count, bank.GetComponentsInChildren<IAPShopItemPlate>().Length);
        MenuTouch.Tap(bank.transform.Find("Right/CloseButton"));

        // soft currency: the game offers a box instead
        MenuTouch.Tap(MenuTouch.Window<HomeOverlay>().backButtonTransform.GetComponent<UIBaseButton>());
        OpenWeaponGroup(shop, WeaponData.Type.Shotgun);
        MenuTouch.Tap(Plate(shop, "shotgun1"));
        MenuTouch.Tap(MenuTouch.Button("BUY", "[8ce659]$2,500"));
        Assert.False(Singleton.playerInfo.weapons.HasWeapon("shotgun1"));
        Assert.Contains("NOT ENOUGH", MenuTouch.Text(MenuTouch.Window<TutorialInfoPopup>()));
        Assert.Equal(soft, Stats.softCurrency);
        Assert.Equal(hard, Stats.hardCurrency);
        Assert.Equal("smg1", Singleton.playerInfo.weapons.GetEquippedWeapon());

        // YES buys the offered RP box with its price and opens it once
        int rp = Stats.rp, boxPrice = ((BoxShopItem)Singleton.shopData.GetShopItem("mysteryBoxRp")).price;
        MenuTouch.Tap(MenuTouch.Button("YES"));
        Assert.Equal(rp - boxPrice, Stats.rp);
        Assert.True(World.RunUntil(() => MenuTouch.Text(MenuTouch.Window<BoxPopup>()).Contains("You got: ")));
        MenuTouch.Tap(MenuTouch.Button("Get reward"));
        Assert.Null(MenuTouch.Window<BoxPopup>());
        Assert.Equal(0, Stats.GetMysteryBoxSpinCount("mysteryBoxRp"));

        // without the box's RP, YES opens nothing and offers the next box
        Stats.SpendMoney("soft", Stats.softCurrency, "test", "test");
        Stats.SpendRP(Stats.rp, "test", "test");
        MenuTouch.Tap(MenuTouch.Button("BUY", "[8ce659]$2,500"));
        MenuTouch.Tap(MenuTouch.Button("YES"));
        Assert.Null(MenuTouch.Window<BoxPopup>());
        Assert.Contains("NOT ENOUGH [59bfff]RP", MenuTouch.Text(MenuTouch.Window<TutorialInfoPopup>()));
        Assert.Equal(0, Stats.GetMysteryBoxSpinCount("mysteryBoxRp"));
        Assert.Equal(hard, Stats.hardCurrency);
        World.NoExceptions();
    }

    [Fact]
    public void A_consumable_bought_adds_to_its_count()
    {
        var shop = OpenShop("ConsumablesButton");
        int medkits = Singleton.playerInfo.consumables.GetConsumableCount("medkit");
        int soft = Stats.softCurrency;

        MenuTouch.Tap(Plate(shop, "medkit1"));
        MenuTouch.Tap(MenuTouch.Button("BUY", "[8ce659]$300"));

        Assert.Equal(medkits + 1, Singleton.playerInfo.consumables.GetConsumableCount("medkit"));
        Assert.Equal(soft - 300, Stats.softCurrency);
        Assert.Contains("OWNED: " + (medkits + 1), shop.transform.Find("Right/Description/Label").GetComponent<UILabel>().text);
        World.NoExceptions();
    }

    [Fact]
    public void A_bought_mystery_box_opens_and_gives_its_item_to_the_save()
    {
        var shop = OpenShop("ConsumablesButton");
        int soft = Stats.softCurrency, hard = Stats.hardCurrency, rp = Stats.rp, xp = Stats.xp;
        int medkits = Singleton.playerInfo.consumables.GetConsumableCount("medkit");

        MenuTouch.Tap(Plate(shop, "mysteryBoxHard"));
        MenuTouch.Tap(MenuTouch.Button("BUY", "[ffcc33]G15"));
        var box = MenuTouch.Window<BoxPopup>();
        Assert.NotNull(box);
        Assert.True(World.RunUntil(() => MenuTouch.Text(box).Contains("You got: ")));
        string got = MenuTouch.Text(box).Split(new[] { "You got: " }, StringSplitOptions.None)[1].Split('\n')[0];
        MenuTouch.Tap(MenuTouch.Button("Get reward"));
        Assert.Null(MenuTouch.Window<BoxPopup>());

        Assert.Equal(0, Stats.GetMysteryBoxSpinCount("mysteryBoxHard"));
        var content = BoxData.AllInBox("mysteryBoxHard").Single(b => b.GetItemName() == got);
        switch (content.item)
        {
            case "sc": Assert.Equal(soft + content.amount, Stats.softCurrency); break;
            case "hc": Assert.Equal(hard - 15 + content.amount, Stats.hardCurrency); break;
            case "rp": Assert.Equal(rp + content.amount, Stats.rp); break;
            case "xp": Assert.Equal(xp + content.amount, Stats.xp); break;
            case "medkit1": Assert.Equal(medkits + content.amount, Singleton.playerInfo.consumables.GetConsumableCount("medkit")); break;
            default: Assert.True(Singleton.playerInfo.weapons.HasWeapon(content.item), got); break;
        }
        if (content.item != "hc") Assert.Equal(hard - 15, Stats.hardCurrency);
        World.NoExceptions();
    }

    [Fact]
    public void An_in_app_pack_goes_to_the_store_which_answers_unpaid_and_nothing_is_given()
    {
        MenuTouch.StartPastTheTutorial();
        int hard = Stats.hardCurrency, soft = Stats.softCurrency;
        var bank = BankPopup.Open(0);
        World.Run(1f);

        var plate = bank.GetComponentsInChildren<IAPShopItemPlate>()[1];
        Assert.True(UICamera.Tap(plate.gameObject));
        Assert.NotNull(MenuTouch.Window<IAPBuyPopup>());
        Assert.True(World.RunUntil(() => MenuTouch.Window<IAPBuyPopup>() == null));

        var info = MenuTouch.Window<InfoPopup>();
        Assert.NotNull(info);
        Assert.Contains("Your purchase failed. Please try again later.", MenuTouch.Text(info));
        World.Run(1f);
        Assert.Equal(hard, Stats.hardCurrency);
        Assert.Equal(soft, Stats.softCurrency);
        World.NoExceptions();
    }

    static UpgradeScreen OpenSuitUpgrades()
    {
        MenuTouch.StartPastTheTutorial();
        MenuTouch.Tap(MenuTouch.Window<HomeScreen>().transform.Find("Right/Objects/SuitItemPlate/Button1"));
        return Assert.IsType<UpgradeScreen>(Singleton.nui.screen);
    }

    static UpgradeTreeNodePlate Node(UpgradeScreen screen, string nodeId)
    {
        return screen.GetComponentsInChildren<UpgradeTreeNodePlate>().Single(p => p.node.nodeId == nodeId);
    }

    [Fact]
    public void A_suit_node_bought_and_completed_raises_the_health()
    {
        var screen = OpenSuitUpgrades();
        var upgrades = Singleton.playerInfo.upgrades;
        float health = upgrades.GetSummaryStatsUpgrade().playerHealth;
        int soft = Stats.softCurrency, hard = Stats.hardCurrency;

        MenuTouch.Tap(Node(screen, "1"));
        MenuTouch.Tap(screen.button1);
        Assert.Equal(soft - 500, Stats.softCurrency);
        Assert.Equal(UpgradeTreeNodePlate.State.Upgrading, Node(screen, "1").state);

        MenuTouch.Tap(screen.button2);   // COMPLETE NOW
        Assert.Equal(hard - 5, Stats.hardCurrency);
        Assert.Equal(UpgradeTreeNodePlate.State.Upgraded, Node(screen, "1").state);
        Assert.Equal(health + 100, upgrades.GetSummaryStatsUpgrade().playerHealth);
        World.Run(3f);
        Assert.Equal("COMPLETED", screen.transform.Find("Right/StateLabel").GetComponent<UILabel>().text);

        World.Restart();
        World.Boot();
        Assert.Equal(health + 100, Singleton.playerInfo.upgrades.GetSummaryStatsUpgrade().playerHealth);
        World.NoExceptions();
    }

    [Fact]
    public void A_weapons_ammunition_stays_when_a_later_node_of_its_tree_completes()
    {
        MenuTouch.StartPastTheTutorial();
        var upgrades = Singleton.playerInfo.upgrades;
        foreach (var nodeId in new[] { "6", "7" })   // Ammunition (ArmorPiercing), then Heat sink (no ammunition)
        {
            upgrades.RunUpgrade("smg1", Singleton.data.upgradeTrees["smgTree"].GetNode(nodeId)).Complete();
            upgrades.Update(true);
        }
        Assert.Equal(WeaponData.AmmoType.ArmorPiercing, Singleton.data.weapons["smg1"].ammunition);
        World.NoExceptions();
    }

    [Fact]
    public void A_node_is_refused_without_money_and_nothing_starts()
    {
        var screen = OpenSuitUpgrades();
        Stats.SpendMoney("soft", Stats.softCurrency - 499, "test", "test");

        MenuTouch.Tap(Node(screen, "1"));
        MenuTouch.Tap(screen.button1);

        Assert.Equal(499, Stats.softCurrency);
        Assert.Equal(UpgradeTreeNodePlate.State.Available, Node(screen, "1").state);
        Assert.Null(Singleton.playerInfo.upgrades.GetUpgrade("player", Node(screen, "1").node));
        Assert.NotNull(MenuTouch.Window<TutorialInfoPopup>());
        World.NoExceptions();
    }

    [Fact]
    public void A_breakthrough_attempt_in_the_chance_popup_fails_or_completes_the_node_by_its_chance()
    {
        MenuTouch.StartPastTheTutorial();
        var tree = Singleton.data.upgradeTrees["smgTree"];
        tree.GetNode("1").CompleteUpgrade("smg1");
        tree.GetNode("2").CompleteUpgrade("smg1");
        World.Run(0.5f);
        Assert.True(tree.GetNode("2").IsCompleted("smg1"));
        float btHealth = Stats.hpFromBTNodes;

        MenuTouch.Tap(MenuTouch.Window<HomeScreen>().transform.Find("Right/Objects/WeaponShopItemPlate/Button1"));
        var screen = Assert.IsType<UpgradeScreen>(Singleton.nui.screen);
        Assert.StartsWith("Power: 125 ", screen.transform.Find("PowerLabel").GetComponent<UILabel>().text);   // 100, +15 +10 from the nodes
        var bt = Node(screen, "4");
        Assert.True(bt.IsBreakthroughNode());

        // whatever is drawn, a node without chance fails, and an attempt whose chance is not drawn succeeds
        var node = tree.GetNode("4");
        node.successChanceMin = node.successChanceMax = 0;
        foreach (bool sure in new[] { false, true })
        {
            Stats.EarnMoney("soft", 2000, "test", "test");
            Stats.EarnRP(10, "test", "test");
            int soft = Stats.softCurrency, rp = Stats.rp;
            MenuTouch.Tap(bt);
            Assert.True(World.RunUntil(() => screen.button1.gameObject.activeInHierarchy));
            MenuTouch.Tap(screen.button1);   // ATTEMPT
            var chance = MenuTouch.Window<ChanceUpgradePopup>();
            Assert.NotNull(chance);
            MenuTouch.Tap(chance.transform.Find("CenterBlock/PlusButton"));
            MenuTouch.Tap(chance.transform.Find("CenterBlock/PlusButton"));
            int optional = chance.optionalPrice;
            Assert.True(optional > 0);
            chance.isRPAffectSuccessChance = !sure;
            MenuTouch.Tap(chance.transform.Find("AttemptButton"));

            Assert.Null(MenuTouch.Window<ChanceUpgradePopup>());
            Assert.Equal(soft - 2000, Stats.softCurrency);
            Assert.Equal(rp - optional, Stats.rp);
            World.Run(4f);
            if (!sure) Assert.Equal(UpgradeTreeNodePlate.State.Available, bt.state);
        }

        // the success completes the node at once: its button takes nothing again
        Assert.True(node.IsCompleted("smg1"));
        Assert.Equal(UpgradeTreeNodePlate.State.Upgraded, bt.state);
        Assert.Equal("COMPLETED", screen.transform.Find("Right/StateLabel").GetComponent<UILabel>().text);
        Assert.Equal(btHealth + UpgradeTreeData.BreakThroughHPBonus, Stats.hpFromBTNodes);
        int softAfter = Stats.softCurrency, hardAfter = Stats.hardCurrency;
        UICamera.Tap(screen.button1.gameObject);
        World.Run(1f);
        Assert.Equal(softAfter, Stats.softCurrency);
        Assert.Equal(hardAfter, Stats.hardCurrency);
        Assert.Equal(btHealth + UpgradeTreeData.BreakThroughHPBonus, Stats.hpFromBTNodes);
        World.NoExceptions();
    }
}
