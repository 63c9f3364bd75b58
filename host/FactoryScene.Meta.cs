// FactoryScene's meta parts: the booster popup, the shop (its tabs, packs and the billing
// listener), prestige, achievements, the leaderboard, the server test panel, cross-promotion with
// its remote settings, and the HUD buttons that open them. Rows the scripts make at run time come
// from prefabs (Loop.AssetBuilders).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Scenes;

public static partial class FactoryScene
{
    static partial void MetaPopups(Transform canvas, FactorySceneUI ui)
    {
        var boosters = Asset<BoosterScriptable>("Data/BoosterScriptable");
        var hud = canvas.Find("Hud");
        var purchaser = Add("Purchaser").AddComponent<Purchaser>();

        var shop = ShopPopup(canvas, boosters, purchaser);
        Wired("Shop", hud, 930, -170, () => shop.ShowPopup(3));
        ui.gardenUpgradeButton.GetComponent<Button>().onClick.AddListener(() => shop.ShowPopup(1));

        var booster = BoosterPopup(canvas, boosters);
        Wired("Shop", booster.transform, 300, -700, () => shop.ShowPopup(2));
        ui.showBoosterButton.onClick.AddListener(() => booster.ShowPopup(true));

        var prestige = PrestigePopup(canvas);
        Wired("Prestige", hud, 130, -340, () => prestige.ShowPopup("Prestige"));

        var achievements = AchievementPopup(canvas, boosters);
        ui.achievementButton.GetComponent<Button>().onClick.AddListener(achievements.ShowPopup);

        var leaderboard = LeaderBoard(canvas);
        Wired("Leaderboard", hud, 730, -340, () => leaderboard.SetActive(true));

        TestPanel(canvas);
        CrossPromote();
        Add("RemoteSettingConsumer").AddComponent<RemoteSettingConsumer>();
    }

    /// <summary>A button under a parent whose click calls the action (a persistent listener).</summary>
    static Button Wired(string name, Transform parent, float x, float y, UnityAction click)
    {
        var button = Button(name, parent, x, y);
        button.onClick.AddListener(click);
        return button;
    }

    /// <summary>A list's content: the rows a script adds are stacked by its layout group, the spacing apart.</summary>
    static RectTransform List(string name, Transform parent, float x, float y, float spacing)
    {
        var content = UI(name, parent, x, y);
        content.gameObject.AddComponent<VerticalLayoutGroup>().spacing = spacing;
        return content;
    }

    /// <summary>A booster's picture and its "x" text with its outline, as the booster rows show them.</summary>
    static RectTransform BoosterFace(string name)
    {
        var item = UI(name, null);
        Image("Image", item);
        Text("xNumber", item, 40, 40).gameObject.AddComponent<Outline>();
        Text("Timer", item, 0, -40);
        return item;
    }

    /// <summary>Running boosters in a column beside the owned ones (a fixed first child, then a row per id).</summary>
    static BoosterPopup BoosterPopup(Transform canvas, BoosterScriptable boosters)
    {
        var popup = Hidden(UI<BoosterPopup>("BoosterPopup", canvas, 540, 960));
        var p = popup.transform;
        popup.boosterScriptable = boosters;
        popup.usingBoosterContent = List("Using", p, -300, 600, 150);
        popup.noBoosterText = Text("NoBooster", p, -300, 600);
        popup.haveBoosterContent = List("Have", p, 200, 600, 150);
        Text("Title", popup.haveBoosterContent);
        popup.usingBoosterItemPref = Prefab("Prefabs/UsingBoosterItem", () =>
        {
            var item = BoosterFace("UsingBoosterItem");
            Text("TimerOrg", item, 0, -70);
            Hidden(Text("TimerHide", item));
            return item;
        });
        popup.boosterItemPref = Prefab("Prefabs/BoosterItem", () =>
        {
            var item = BoosterFace("BoosterItem");
            Text("Number", item, 0, -70);
            Button("UseButton", item, 0, -110);
            return item;
        });
        Wired("Close", p, 400, 800, popup.ClosePopup);
        var direct = Hidden(UI("DirectUsePopup", p));
        popup.directUsePopup = direct.gameObject;
        popup.valueText = Text("Value", direct, 0, 100);
        popup.directUseButton = Button("Use", direct, -150, -100);
        Wired("Close", direct, 150, -100, popup.CloseDirectUsePopup);
        return popup;
    }

    /// <summary>
    /// The shop, awake from the start (billing and ads confirm through ShopPopup.Instance) and hidden
    /// after its first frame. Its upgrade tab is the garden upgrades' popup, moved under it. The tabs
    /// are a toggle group.
    /// </summary>
    static ShopPopup ShopPopup(Transform canvas, BoosterScriptable boosters, Purchaser purchaser)
    {
        var shop = UI<ShopPopup>("ShopPopup", canvas, 540, 960);
        shop.gameObject.AddComponent<StartDeactive>();
        var s = shop.transform;
        shop.boosterScriptable = boosters;
        shop.gameObject.AddComponent<ToggleGroup>();
        (shop.bankToggle, shop.bankToggleLabel) = Tab("BankTab", s, -300, 800);
        (shop.boosterToggle, shop.boosterToggleLabel) = Tab("BoosterTab", s, 0, 800);
        (shop.upgradeToggle, shop.upgradeToggleLabel) = Tab("UpgradeTab", s, 300, 800);
        Wired("Close", s, 450, 880, shop.ClosePopup);

        shop.bankContent = UI("Bank", s);
        var packs = new (string name, UnityAction buy)[]
        {
            ("Free", shop.BuyFree), ("1", shop.BuyPack1), ("2", shop.BuyPack2), ("3", shop.BuyPack3),
            ("Most", shop.BuyMost), ("Best", shop.BuyBest), ("Starter", shop.BuyStarter), ("Special", shop.BuySpecial),
        };
        for (int i = 0; i < packs.Length; i++)
        {
            var (name, buy) = packs[i];
            int slot = Math.Min(i, 6);   // the special pack takes the starter's place
            var pack = UI("Pack" + name, shop.bankContent, -300 + slot % 3 * 300, 500 - slot / 3 * 350);
            Set(shop, "pack" + name, pack);
            Set(shop, $"pack{name}NumberText", Text("Number", pack, 0, 60));
            var button = Wired("Buy", pack, 0, -60, buy);
            if (name != "Free") Set(shop, $"pack{name}CostText", Text("Cost", button.transform));
            if (name == "Special") shop.packSpecialBuyButton = button;
            if (slot == 6)
                for (int b = 1; b <= 4; b++) Set(shop, $"pack{name}B{b}Text", Text("B" + b, pack, 150, 120 - b * 40));
        }
        Wired("RestorePurchases", shop.bankContent, 0, -700, purchaser.RestorePurchases);

        // The booster tab switches the scroll view two levels above its content.
        shop.boosterContent = List("Content", UI("Viewport", UI("Boosters", s)), 0, 600, 150);
        shop.boosterItemPref = Prefab("Prefabs/ShopBoosterItem", () =>
        {
            var item = BoosterFace("ShopBoosterItem");
            var buy = Button("BuyButton", item, 0, -100);
            Text("Cost", buy.transform);
            Hidden(Image("Arrow", buy.transform, 0, 60));
            return item;
        });
        shop.upgradeContent = canvas.Find("UpgradeFactoryPopup");
        shop.upgradeContent.SetParent(s);
        return shop;
    }

    /// <summary>A tab: a toggle drawn by an image, with its label, in its parent's toggle group.</summary>
    static (Toggle, Text) Tab(string name, Transform parent, float x, float y)
    {
        var toggle = Image(name, parent, x, y).gameObject.AddComponent<Toggle>();
        toggle.group = parent.GetComponent<ToggleGroup>();
        return (toggle, Text("Label", toggle.transform));
    }

    static PrestigePopup PrestigePopup(Transform canvas)
    {
        var popup = Hidden(UI<PrestigePopup>("PrestigePopup", canvas, 540, 960));
        popup.titleText = Text("Title", popup.transform, 0, 300);
        popup.prestigeText = Text("Value", popup.transform, 0, 100);
        Wired("Prestige", popup.transform, -150, -200, popup.Prestige);
        Wired("Close", popup.transform, 150, -200, popup.ClosePopup);
        return popup;
    }

    /// <summary>Its rows are made when first shown; each row is its own claim button.</summary>
    static AchievementPopup AchievementPopup(Transform canvas, BoosterScriptable boosters)
    {
        var popup = Hidden(UI<AchievementPopup>("AchievementPopup", canvas, 540, 960));
        popup.boosterScriptable = boosters;
        popup.gemSprite = Asset<Sprite>("Gem");
        popup.achievementContent = List("Content", popup.transform, 0, 600, 6);
        popup.achievementItemPref = Prefab("Prefabs/AchievementItem", () =>
        {
            // 56 px high, 6 apart: all 24 rows lie on the screen, the last at y 134.
            var row = (RectTransform)Button("AchievementItem", null).transform;
            row.sizeDelta = new Vector2(900, 56);
            Text("Name", row, -200, 14);
            Text("Description", row, -200, -14);
            Text("Progress", row, 100, 0);
            Text("Reward", row, 300, -14);
            Image("RewardImage", row, 300, 14);
            return row;
        });
        Wired("Close", popup.transform, 400, 800, popup.ClosePopup);
        return popup;
    }

    /// <summary>The leaderboard: a tab per board, each showing its scroll view (the first board's at first); it asks the server when first shown.</summary>
    static GameObject LeaderBoard(Transform canvas)
    {
        var board = Hidden(UI<LeaderBoard>("LeaderBoard", canvas, 540, 960));
        var tabbar = board.tabbar = UI<Tabbar>("Tabbar", board.transform, 0, 800);
        tabbar.gameObject.AddComponent<ToggleGroup>();
        string[] boards = { "World", "Friends" };
        for (int i = 0; i < boards.Length; i++)
        {
            var (tab, _) = Tab(boards[i], tabbar.transform, -150 + i * 300, 0);
            tab.isOn = i == 0;   // as the scene holds it, so before its listeners
            tab.onValueChanged.AddListener(_ => tabbar.TabbarHasChanged());
            tabbar.tabs.Add(tab);
            tabbar.tabsItem.Add(tab.transform);
            var view = UI<ScrollRect>(boards[i] + "View", board.transform);
            view.viewport = UI("Viewport", view.transform);
            view.content = List("Content", view.viewport, 0, 600, 20);
            tabbar.scrollView.Add(view);
            tab.onValueChanged.AddListener(view.gameObject.SetActive);
            view.gameObject.SetActive(i == 0);
        }
        board.itemPLayer = LeaderboardRow("Player", board.transform);
        board.itemPLayer.transform.localPosition = new Vector3(0, -700, 0);
        board.tabbarItem = Prefab("Prefabs/LeaderboardItem", () => LeaderboardRow("LeaderboardItem", null).transform);
        Wired("Close", board.transform, 400, 880, () => board.gameObject.SetActive(false));
        return board.gameObject;
    }

    static TabbarItem LeaderboardRow(string name, Transform parent)
    {
        var row = UI<TabbarItem>(name, parent);
        row.idBg = Image("IdBg", row.transform, -300, 0);
        row.idText = Text("Id", row.idBg.transform);
        row.levelText = Text("Level", row.transform, -150, 0);
        row.nameText = Text("Name", row.transform, 50, 0);
        row.houseValueText = Text("HouseValue", row.transform, 300, 0);
        return row;
    }

    /// <summary>The server test panel (a debug screen, off in the scene): input fields and a button per call.</summary>
    static void TestPanel(Transform canvas)
    {
        var test = Hidden(UI<TestUI>("TestUI", canvas, 540, 960));
        var t = test.transform;
        test.logText = Text("Log", t, 0, 600);
        string[] fields = { "username", "userid", "leaderboardid", "score", "location" };
        for (int i = 0; i < fields.Length; i++) Set(test, fields[i], UI<InputField>(fields[i], t, -250, 400 - i * 120));
        var calls = new (string, UnityAction)[]
        {
            ("Register", test.RegisterUser), ("GetUser", test.GetUserdata), ("UpdateUser", test.UpdateUserdata),
            ("PostScore", test.PostScore), ("GetLeaderboard", test.GetLeaderboard), ("AddProfile", test.AddProfile),
        };
        for (int i = 0; i < calls.Length; i++) Wired(calls[i].Item1, t, 250, 400 - i * 120, calls[i].Item2);
    }

    /// <summary>The cross-promotion canvas, kept across scenes and shown on the house map only (UIByScene): a game's title, text and picture, close and play.</summary>
    static void CrossPromote()
    {
        var promote = Canvas("XCrossPromote", 20);
        promote.tag = "HouseMapOnly";
        promote.gameObject.AddComponent<UIByScene>();
        promote.gameObject.AddComponent<CanvasScaler>();
        var p = promote.gameObject.AddComponent<XCrossPromote>();
        Text("Title", p.transform, 0, 300);
        Text("Desc", p.transform, 0, 200);
        Image("Image", p.transform);
        Wired("CloseButton", p.transform, 400, 800, p.Hide);
        Wired("PlayButton", p.transform, 0, -300, p.GotoGame);
    }
}
