/*
 * Drives the factory scene end to end and checks both the saved PlayerData and what the UI shows.
 * Each test begins with Start, or with StartWith, which edits the default save and restarts on the
 * same data folder so the change is in place when the scene loads again. Input is simulated with
 * Tap, a click at a component's world position, and time with Loop.Run or Loop.Tick, so the
 * asserted counts depend on how many whole production cycles fit in the simulated seconds. The
 * static helpers look the scene's objects up again on each use, so they stay valid after a
 * restart.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>B. Factory: machines, garden upgrades, storage, offline earnings, level-up, HUD, settings.</summary>
public class FactoryTests : GameTest
{
    static FactorySceneUI UI => FactorySceneUI.Instance;
    /// <summary>
    /// Ids start at 1, so Machine(1) is element 0 of factoryMachines and Machine(8) is element 7.
    /// </summary>
    static FactoryMachine Machine(int id) => FactoryManager.Instance.factoryMachines[id - 1];
    static TrackingService Tracking => ServiceCenter.Instance.GetService<TrackingService>();
    /// <summary>
    /// Found by type in the loaded scene on every use, not through an Instance field.
    /// </summary>
    static CheckingGoldOffline Offline => UnityEngine.Object.FindObjectOfType<CheckingGoldOffline>();

    /// <summary>A tap on the object's screen position.</summary>
    static void Tap(Component c) => Loop.Click(c.transform.position);

    /// <summary>Opens the garden upgrades, the shop's upgrade tab, as the garden button does.</summary>
    static UpgradeFactoryPopup OpenGarden()
    {
        ShopPopup.Instance.ShowPopup(1);
        return UpgradeFactoryPopup.Instance;
    }

    /// <summary>
    /// The path is relative to the FactorySceneUI object, so Hud("Storage") is its Hud child's
    /// Storage child, or null if either is missing.
    /// </summary>
    static Transform Hud(string button) => UI.transform.Find("Hud/" + button);

    [Fact]
    public void AnUnlockedMachineProducesEveryCycleAndACollectBoosterMultipliesIt()
    {
        Start();
        // One cycle of machine 1 takes 2.1 s, the speed its upgrade popup shows, so 2.2 s
        // completes one cycle of 3 materials, and machine 2, still locked, gives none.
        Loop.Run(2.2f);
        Assert.Equal(new double[] { 3, 0 }, PD.machineStorage.materials.Take(2));
        Assert.Equal("3", Machine(1).resultNumberText.text);

        // Adds a ×2 collect booster lasting an hour; the next 2.1 s finish the second cycle at 4.2
        // s, which yields 3 × 2 = 6, so storage goes from 3 to 9.
        PD.usingBoosters.Add(new BoosterData { id = "Booster_1.1", x = 2, timeRemaining = DateTime.Now.AddHours(1).ToString() });
        Loop.Run(2.1f);

        Assert.Equal(9, PD.machineStorage.materials[0]);
        Assert.Equal("x2", UI.booster1ValueText.text);
        Assert.True(Machine(1).boosterFx.activeSelf);
    }

    [Fact]
    public void TappingAMachineShortensItsCooldown()
    {
        Start();
        // The tap must bring the first cycle under 1.1 s, or storage would still be 0 when the
        // assert runs.
        Tap(Machine(1));
        Loop.Run(1.1f);
        Assert.Equal(3, PD.machineStorage.materials[0]);
    }

    [Fact]
    public void CollectingMovesTheOutputIntoStorageAndCountsTheAchievement()
    {
        Start();
        Loop.Run(2.2f);
        // Tapping the result image collects: the 3 stored materials move from machineStorage to
        // material and are counted towards the ProduceMaterial1 achievement.
        Tap(Machine(1).resultImage);

        Assert.Equal(3, PD.material.materials[0]);
        Assert.Equal(0, PD.machineStorage.materials[0]);
        Assert.Equal("0", Machine(1).resultNumberText.text);
        Assert.Equal(3, PD.achievements.Single(a => a.id == "ProduceMaterial1").count);
    }

    [Fact]
    public void BuyingAMachineThroughItsPopupStartsItsProduction()
    {
        // Gold 150 against the 100 the popup asks leaves 50 after the purchase.
        StartWith(pd => pd.gold.value = 150);
        Assert.False(Machine(2).gameObject.activeSelf);
        Tap(Machine(2).buyButton);
        Assert.Equal("Buy PaintMixer?", UI.newMachineNameText.text);
        Assert.Equal("100", UI.newMachineCostText.text);
        // Closing without confirming must not buy, so the popup is opened a second time before
        // confirming.
        Tap(UI.newMachineCloseButton);
        Assert.False(UI.newMachinePopup.activeSelf);

        Tap(Machine(2).buyButton);
        Tap(UI.newMachineConfirmButton);

        Assert.False(UI.newMachinePopup.activeSelf);
        Assert.Equal(50, PD.gold.value);
        Assert.Equal(1, PD.machineStorage.level[1]);
        Assert.True(PD.machineStorage.unlocked[1]);
        Assert.Equal(63, PD.houseValue.value);
        Assert.False(Machine(2).buyButton.gameObject.activeSelf);
        // A freshly bought machine has its first 3 materials within 0.1 s rather than after a full
        // cycle.
        Loop.Run(0.1f);
        Assert.Equal(3, PD.machineStorage.materials[1]);
    }

    [Fact]
    public void UpgradingAMachineInItsPopupRaisesItsLevel()
    {
        // Gold 100 pays the 30 for level 2, leaving 70, and then the 56 for level 3.
        StartWith(pd => pd.gold.value = 100);
        Tap(Machine(1).upgradeButton);
        Assert.Equal(new[] { "Lv. 1", "30", "2.1s", "3", "+3", "+13" },
            new[] { UI.machineLevelText, UI.upgradeMachineCostText, UI.machineCurrentSpeedText, UI.machineCurrentOutputText, UI.machineNextOutputText, UI.machineCurrentExpText }.Select(t => t.text));

        Tap(UI.upgradeMachineConfirmButton);

        Assert.Equal(70, PD.gold.value);
        Assert.Equal(2, PD.machineStorage.level[0]);
        Assert.Equal("Level\n2", Machine(1).levelText.text);
        Assert.Equal(14, PD.houseValue.value);
        Assert.Equal("Lv. 2", UI.machineLevelText.text);
        Assert.Equal("56", UI.upgradeMachineCostText.text);   // 30 × 1.9f, a hair under 57
        Assert.Equal(0.5, UI.machineLevelBar.bar.fillAmount, 3);   // halfway from skin 1 (level 1) to skin 2 (level 3)

        // 70 gold covers the 56, so this reaches level 3, where the machine takes skin 2 in both
        // the popup and the factory.
        Tap(UI.upgradeMachineConfirmButton);
        Assert.Equal("2", UI.upgradeMachineSkeletons[0].Skeleton.Skin.name);
        Tap(UI.upgradeMachineCloseButton);
        // The popup is only checked after 0.4 s of frames, giving its closing time to pass.
        Loop.Run(0.4f);
        Assert.False(UI.upgradeMachinePopup.activeSelf);
        Assert.Equal("2", Machine(1).skeletonGraphic.Skeleton.Skin.name);
    }

    [Fact]
    public void GardenUpgradesAreBoughtThenUpgradedInThePopup()
    {
        StartWith(pd => pd.gold.value = 1000);
        var popup = OpenGarden();
        // Four purchases and one upgrade take gold from 1000 to 599, 401 in all.
        foreach (var buy in new[] { popup.buyUpgrade1Button, popup.buyUpgrade2Button, popup.buyUpgrade3Button, popup.buyUpgrade4Button }) Tap(buy);
        Tap(popup.upgrade1Button);

        Assert.Equal(599, PD.gold.value);
        Assert.Equal(new[] { 2, 1, 1, 1 }, new[] { PD.factoryUpgrade1Level, PD.factoryUpgrade2Level, PD.factoryUpgrade3Level, PD.factoryUpgrade4Level }.Select(l => l.value));
        Assert.Equal(21 + 26 + 31 + 36 + 22, PD.houseValue.value);
        var garden = FactoryManager.Instance.factoryUpgrades[0].GetComponent<Image>();
        Assert.True(garden.enabled);
        Assert.False(popup.buyUpgrade1Button.gameObject.activeSelf);
        Assert.Equal("-3.6%", popup.upgrade1ValueText.text);

        var first = garden.sprite;
        // Levels 3 and 4 keep the first look; the fifth level changes the sprite, and the popup's
        // icon follows it.
        Tap(popup.upgrade1Button);
        Tap(popup.upgrade1Button);
        Assert.Same(first, garden.sprite);   // level 4
        Tap(popup.upgrade1Button);
        Assert.NotSame(first, garden.sprite);   // level 5: the garden's next look
        Assert.Same(garden.sprite, popup.upgrade1Image.sprite);
        // The garden upgrades are a tab of the shop, so closing the shop takes the popup out of
        // the hierarchy with it.
        Tap(ShopPopup.Instance.transform.Find("Close"));
        Assert.False(popup.gameObject.activeInHierarchy);
    }

    [Fact]
    public void ASecondGardenPopupCopyDestroysItselfAndLeavesThePopupReachable()
    {
        Start();
        var popup = UpgradeFactoryPopup.Instance;
        // The second copy sits on a new object; one tick runs its startup, after which Instance
        // must still be the first popup.
        Scenes.Add("UpgradeFactoryPopup").AddComponent<UpgradeFactoryPopup>();
        Loop.Tick(0.02f);
        Assert.Same(popup, UpgradeFactoryPopup.Instance);
    }

    [Fact]
    public void GardenUpgrade3RaisesItsMachinesOutputByTheFactorThePopupOffers()
    {
        StartWith(pd => pd.gold.value = 100);
        var popup = OpenGarden();
        Assert.Equal("x2.0", popup.buyUpgrade3ValueText.text);

        Tap(popup.buyUpgrade3Button);
        // With the ×2.0 upgrade bought, the one cycle in 2.2 s gives 6 instead of 3.
        Loop.Run(2.2f);

        Assert.Equal(6, PD.machineStorage.materials[0]);
    }

    [Fact]
    public void GardenUpgrades1And2CutUpgradeCostsAndRaiseOfflineOutput()
    {
        StartWith(pd =>
        {
            pd.factoryUpgrade1Level.value = 10;
            pd.factoryUpgrade2Level.value = 10;
            pd.factoryOfflineTimer = AwaySince();
        });

        // The popup's cost is 30 × 0.88 = 26.4 and the offline figure 27 × 1.15 = 31.05, each
        // shown as a whole number.
        Tap(Machine(1).upgradeButton);

        Assert.Equal("26", UI.upgradeMachineCostText.text);   // 30 less 12 %
        Assert.Equal("31", Offline.materialTexts[0].text);    // 27 and 15 %
    }

    /// <summary>94.55 s ago: 45 whole cycles of 2.1 s (90 when doubled), a second to spare.</summary>
    static string AwaySince() => DateTime.Now.AddSeconds(-94.55).ToString("o");

    [Fact]
    public void OfflineEarningsAreClaimedOrDoubledForGemsButNotByAnAbsentAd()
    {
        // With gems at 15, doubling by gems costs 10 and leaves 5.
        StartWith(pd => { pd.gem.value = 15; pd.factoryOfflineTimer = AwaySince(); });
        var offline = Offline;
        Assert.True(offline.offLineGoldPopup.activeSelf);
        Assert.Equal("27", offline.materialTexts[0].text);

        // No ad is available, so the ad button leaves the popup open and credits nothing; the gem
        // button then doubles 27 to 54 and clears the timer.
        Tap(offline.adsX2Button);
        Assert.True(offline.offLineGoldPopup.activeSelf);
        Tap(offline.gemX2Button);

        Assert.False(offline.offLineGoldPopup.activeSelf);
        Assert.Equal(5, PD.gem.value);
        Assert.Equal(54, PD.material.materials[0], 6);
        Assert.Equal("", PD.factoryOfflineTimer);

        // Setting the timer again and losing and regaining focus makes the game check the absence
        // without a restart; a plain claim adds 27, so 54 becomes 81.
        PD.factoryOfflineTimer = AwaySince();
        Loop.Focus(false);
        Loop.Focus(true);
        Tap(offline.claimButton);

        Assert.Equal(81, PD.material.materials[0], 6);
    }

    [Fact]
    public void AShortAbsenceOrOneInTheTutorialIsCreditedWithoutThePopup()
    {
        // 20.1 s holds 9 whole 2.1 s cycles, and 5.4 is 27 × 9 / 45, the same rate as the 45-cycle
        // absence; this short absence is credited without the popup.
        StartWith(pd => pd.factoryOfflineTimer = DateTime.Now.AddSeconds(-20.1).ToString("o"));
        Assert.False(Offline.offLineGoldPopup.activeSelf);
        Assert.Equal(5.4, PD.material.materials[0], 6);

        // In the tutorial, at step 0 with orders off, even the 45-cycle absence is credited
        // without the popup, adding 27 to the 5.4.
        PD.tutorialStep = 0;
        PD.canGenerateOrder = false;
        PD.factoryOfflineTimer = AwaySince();
        Restart();

        Assert.False(Offline.offLineGoldPopup.activeSelf);
        Assert.Equal(5.4 + 27, PD.material.materials[0], 6);
    }

    [Fact]
    public void TheHudFollowsCurrenciesHouseValueAndAffordability()
    {
        Start();
        Assert.False(Machine(1).upgradeAvailableImage.gameObject.activeSelf);
        Assert.False(Machine(2).buyMachineButton.fxObject.activeSelf);
        Assert.False(UI.openMapButton.activeSelf);

        // 1234 gold covers machine 1's upgrade at 30 and machine 2 at 100, which is why both hints
        // turn on.
        PD.gold.value = 1234;
        PD.gem.value = 7;
        PD.houseValue.value = 3915;   // a tenth into level 5 (3600 to 6750)
        // The level is recalculated and each tracked value is pushed to the tracking service, so
        // the HUD picks up values written straight into PlayerData.
        ServiceCenter.Instance.CalculateHouseValueLevel(PD.houseValue.value);
        foreach (ITracking tracked in new ITracking[] { PD.gold, PD.gem, PD.houseValue }) Tracking.UpdateObject(tracked);
        // The HUD counts up to the new values, so its texts are read only after 4.1 s.
        Loop.Run(4.1f);

        Assert.Equal(new[] { "1.2K", "7", "5" }, new[] { UI.goldText.text, UI.gemText.text, UI.houseValueText.text });
        Assert.True(Machine(1).upgradeAvailableImage.gameObject.activeSelf);
        Assert.True(Machine(2).buyMachineButton.fxObject.activeSelf);
        Assert.True(UI.factoryUpgradeArrow.activeSelf);
        Assert.True(UI.openMapButton.activeSelf);
        Assert.True(UI.showBoosterButton.gameObject.activeSelf);
        Assert.False(UI.gardenUpgradeButton.activeSelf);
        Assert.Equal(0.1, UI.housevalueBar.bar.fillAmount, 3);
    }

    [Fact]
    public void ButtonsRefuseWhatThePlayerCannotAfford()
    {
        // 25 gold is below both the 100 for machine 2 and the 30 for the upgrade, and every tap
        // below must leave gold and levels unchanged.
        StartWith(pd => pd.gold.value = 25);
        Tap(Machine(2).buyButton);
        Tap(UI.newMachineConfirmButton);
        Tap(Machine(1).upgradeButton);
        Tap(UI.upgradeMachineConfirmButton);
        Tap(OpenGarden().buyUpgrade1Button);

        Assert.Equal(25, PD.gold.value);
        Assert.Equal(new[] { 1, 0 }, PD.machineStorage.level.Take(2));
        Assert.Equal(0, PD.factoryUpgrade1Level.value);
    }

    [Fact]
    public void TheLevelUpPopupGivesTenGemsPerPendingLevel()
    {
        // Upgrading raises houseValue from 595 enough to reach level 3; the two pending levels
        // give 2 × 10 gems, credited at once, while the HUD's gem text catches up over the next
        // 4.1 s.
        StartWith(pd => { pd.gold.value = 100; pd.houseValue.value = 595; });
        Loop.Run(4.1f);   // the HUD's count-up from the start is over
        Tap(Machine(1).upgradeButton);
        Tap(UI.upgradeMachineConfirmButton);
        Tap(UI.upgradeMachineCloseButton);
        Loop.Run(0.4f);

        var popup = UI.levelUpPopup;
        Assert.Equal(new[] { "3", "20" }, new[] { popup.levelText.text, popup.gemText.text });
        Assert.Equal(20, PD.gem.value);
        Assert.Equal(3, PD.level);
        Tap(popup.transform.Find("Close"));
        Assert.False(popup.gameObject.activeSelf);
        Loop.Run(4.1f);
        Assert.Equal("20", UI.gemText.text);
    }

    [Fact]
    public void TheStoragePopupShowsTheCollectedMaterials()
    {
        Start();
        // 1500 is shown as 1.5K; material 1 is never set and shows 0.
        PD.material.materials[0] = 1500;
        PD.material.materials[7] = 2;

        Tap(Hud("Storage"));

        Assert.True(UI.storagePopup.IsShowing());
        Assert.Equal(new[] { "1.5K", "0", "2" }, new[] { 0, 1, 7 }.Select(i => UI.storagePopup.materialTexts[i].text));
        Tap(UI.storagePopup.transform.Find("Close"));
        Assert.False(UI.storagePopup.IsShowing());
    }

    [Fact]
    public void BuyingALaterMachineShowsItsNewMaterial()
    {
        StartWith(pd => pd.gold.value = 100);
        // Machine 8 is affordable with 100 gold; the 1.3 s run lets the unlock panel appear, with
        // only the Material8 entry active.
        Tap(Machine(8).buyButton);
        Tap(UI.newMachineConfirmButton);
        Loop.Run(1.3f);

        var panel = UI.materialUnlockPanel.transform.GetChild(0);
        Assert.True(UI.materialUnlockPanel.activeSelf);
        Assert.Equal(new[] { "Material8" }, panel.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name.StartsWith("Material")).Select(t => t.name));
        Assert.Contains("unlocked Flower.", panel.Find("Text").GetComponent<Text>().text);
        Tap(panel.Find("Close"));
        Assert.False(UI.materialUnlockPanel.activeSelf);
    }

    [Fact]
    public void SettingsMuteSoundAndMusicOpenLinksAndOfferTheFacebookLogin()
    {
        Start();
        Tap(Hud("Setting"));
        var panel = UI.settingPopup.transform.GetChild(0);
        // Each On button mutes its source and hides itself, showing its Off button; tapping the
        // Off buttons unmutes both.
        Tap(UI.soundOnButton.transform);   // sound is on: its button mutes it
        Tap(UI.musicOnButton.transform);

        Assert.True(SoundManager.Instance.soundAudioSource.mute);
        Assert.True(SoundManager.Instance.musicAudioSource.mute);
        Assert.Equal(new[] { false, true, false, true }, new[] { UI.soundOnButton, UI.soundOffButton, UI.musicOnButton, UI.musicOffButton }.Select(b => b.activeSelf));
        Assert.True(UI.facebookLoginButton.interactable);

        Tap(UI.soundOffButton.transform);
        Tap(UI.musicOffButton.transform);
        Assert.False(SoundManager.Instance.soundAudioSource.mute || SoundManager.Instance.musicAudioSource.mute);

        // The log is captured to check what each settings button called.
        string log = Logged(() => { foreach (var button in new[] { "Rate", "Fanpage", "Instagram", "FacebookLogin" }) Tap(panel.Find(button)); });
        Assert.Contains("Application.OpenURL: https://play.google.com/store/apps/details?id=com.example.craftory", log);
        Assert.Equal(2, log.Split("Application.OpenURL: https://www.facebook.com/example-craftory-page/").Length - 1);   // Fanpage and Instagram
        Assert.Contains("FBManager.Login: not logged in", log);
        Tap(panel.Find("Close"));
        Assert.False(UI.settingPopup.activeSelf);
        // With a stored player id, reopening the settings makes the login button non-interactable.
        PlayerPrefs.SetString("PLAYERFBID", "42");
        Tap(Hud("Setting"));
        Assert.False(UI.facebookLoginButton.interactable);
    }
}
