// FactoryScene, the first scene: the persistent managers, the factory (8 machines, 4 garden
// upgrades), FactorySceneUI with its HUD and popups. Other parts of the scene are built in the
// other FactoryScene.*.cs files, joined by the partial methods at the end.
using System.Linq;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using static Scenes;

public static partial class FactoryScene
{
    /// <summary>Machine names, in material order (the analytics events spell them so).</summary>
    static readonly string[] MachineNames = { "Sawmill", "PaintMixer", "Loom", "BlackSmith", "CottonMaking", "Glassworks", "BambooBend", "GreenHouse" };

    /// <summary>The levels at which a machine takes its next skin ("1", "2", "3").</summary>
    static readonly int[] SkinTiers = { 1, 3, 5 };

    /// <summary>
    /// Builds the scene in a fixed order: the managers and PopupManager's canvas first, then the
    /// main canvas with FactorySceneUI and its data assets, then the factory, the Fx holder, the
    /// HUD and the popups. Later builders look up what earlier ones made. OrderPanel and MetaPopups
    /// wire buttons that Hud stores on ui. MetaPopups finds "Hud" and "UpgradeFactoryPopup" by name
    /// under the canvas. TutorialPieces reads the order avatar and shipping button that OrderPanel
    /// sets.
    /// </summary>
    public static void Build()
    {
        // One TemplateList reference is handed to PopupManager, FactorySceneUI, each machine and
        // the offline earnings.
        var templateList = Asset<TemplateList>("Data/TemplateList");
        Managers(templateList);

        var canvas = Canvas("Canvas").transform;
        var ui = canvas.gameObject.AddComponent<FactorySceneUI>();
        // This has to be set before Factory runs, because Machine copies ui.templateList into
        // every machine it makes.
        ui.templateList = templateList;
        ui.upgradeFactoryToMachine = Asset<UpgradeFactoryToMachine>("Data/UpgradeFactoryToMachine");
        ui.achievementScriptable = Asset<AchievementScriptable>("Data/AchievementScriptable");
        ui.customerDataScriptable = Asset<CustomerDataScriptable>("Data/CustomerDataScriptable");
        // Factory is the first UI built under the canvas, which keeps Fx as the second child.
        // Building anything else first would shift that index.
        Factory(canvas, ui);
        UI("Fx", canvas);   // FactorySceneUI's second child: where flying effects go
        Hud(canvas, ui);
        // This must come after Hud, because OrderPanel adds a listener to ui.openMapButton, which
        // Hud creates.
        OrderPanel(canvas, ui);
        NewMachinePopup(canvas, ui);
        UpgradeMachinePopup(canvas, ui);
        // It is left active here. ShopPopup later finds it by name and moves it under the shop as
        // the upgrade tab, so it must exist before MetaPopups runs.
        GardenPopup(canvas);
        StoragePopup(canvas, ui);
        LevelUpPopup(canvas, ui);
        OfflineEarnings(canvas, templateList);
        SettingPopup(canvas, ui);
        MaterialUnlockPanel(canvas, ui);
        RestorePopup(canvas, ui);
        // This relies on Hud (the "Hud" transform and the garden, booster and achievement buttons)
        // and on GardenPopup being built already.
        MetaPopups(canvas, ui);
        Add("TutorialSupporter").AddComponent<TutorialSupporter>();
        // This runs last, since its hints take the order avatar's position and the shipping button
        // from OrderPanel.
        TutorialPieces(canvas, ui);
    }

    /// <summary>The managers that live across scenes, and the scene's EventSystem.</summary>
    static void Managers(TemplateList templateList)
    {
        // Test and Test2 sit on the ServiceCenter's object and use it.
        var services = Add("ServiceCenter");
        var serviceCenter = services.AddComponent<ServiceCenter>();
        services.AddComponent<Test>().services = serviceCenter;
        services.AddComponent<Test2>().services = serviceCenter;
        Add("FBManager").AddComponent<FBManager>();
        Add("PlayFabLogin").AddComponent<PlayFabLogin>();
        Add("AdsManager").AddComponent<AdsManager>();
        Add("XGameClient").AddComponent<XGameClient>();
        Sound();
        PopupCanvas(templateList);
        // The scene's single EventSystem comes last among the persistent objects.
        Add("EventSystem").AddComponent<EventSystem>();
    }

    /// <summary>Its three audio sources, a blank clip for every effect, and a playlist of three.</summary>
    static void Sound()
    {
        var sound = Add("SoundManager").AddComponent<SoundManager>();
        sound.musicAudioSource = sound.gameObject.AddComponent<AudioSource>();
        sound.soundAudioSource = sound.gameObject.AddComponent<AudioSource>();
        sound.positioningAudioSource = sound.gameObject.AddComponent<AudioSource>();
        // Reflection over SoundManager's public fields: each field typed AudioClip is loaded from
        // "Sounds/" plus the field's own name. Renaming a field therefore changes the asset it
        // loads, and a new clip field needs an asset under that name.
        foreach (var field in typeof(SoundManager).GetFields())
            if (field.FieldType == typeof(AudioClip)) field.SetValue(sound, Asset<AudioClip>("Sounds/" + field.Name));
        // This appends to listRoomAudio rather than replacing it, adding Room1, Room2 and Room3 in
        // that order. The list must already exist, or the Add call throws.
        for (int i = 1; i <= 3; i++) sound.listRoomAudio.Add(Asset<AudioClip>("Music/Room" + i));
    }

    /// <summary>PopupManager's canvas: the loading cover, the tutorial backgrounds, the TutorialManager and the tutorial's dialogs.</summary>
    static void PopupCanvas(TemplateList templateList)
    {
        var canvas = Canvas("PopupCanvas", 10).transform;
        var popups = canvas.gameObject.AddComponent<PopupManager>();
        popups.templateList = templateList;
        var cover = Image("LoadingCover", canvas);
        // An alpha of zero together with raycastTarget false means the cover, as built, neither
        // shows nor blocks taps. LoadingCover, on the same object, is what changes it.
        cover.color = new Color(0, 0, 0, 0);
        cover.raycastTarget = false;
        popups.loadingCover = cover.gameObject.AddComponent<LoadingCover>();
        // There are three separate backgrounds, each built switched off, with its own TapContinue
        // prompt built from the same helper.
        popups.tutorialBackground = TutorialBackground("TutorialBackground", canvas);
        popups.tutorialBackground2 = TutorialBackground("TutorialBackground2", canvas);
        popups.tutorialBackground3 = TutorialBackground("TutorialBackground3", canvas);
        // tutorialMaxStep stays 0: no steps are written, so a save past step 0 runs as after the tutorial.
        // The mask is stretched over the screen: TutorialMasker measures from the screen's centre.
        var tutorial = UI<TutorialManager>("TutorialManager", canvas, 540, 960);
        ((RectTransform)tutorial.transform).sizeDelta = new Vector2(1080, 1920);
        // The TutorialMask material goes on the Image of the TutorialManager's own object, so the
        // mask covers that full-screen rectangle.
        tutorial.gameObject.AddComponent<TutorialMasker>().GetComponent<Image>().material = Asset<Material>("TutorialMask");
        UI("Hand", tutorial.transform);
        UI("Arrow", tutorial.transform);
        // The dialogs are added after the TutorialManager, so they come later among this canvas's
        // children.
        TutorialDialogs(canvas);
    }

    static GameObject TutorialBackground(string name, Transform parent)
    {
        // The TapContinue child is also built switched off. Activating the background alone does
        // not show the prompt; a script has to switch it on as well.
        var background = Hidden(UI(name, parent));
        Hidden(UI("TapContinue", background));
        return background.gameObject;
    }

    /// <summary>FactoryManager with its machines (two columns) and garden upgrades.</summary>
    static void Factory(Transform canvas, FactorySceneUI ui)
    {
        var factory = UI<FactoryManager>("Factory", canvas);
        factory.factoryMachines = new FactoryMachine[8];
        // Two columns, four rows. i % 2 * 480 gives x = 300 or 780, and i / 2 * 260 gives y = 300,
        // 560, 820 or 1080. For example, i = 5 (machine 6) sits at (780, 820). Ids run from 1 to
        // 8.
        for (int i = 0; i < 8; i++)
            factory.factoryMachines[i] = Machine(i + 1, factory.transform, 300 + i % 2 * 480, 300 + i / 2 * 260, ui);
        factory.factoryUpgrades = new FactoryUpgrade[4];
        for (int i = 0; i < 4; i++)
        {
            // The gardens sit in one row at y 1350, with x at 150, 410, 670 and 930.
            var image = Image("Garden" + (i + 1), factory.transform, 150 + i * 260, 1350);
            var garden = factory.factoryUpgrades[i] = image.gameObject.AddComponent<FactoryUpgrade>();
            // The id is set before the sprite query below, whose lambda reads garden.upgradeID
            // when ToArray runs. Garden 2 at level 5, for example, loads "Garden/Garden2_5".
            garden.upgradeID = i + 1;
            // Its look at levels 1, 5 and 10; the scene shows the first.
            garden.upgradeSprites = new[] { 1, 5, 10 }.Select(level => new MachineUnlockSprite { levelUnlock = level, sprite = Asset<Sprite>($"Garden/Garden{garden.upgradeID}_{level}") }).ToArray();
            // Index 0 is the level-1 entry, because the array keeps the order of { 1, 5, 10 }.
            image.sprite = garden.upgradeSprites[0].sprite;
        }
    }

    /// <summary>A machine (a button) with the children it looks up, and its buy button beside it.</summary>
    static FactoryMachine Machine(int id, Transform factory, float x, float y, FactorySceneUI ui)
    {
        var machine = Button("Machine" + id, factory, x, y).gameObject.AddComponent<FactoryMachine>();
        var m = machine.transform;
        machine.materialID = id;
        // The id is one-based, so MachineNames[id - 1] and the later asset paths expect id to be
        // from 1 to 8. Any other value throws here.
        machine.machineName = MachineNames[id - 1];
        machine.templateList = ui.templateList;
        // Machine 1 is bought again with the 20 gold a prestige leaves.
        if (id == 1) machine.costUnlock = 20;
        // Select's index gives the skin names. Tier levels 1, 3 and 5 map to skins "1", "2" and
        // "3", and machine 4 at level 3, for example, uses "Machines/Machine4_2". Every tier has
        // revFactor 1.
        machine.machineUnlockSprites = SkinTiers.Select((level, i) => new MachineUnlockSprite
        {
            levelUnlock = level, revFactor = 1, skin = "" + (i + 1), sprite = Asset<Sprite>("Machines/Machine" + id + "_" + (i + 1)),
        }).ToArray();
        Image("Image", m).raycastTarget = false;   // first child: the tier's picture
        UI<SkeletonGraphic>("skeleton", m);
        // The result button carries three DOTweenAnimation components on one object, so the only
        // thing telling them apart is each one's id.
        var result = Button("Result", m, 0, 100);
        foreach (var tween in new[] { "FullResult", "NewResult", "CollectResult" })
            result.gameObject.AddComponent<DOTweenAnimation>().id = tween;
        // The result picture is the material with the machine's own id, matching MachineNames'
        // material order.
        Image("Image", result.transform).sprite = Asset<Sprite>("Materials/Material" + id);
        machine.resultNumberText = Text("Number", result.transform, 0, 40);
        machine.progressImage = Image("Progress", m, 0, -60);
        machine.coolDownBar = UI<PowerBar2>("CoolDownBar", m, 0, -80);
        machine.coolDownBar.bar = Image("Bar", machine.coolDownBar.transform);
        machine.levelText = Text("Level", m, 0, -110);
        machine.upgradeButton = Button("Upgrade", m, 140, -60);
        machine.upgradeAvailableImage = Image("Available", machine.upgradeButton.transform, 30, 30);
        machine.fxNewResult = Effect(Text("NewResultFx", m)).gameObject;
        machine.fxCollect = Effect(Image("CollectFx", m)).gameObject;
        machine.fxTap = UI<ParticleSystem>("TapFx", m);
        machine.fxUpgrade = UI<ParticleSystem>("UpgradeFx", m);
        machine.tutorialHint = UI("TutorialHint", m).gameObject;
        machine.boosterFx = UI("BoosterFx", m).gameObject;

        // The buy button stays outside the machine, which hides itself until it is bought.
        machine.buyButton = Button("BuyMachine" + id, factory, x, y);
        // The buy button is built at the machine's own x and y, but under the factory rather than
        // the machine, and its tap calls the machine's ShowBuy.
        machine.buyButton.onClick.AddListener(machine.ShowBuy);
        // BuyMachineButton lives on the buy button's object, so its Material, Cost and Fx children
        // are built under that button.
        var buy = machine.buyMachineButton = machine.buyButton.gameObject.AddComponent<BuyMachineButton>();
        buy.material = Image("Material", buy.transform, 0, 20);
        buy.costText = Text("Cost", buy.transform, 0, -30);
        buy.costTextOutline = buy.costText.gameObject.AddComponent<Outline>();
        buy.fxObject = UI("Fx", buy.transform).gameObject;
        return machine;
    }

    /// <summary>Currencies, storage, the booster panel and the buttons gated by house value.</summary>
    static void Hud(Transform canvas, FactorySceneUI ui)
    {
        var hud = UI("Hud", canvas, 0, 1850);
        ui.goldText = Text("Gold", hud, 150, 0);
        ui.gemText = Text("Gem", hud, 400, 0);
        ui.houseValueText = Text("HouseValue", hud, 650, 0);
        ui.housevalueBar = UI<PowerBar>("HouseValueBar", hud, 650, -60);
        ui.housevalueBar.bar = Image("Bar", ui.housevalueBar.transform);
        // Wired returns the Storage button, so the material count text is built as that button's
        // child.
        ui.storageText = Text("Number", Wired("Storage", hud, 930, 0, ui.ShowStoragePopup).transform);
        Wired("Setting", hud, 930, -340, ui.ShowSettingPopup);
        // Only the GameObject is kept here. OrderPanel later attaches GetNewOrder to its Button.
        ui.openMapButton = Button("OpenMap", hud, 130, -170).gameObject;
        // MetaPopups wires this button to open the shop at tab 1, and OrderPanel does nothing with
        // it.
        ui.gardenUpgradeButton = Button("GardenUpgrade", hud, 330, -170).gameObject;
        ui.factoryUpgradeArrow = Image("Arrow", ui.gardenUpgradeButton.transform, 30, 30).gameObject;
        ui.achievementButton = Button("Achievement", hud, 530, -170).gameObject;
        ui.achievementNotice = Image("Notice", ui.achievementButton.transform, 30, 30).gameObject;
        ui.showBoosterButton = Button("Booster", hud, 730, -170);
        var booster = ui.showBoosterButton.transform;
        ui.boosterPlus = Image("Plus", booster).gameObject;
        // There are value rows for boosters 1, 3 and 4 only, stacked 30 apart at y -60, -90 and
        // -120 under the booster button.
        ui.booster1ValueText = Text("Value", UI("Booster1", booster, 0, -60));
        ui.booster3ValueText = Text("Value", UI("Booster3", booster, 0, -90));
        ui.booster4ValueText = Text("Value", UI("Booster4", booster, 0, -120));
    }

    static void NewMachinePopup(Transform canvas, FactorySceneUI ui)
    {
        var popup = Hidden(UI("NewMachinePopup", canvas, 540, 960));
        var panel = UI("Panel", popup);
        ui.newMachinePopup = popup.gameObject;
        ui.newMachineImage = Image("Image", panel, 0, 200);
        ui.newMachineNameText = Text("Name", panel, 0, 80);
        ui.newMachineConfirmButton = Button("Confirm", panel, -150, -200);
        ui.newMachineCostText = Text("Cost", ui.newMachineConfirmButton.transform);
        // Close switches off the popup root, not its panel, so the whole popup disappears.
        ui.newMachineCloseButton = Wired("Close", panel, 150, -200, () => popup.gameObject.SetActive(false));
    }

    static void UpgradeMachinePopup(Transform canvas, FactorySceneUI ui)
    {
        // FactorySceneUI.Start puts the popup at zero, its anchor: the screen's centre.
        var popup = UI("UpgradeMachinePopup", UI("UpgradeMachineAnchor", canvas, 540, 960));
        var panel = UI("Panel", popup);
        ui.upgradeMachinePopup = popup.gameObject;
        // There are eight titles and eight skeletons at the same spot, one per machine: index i
        // belongs to machine i + 1.
        ui.upgradeMachineSkeletons = new SkeletonGraphic[8];
        for (int i = 0; i < 8; i++)
        {
            UI("Title" + (i + 1), panel, 0, 400);
            ui.upgradeMachineSkeletons[i] = UI<SkeletonGraphic>("Machine" + (i + 1), panel, 0, 250);
        }
        ui.materialUpgradeImage = Image("Material", panel, -300, 250);
        ui.machineLevelText = Text("Level", panel, -200, 120);
        ui.nextMachineLevelText = Text("NextSkinLevel", panel, 200, 120);
        ui.machineLevelBar = UI<PowerBar2>("LevelBar", panel, 0, 120);
        ui.machineLevelBar.bar = Image("Bar", ui.machineLevelBar.transform);
        ui.machineCurrentSpeedText = Text("Speed", panel, -200, 20);
        ui.machineNextSpeedText = Text("NextSpeed", panel, 200, 20);
        ui.machineCurrentOutputText = Text("Output", panel, -200, -80);
        ui.machineNextOutputText = Text("NextOutput", panel, 200, -80);
        ui.machineCurrentExpText = Text("HouseValue", panel, 0, -160);
        ui.upgradeMachineExpFx = Effect(Image("HouseValueFx", panel, 0, -160)).gameObject;
        ui.upgradeMachineNewSkinFx = UI<ParticleSystem>("NewSkinFx", panel, 0, 250);
        ui.upgradeMachineConfirmButton = Button("Confirm", panel, -150, -300);
        ui.upgradeMachineCostText = Text("Cost", ui.upgradeMachineConfirmButton.transform);
        // Close switches off the popup itself, while UpgradeMachineAnchor above it stays active.
        ui.upgradeMachineCloseButton = Wired("Close", panel, 150, -300, () => popup.gameObject.SetActive(false));
    }

    /// <summary>The garden upgrades' popup: a row per upgrade, its buy button over its upgrade button.</summary>
    static void GardenPopup(Transform canvas)
    {
        var popup = UI<UpgradeFactoryPopup>("UpgradeFactoryPopup", canvas, 540, 960);
        var panel = UI("Panel", popup.transform);
        UnityAction[] buys = { popup.Buy1, popup.Buy2, popup.Buy3, popup.Buy4 };
        UnityAction[] upgrades = { popup.Upgrade1, popup.Upgrade2, popup.Upgrade3, popup.Upgrade4 };
        // Field names are composed as strings for Set. For example, n = 2 gives "upgrade2Button",
        // "cost2BuyText" and so on, so the popup's field names must keep this pattern. Rows sit at
        // y 270, 90, -90 and -270.
        for (int n = 1; n <= 4; n++)
        {
            var row = UI("Upgrade" + n, panel, 0, 450 - n * 180);
            Set(popup, $"upgrade{n}Image", Image("Image", row, -350, 0));
            Set(popup, $"upgrade{n}TitleText", Text("Title", row, -150, 40));
            Set(popup, $"upgrade{n}ValueText", Text("Value", row, -150, -40));
            var upgrade = Button("Upgrade", row, 250, 0);
            upgrade.onClick.AddListener(upgrades[n - 1]);
            Set(popup, $"upgrade{n}Button", upgrade);
            Set(popup, $"cost{n}Text", Text("Cost", upgrade.transform));
            // The Buy button shares the Upgrade button's place (250, 0) and is built after it, so
            // it lies on top of it.
            var buy = Button("Buy", row, 250, 0);
            buy.onClick.AddListener(buys[n - 1]);
            Set(popup, $"buyUpgrade{n}Button", buy);
            Set(popup, $"cost{n}BuyText", Text("Cost", buy.transform));
            Set(popup, $"buyUpgrade{n}ValueText", Text("Value", buy.transform, 0, -40));
        }
    }

    static void StoragePopup(Transform canvas, FactorySceneUI ui)
    {
        ui.storagePopup = Hidden(UI<StoragePopup>("StoragePopup", canvas, 540, 960));
        ui.storagePopup.materialTexts = MaterialTexts(ui.storagePopup.transform);
        Wired("Close", ui.storagePopup.transform, 400, 300, ui.storagePopup.ClosePopup);
    }

    /// <summary>A text per material, in material order.</summary>
    static Text[] MaterialTexts(Transform parent)
    {
        var texts = new Text[8];
        // There are two rows of four. i % 4 * 200 gives x = -300, -100, 100 or 300, and i < 4
        // picks y 100 for the top row or -100 for the bottom. Material5 lands at (-300, -100). The
        // storage and offline popups share this layout.
        for (int i = 0; i < 8; i++) texts[i] = Text("Material" + (i + 1), parent, -300 + i % 4 * 200, i < 4 ? 100 : -100);
        return texts;
    }

    static void LevelUpPopup(Transform canvas, FactorySceneUI ui)
    {
        ui.levelUpPopup = Hidden(UI<LevelUpPopup>("LevelUpPopup", canvas, 540, 960));
        ui.levelUpPopup.levelText = Text("Level", ui.levelUpPopup.transform, 0, 100);
        ui.levelUpPopup.gemText = Text("Gem", ui.levelUpPopup.transform, 0, 0);
        Wired("Close", ui.levelUpPopup.transform, 0, -200, ui.levelUpPopup.ClosePopup);
    }

    /// <summary>CheckingGoldOffline on a live object, its popup switched off under it.</summary>
    static void OfflineEarnings(Transform canvas, TemplateList templateList)
    {
        // The object itself stays active so CheckingGoldOffline can run. Only the Popup child
        // beneath it is switched off.
        var offline = UI<CheckingGoldOffline>("OfflineEarnings", canvas, 540, 960);
        offline.templateList = templateList;
        var popup = Hidden(UI("Popup", offline.transform));
        offline.offLineGoldPopup = popup.gameObject;
        offline.materialTexts = MaterialTexts(popup);
        offline.materialImages = new GameObject[8];
        for (int i = 0; i < 8; i++)
        {
            // Each image is a child of its material's text, sitting 60 above it, so it moves with
            // that text.
            var image = Image("Image", offline.materialTexts[i].transform, 0, 60);
            image.raycastTarget = false;   // copies of it fly to the storage
            // AddComponent returns the NativeSizeScale, and its .gameObject stores the image's own
            // object in materialImages.
            offline.materialImages[i] = image.gameObject.AddComponent<NativeSizeScale>().gameObject;
        }
        offline.claimButton = Button("Claim", popup, -250, -300);
        offline.adsX2Button = Button("AdsX2", popup, 0, -300);
        offline.gemX2Button = Button("GemX2", popup, 250, -300);
    }

    static void SettingPopup(Transform canvas, FactorySceneUI ui)
    {
        var popup = Hidden(UI("SettingPopup", canvas, 540, 960));
        var panel = UI("Panel", popup);
        ui.settingPopup = popup.gameObject;
        // Each on/off pair shares a place: the one showing the state switches it.
        ui.soundOnButton = Wired("SoundOn", panel, -150, 200, ui.SoundOff).gameObject;
        // The four buttons are kept as GameObjects on ui, so the settings script can choose which
        // one of each pair is showing.
        ui.soundOffButton = Wired("SoundOff", panel, -150, 200, ui.SoundOn).gameObject;
        ui.musicOnButton = Wired("MusicOn", panel, 150, 200, ui.MusicOff).gameObject;
        ui.musicOffButton = Wired("MusicOff", panel, 150, 200, ui.MusicOn).gameObject;
        Wired("Rate", panel, -250, 0, ui.Rate);
        Wired("Fanpage", panel, 0, 0, ui.Fanpage);
        Wired("Instagram", panel, 250, 0, ui.Instagram);
        ui.facebookLoginButton = Wired("FacebookLogin", panel, 0, -200, ui.LoginFB);
        Wired("Close", panel, 400, 350, ui.CloseSettingPopup);
    }

    /// <summary>The panel shown when a machine after the first is bought: a picture per material and a text.</summary>
    static void MaterialUnlockPanel(Transform canvas, FactorySceneUI ui)
    {
        var popup = Hidden(UI("MaterialUnlockPanel", canvas, 540, 960));
        var panel = UI("Panel", popup);
        ui.materialUnlockPanel = popup.gameObject;
        // Eight material pictures are stacked at the same point (0, 150), named Material1 to
        // Material8 in material order.
        for (int i = 1; i <= 8; i++) Image("Material" + i, panel, 0, 150);
        Text("Text", panel, 0, -100);
        Wired("Close", panel, 400, 300, ui.CloseNewMaterialUnlockPopup);
    }

    /// <summary>The cloud save choice (restore or start new).</summary>
    static void RestorePopup(Transform canvas, FactorySceneUI ui)
    {
        var popup = Hidden(UI("RestorePopup", canvas, 540, 960));
        ui.restorePopup = popup.gameObject;
        // The Restore and New buttons get no listener here. FactorySceneUI receives them through
        // restoreButton and newButton.
        ui.restoreButton = Button("Restore", popup, -150, -200);
        ui.newButton = Button("New", popup, 150, -200);
    }

    /// <summary>Boosters, shop, prestige, achievements, leaderboard, map: built by their own files.</summary>
    static partial void MetaPopups(Transform canvas, FactorySceneUI ui);

    /// <summary>The tutorial's pieces in the scene (its steps are not written): built by their own file.</summary>
    static partial void TutorialPieces(Transform canvas, FactorySceneUI ui);
}
