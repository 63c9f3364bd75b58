/*
 * Drives the meta features through taps on the running factory scene. It covers boosters in their
 * popup, the shop and its store purchases, prestige, achievements, the leaderboard and debug
 * server panel against the game's client, the cloud save choice and cross-promotion. Each test
 * starts the game, most with a change to the starting player data, then taps screen positions
 * through Loop. It then reads the player data, the UI texts and the saved file. Purchase and ad
 * calls are checked through the log that Logged collects while its action runs. The UI and popups
 * are read through their static Instance on every use, since prestige replaces the scene's UI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>E. Meta: boosters, shop and billing, prestige, achievements, leaderboard, server panel, cloud save, cross-promotion.</summary>
public class MetaTests : GameTest
{
    /// <summary>
    /// Read anew on each use, so after a reload the current instance is returned.
    /// </summary>
    static FactorySceneUI UI => FactorySceneUI.Instance;
    /// <summary>
    /// Machines are numbered from 1 here, while the list counts from 0.
    /// </summary>
    static FactoryMachine Machine(int id) => FactoryManager.Instance.factoryMachines[id - 1];
    static XGameClient Server => XGameClient.Instance;

    /// <summary>A tap on the object's screen position.</summary>
    static void Tap(Component c) => Loop.Click(c.transform.position);

    /// <summary>A frame on (the layout places the rows the scripts made at run time), a tap on a row's button.</summary>
    static void Press(Component c)
    {
        Loop.Tick(1f / 30f);
        Tap(c);
    }

    /// <summary>
    /// Top-level buttons are found by name under the UI's Hud child.
    /// </summary>
    static Transform Hud(string button) => UI.transform.Find("Hud/" + button);
    static Transform Row(Transform content, string name) => content.Find(name);
    static string TextOf(Transform row, string child) => row.Find(child).GetComponent<Text>().text;
    /// <summary>
    /// Names of the direct children, in their hierarchy order.
    /// </summary>
    static string[] Names(Transform content) => content.Cast<Transform>().Select(t => t.name).ToArray();

    /// <summary>
    /// An owned booster whose length is given both in seconds and as an end time counted from now,
    /// written in DateTime's default string form.
    /// </summary>
    static BoosterData Owned(string id, int x, double seconds, bool direct = false) =>
        new BoosterData { id = id, x = x, dRemainingSeconds = seconds, directUse = direct, timeRemaining = DateTime.Now.AddSeconds(seconds).ToString() };

    [Fact]
    public void BoostersAreListedUsedAndExpiredOnesGo()
    {
        StartWith(pd =>
        {
            pd.houseValue.value = 3600;
            pd.houseValue.level = 5;   // the booster button shows from level 5
            pd.haveBoosters.AddRange(new[] { Owned("Booster_1.1", 2, 300), Owned("Booster_1.1", 2, 300), Owned("Booster_2.1", 1, 3600, true) });
            pd.usingBoosters.Add(new BoosterData { id = "Booster_4.1", x = 4, timeRemaining = DateTime.Now.AddSeconds(-1).ToString() });
        });
        // The running booster that had already ended is gone once the game has started.
        Assert.Empty(PD.usingBoosters);
        Assert.True(UI.boosterPlus.activeSelf);

        Tap(UI.showBoosterButton);
        var popup = BoosterPopup.Instance;
        // With nothing running, the popup shows its empty notice.
        Assert.True(popup.noBoosterText.gameObject.activeSelf);
        // The two owned Booster_1.1 copies share one row after the title row; rows are named by
        // booster id.
        Assert.Equal(new[] { "Title", "Booster_1.1", "Booster_2.1" }, Names(popup.haveBoosterContent));
        // That row counts both copies and shows the x2 factor, with 300 seconds written as five
        // minutes.
        Assert.Equal(new[] { "2 left", "x2", "05m" }, new[] { "Number", "xNumber", "Timer" }.Select(c => TextOf(Row(popup.haveBoosterContent, "Booster_1.1"), c)));

        Press(Row(popup.haveBoosterContent, "Booster_1.1").Find("UseButton"));
        Tap(popup.directUseButton);

        // Using one copy starts exactly one running booster, ending about 300 seconds after the
        // use.
        var used = PD.usingBoosters.Single();
        Assert.InRange((DateTime.Parse(used.timeRemaining) - DateTime.Now).TotalSeconds, 298, 300);   // kept to the second
        Assert.Equal("1 left", TextOf(Row(popup.haveBoosterContent, "Booster_1.1"), "Number"));
        Assert.Equal("05m", TextOf(Row(popup.usingBoosterContent, "Booster_1.1"), "TimerOrg"));
        // Two seconds pass with the x2 booster running.
        Loop.Run(2f);
        Assert.Equal(6, PD.machineStorage.materials[0]);   // 3 a cycle, doubled
        Assert.Equal("x2", UI.booster1ValueText.text);

        // One hour of the current gold rate, which the direct-use booster pays out at once.
        double gold = PD.gold.value, coins = 3600 * UI.GetCurrentGoldPerSec();
        Press(Row(popup.haveBoosterContent, "Booster_2.1").Find("UseButton"));
        // The offer formats the sum with the UI's own suffix list.
        Assert.Equal("You will get " + UI.templateList.ParseToString(coins) + " coin for 01 hours?", popup.valueText.text);
        Tap(popup.directUseButton);

        // Compared to six decimal places.
        Assert.Equal(gold + coins, PD.gold.value, 6);
        // The direct-use booster is spent and one Booster_1.1 copy is left.
        Assert.Equal(new[] { "Booster_1.1" }, PD.haveBoosters.Select(b => b.id));
    }

    [Fact]
    public void AnExpiredBoosterLeavesTheRowOfARunningBoosterWithALongerIdAsItIs()
    {
        StartWith(pd => { pd.houseValue.value = 3600; pd.houseValue.level = 5; });
        // These are added after the start, so the start-up check has not seen them.
        PD.usingBoosters.Add(new BoosterData { id = "Booster_1.1", x = 2, timeRemaining = DateTime.Now.AddSeconds(-1).ToString() });
        // Booster_1.1 is a prefix of Booster_1.12, so the expired booster's row has to be matched
        // by its whole id.
        PD.usingBoosters.Add(new BoosterData { id = "Booster_1.12", x = 2, timeRemaining = DateTime.Now.AddSeconds(300).ToString() });

        Tap(UI.showBoosterButton);
        Loop.Tick(1f / 30f);
        // Only the running booster keeps a row.
        Assert.Equal(new[] { "Booster_1.12" }, Names(BoosterPopup.Instance.usingBoosterContent));
    }

    [Fact]
    public void TheShopSellsBoostersForGemsWhileNoAdAndNoUnpaidPackGrantsAnything()
    {
        // 25 gems, enough for one booster at 10 gems.
        StartWith(pd => pd.gem.value = 25);
        var shop = ShopPopup.Instance;
        Assert.False(shop.gameObject.activeSelf);

        Tap(Hud("Shop"));
        // Opening the shop shows the bank tab only; the booster list is checked through its
        // grandparent.
        Assert.Equal(new[] { true, false, false }, new[] { shop.bankContent, shop.boosterContent.parent.parent, shop.upgradeContent }.Select(t => t.gameObject.activeSelf));
        Assert.True(shop.packStarter.gameObject.activeSelf);
        Assert.False(shop.packSpecial.gameObject.activeSelf);
        // None of these taps may pay out: the free pack finds no ad, pack1 and the starter pack
        // are not bought, and restore only starts.
        string log = Logged(() =>
        {
            foreach (var button in new[] { shop.packFree.Find("Buy"), shop.pack1.Find("Buy"), shop.packStarter.Find("Buy"), shop.bankContent.Find("RestorePurchases") })
                Tap(button);
        });
        Assert.Contains("AdsManager: no ad", log);
        Assert.Contains("RestorePurchases started", log);
        Assert.DoesNotContain("UnityPurchasing: bought", log);
        Assert.Equal(25, PD.gem.value);

        Tap(shop.boosterToggle);
        Assert.Equal(new[] { false, true }, new[] { shop.bankContent, shop.boosterContent.parent.parent }.Select(t => t.gameObject.activeSelf));
        // Thread.Sleep passes over two seconds of real clock time, which is what DateTime.Now
        // measures.
        System.Threading.Thread.Sleep(2100);   // the shop's rows were built at the start
        Press(Row(shop.boosterContent, "Booster_1.1").Find("BuyButton"));

        // The booster cost 10 gems, taking 25 down to 15.
        Assert.Equal(15, PD.gem.value);
        Assert.Equal(("Booster_1.1", 2, 300.0), PD.haveBoosters.Select(b => (b.id, b.x, b.dRemainingSeconds)).Single());
        // Its end is about 300 seconds after the purchase.
        Assert.InRange((DateTime.Parse(PD.haveBoosters[0].timeRemaining) - DateTime.Now).TotalSeconds, 298, 300);   // from the purchase
        Assert.False(Row(shop.boosterContent, "Booster_2.1").Find("BuyButton").GetComponent<Button>().interactable);
    }

    [Fact]
    public void AStarterPackTheStoreSellsIsGrantedOnceAndThenTheSpecialPackOnce()
    {
        StandInStore.Open();
        Start();
        var shop = ShopPopup.Instance;
        shop.ShowPopup(3);

        // The log shows the store sold the starter pack, yet no gems arrive until ConfirmStarter
        // runs.
        string log = Logged(() => Tap(shop.packStarter.Find("Buy")));
        Assert.Contains("UnityPurchasing: bought " + Purchaser.kProductIDPackStarter, log);
        Assert.Equal(0, PD.gem.value);   // the receipt is refused

        shop.ConfirmStarter();   // as the store's confirmation of a valid receipt would
        // The starter pack grants 5 gems and 20 boosters.
        Assert.Equal(5, PD.gem.value);
        Assert.Equal(20, PD.haveBoosters.Count);
        shop.ShowPopup(3);
        // With the starter pack owned, the shop offers the special pack in its place.
        Assert.False(shop.packStarter.gameObject.activeSelf);
        Assert.True(shop.packSpecial.gameObject.activeSelf);
        Assert.True(shop.packSpecialBuyButton.interactable);

        shop.ConfirmSpecial();
        shop.ShowPopup(3);
        // Once the special pack is granted, its buy button stays off.
        Assert.False(shop.packSpecialBuyButton.interactable);
    }

    [Fact]
    public void PrestigeAboveAHundredThousandGoldResetsTheRunAndReloadsTheFactory()
    {
        StartWith(pd => { pd.gold.value = 100000; pd.factoryUpgrade1Level.value = 3; pd.material.materials[0] = 50; });
        var before = UI;
        Tap(Hud("Prestige"));
        var popup = PrestigePopup.Instance;
        Tap(popup.transform.Find("Prestige"));
        // At exactly 100000 gold the tap does nothing and the count stays 0.
        Assert.Equal(0, PD.prestigeCount);

        PD.gold.value = 150000;
        // prestigeX is the square root of the gold rate divided by 1000; at 1000 gold per second
        // it would be 1, shown as +100.00%.
        float prestigeX = Mathf.Sqrt((float)UI.GetCurrentGoldPerSec() / 1000f);
        Tap(Hud("Prestige"));
        Assert.Equal("+" + (prestigeX * 100.0).ToString("0.00") + "%", popup.prestigeText.text);
        Tap(popup.transform.Find("Prestige"));
        // A short tick lets the reloaded scene come up, after which UI returns a new instance.
        Loop.Tick(0.02f);

        Assert.NotSame(before, UI);
        // The factor and count are kept, while gold restarts at 20 and the upgrade level, first
        // material and first machine are reset.
        Assert.Equal((prestigeX, 1, 20.0, 0, 0.0, false),
            (PD.prestigeX, PD.prestigeCount, PD.gold.value, PD.factoryUpgrade1Level.value, PD.material.materials[0], PD.machineStorage.unlocked[0]));
        // The count is already in the save file on disk.
        Assert.Equal(1, JsonConvert.DeserializeObject<PlayerData>(File.ReadAllText(SavePath)).prestigeCount);

        Tap(Machine(1).buyButton);   // the gold left buys machine 1 again
        Tap(UI.newMachineConfirmButton);
        // Machine 1 cost the 20 gold that was left, leaving 0, and is back at level 1.
        Assert.Equal((0.0, 1), (PD.gold.value, PD.machineStorage.level[0]));
    }

    [Fact]
    public void AchievementsCountTheirEventsShowTheNoticeAndAreClaimedInThePopup()
    {
        StartWith(pd =>
        {
            pd.gold.value = 100;
            pd.material.materials[0] = 50;   // enough for the first random order
            // Two short of 100, so collecting from machine 1 takes it past that.
            pd.achievements.Single(a => a.id == "ProduceMaterial1").count = 98;
        });
        Assert.False(UI.achievementNotice.activeSelf);

        Tap(Machine(2).buyButton);
        Tap(UI.newMachineConfirmButton);
        // Buying machine 2 completes an achievement, which raises the notice.
        Assert.True(UI.achievementNotice.activeSelf);
        Loop.Run(2.2f);
        Tap(Machine(1).resultImage);
        // 98 plus the 3 materials collected from machine 1 gives 101.
        Assert.Equal(101, PD.achievements.Single(a => a.id == "ProduceMaterial1").count);
        Press(UI.taskContent.GetChild(0));
        Loop.Run(0.35f);
        Press(UI.materialPopup.transform.Find("ClaimButton"));
        Assert.Equal(1, PD.achievements.Single(a => a.id == "FulfillNormalOrder").count);

        Tap(UI.achievementButton.transform);
        var content = AchievementPopup.Instance.achievementContent;
        string[] claimed = { "BuyMachine", "UpgradeMachine1", "ProduceMaterial1", "FulfillNormalOrder" };
        // The popup has one row per type, named after it, in the enum's order, covering its first
        // 24 names.
        Assert.Equal(Enum.GetNames(typeof(Achievement.AchievementType)).Take(24), Names(content));   // each type the scripts count, in order
        Assert.Equal(new[] { "1/1", "x5" }, new[] { "Progress", "Reward" }.Select(c => TextOf(Row(content, "BuyMachine"), c)));
        foreach (var name in claimed) Press(Row(content, name));

        // 15 gems and a Booster_1.1 are the rewards of the three reached achievements together.
        Assert.Equal(15, PD.gem.value);
        Assert.Equal(new[] { "Booster_1.1" }, PD.haveBoosters.Select(b => b.id));
        // UpgradeMachine1 was not reached, so pressing its row pays nothing and leaves rewarded at
        // 0.
        Assert.Equal(new[] { 1, 0, 1, 1 }, claimed.Select(id => PD.achievements.Single(a => a.id == id).rewarded));
        Assert.False(UI.achievementNotice.activeSelf);
        // A claimed row's button is turned off.
        Assert.False(Row(content, "BuyMachine").GetComponent<Button>().interactable);
    }

    [Fact]
    public void TheLeaderboardShowsTheServersScoresOfItsBoardInScoreOrder()
    {
        Start();
        // Three players in VN and one in US, all posted to the Friends board.
        foreach (var (id, score, location) in new[] { ("me", 200.0, "VN"), ("ann", 300.0, "VN"), ("bob", 100.0, "VN"), ("cat", 900.0, "US") })
        {
            Server.RegisterUser(id, id, _ => { });
            Server.PostScore(id, "Friends", score, location, false, _ => { });
        }
        PlayerPrefs.SetString("PLAYERFBID", "me");

        Tap(Hud("Leaderboard"));
        var board = UnityEngine.Object.FindObjectOfType<LeaderBoard>();
        var medals = Enumerable.Range(0, 3).Select(_ => Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
        (board.firstPlaceSprite, board.secondPlaceSprite, board.thirdPlaceSprite) = (medals[0], medals[1], medals[2]);   // the scene's art
        Loop.Tick(0.02f);
        var tabbar = board.tabbar;   // tabs World, Friends
        Tap(tabbar.tabs[1]);
        Loop.Tick(0.02f);

        var rows = tabbar.scrollView[1].content.GetComponentsInChildren<TabbarItem>();
        // Ranks 1 to 3 go to ann, me and bob by score; cat's 900 is not listed.
        Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r.idText.text));
        Assert.Equal(new[] { "300", "200", "100" }, rows.Select(r => r.houseValueText.text));
        // The three medal sprites go to the first three ranks in order.
        Assert.Equal(medals, rows.Select(r => r.idBg.sprite));
        // Each row has its own position.
        Assert.Equal(3, rows.Select(r => r.transform.position).Distinct().Count());
        Assert.False(tabbar.scrollView[0].gameObject.activeSelf);
        // The World tab stays hidden and unfilled.
        Assert.Equal(0, tabbar.scrollView[0].content.childCount);
    }

    [Fact]
    public void TheServerPanelsCallsAreAnsweredByTheServer()
    {
        Start();
        var panel = UI.transform.Find("TestUI").GetComponent<TestUI>();
        panel.gameObject.SetActive(true);   // a debug screen
        void Call(string button) => Tap(panel.transform.Find(button));
        Dictionary<string, object> User(string id)
        {
            object data = null;
            // The cast below relies on the callback having run before GetUserData returns.
            Server.GetUserData(id, r => data = r.data);
            return (Dictionary<string, object>)data;
        }

        (panel.userid.text, panel.username.text, panel.leaderboardid.text, panel.score.text) = ("u1", "Ann", "Friends", "250");
        string log = Logged(() =>
        {
            foreach (var call in new[] { "Register", "GetUser", "PostScore", "GetLeaderboard" }) Call(call);
            panel.username.text = "Bea";
            Call("UpdateUser");
        });
        // No call met an unknown user.
        Assert.DoesNotContain("Unknown", log);
        Assert.Equal("Bea", User("u1")["name"]);
        XLeaderboardData board = null;
        Server.GetLeaderboard("u1", "Friends", "world", false, XGameClient.Order.LARGER, 0, r => board = (XLeaderboardData)r.data);
        // The posted score of 250 is the only entry on the board.
        Assert.Equal(250, board.items.Single().score);

        panel.userid.text = "nobody";
        Assert.Contains("Unknown user: nobody", Logged(() => Call("GetUser")));

        // AddProfile works on this registered id, and the screenshot's file name is what ends up
        // in that user's files list.
        Server.RegisterUser("123456787", "shots", _ => { });
        ScreenCapture.CaptureScreenshot("Room1_shot.png");
        Call("AddProfile");
        Loop.Tick(0.02f);
        Assert.Equal(new[] { "Room1_shot.png" }, (List<string>)User("123456787")["files"]);
    }

    [Fact]
    public void TheCloudSaveChoiceStartsNewOnTheCloudOrRestoresFromIt()
    {
        Start();
        PD.gold.value = 500;
        UI.restorePopup.SetActive(true);   // as the cloud sign-in offers it
        // Choosing new closes the popup while the gold is 500.
        Tap(UI.newButton);
        Assert.False(UI.restorePopup.activeSelf);

        PD.gold.value = 7;
        UI.restorePopup.SetActive(true);
        Tap(UI.restoreButton);

        Assert.False(UI.restorePopup.activeSelf);
        // Restoring brings back the 500 from the earlier choice, replacing the 7 set since.
        Assert.Equal(500, PD.gold.value);
    }

    [Fact]
    public void WithEmptyRemoteSettingsNoGameIsPromoted()
    {
        Start();
        var promote = XCrossPromote.Instance;
        var canvas = promote.GetComponent<Canvas>();
        Assert.False(canvas.enabled);
        // With empty remote settings there is nothing to promote.
        Assert.False(promote.Ready);

        promote.Show();
        promote.Show(1);
        // Show, with or without an argument, leaves the canvas off, and no game is picked.
        Assert.False(canvas.enabled);
        Assert.Null(promote.GetRandomCrossPromoteGameData());
        promote.Hide();
    }
}
