// RoomScene, loaded when an order ships: the cameras, RoomSceneUI on its canvas (the order panel on
// the right with the invite buttons, the decor list at the bottom, the receipt, the shipping truck),
// the screenshot canvas, edit mode, TutorialSupporter and the scene's EventSystem. The canvas is drawn
// by the UI camera at 100 pixels per world unit, as the scripts measure it (DecorUIDrag, ShippingPopup):
// a position on it is in pixels from the screen's centre. The room itself (RoomManager and its
// items) is the prefab "Prefabs/Room/<roomName>" that RoomSceneUI instantiates: RoomScene.Room.cs.
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using static Scenes;

public static partial class RoomScene
{
    /// <summary>The order panel's width on the right and the decor list's height at the bottom: the room's camera sees the rest.</summary>
    const float PanelWidth = 280, ListHeight = 320;
    const int TaskSlots = 8, TrashSlots = 3;

    public static void Build()
    {
        Loop.AssetBuilders["Prefabs/Room/Room1"] = Room1;
        var canvas = Canvas("Canvas");
        canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
        canvas.transform.localScale = Vector3.one * 0.01f;
        var ui = canvas.gameObject.AddComponent<RoomSceneUI>();
        ui.template = Asset<TemplateList>("Data/TemplateList");
        ui.customerDataScriptable = Asset<CustomerDataScriptable>("Data/CustomerDataScriptable");
        ui.decorMaterialScriptable = Asset<DecorMaterialScriptable>("Data/DecorMaterialScriptable");
        ui.boosterScriptable = Asset<BoosterScriptable>("Data/BoosterScriptable");
        Cameras(ui);
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = ui.uiCamera;
        OrderPanel(canvas.transform, ui);
        DecorList(canvas.transform, ui);
        Effects(canvas.transform, ui);
        Receipt(canvas.transform, ui);
        Shipping(canvas.transform, ui);
        Screenshots();
        var editMode = Add("RoomEditMode").AddComponent<RoomEditMode>();
        Button("EditMode", ui.rightTransform, 0, -520).onClick.AddListener(editMode.SwitchEditMode);
        Add("TutorialSupporter").AddComponent<TutorialSupporter>();
        Add("EventSystem").AddComponent<EventSystem>();
    }

    /// <summary>The room's camera (pan and zoom on), also the tutorial's; the UI camera over the screen at 100 pixels per world unit; the screenshot camera (off until a shot).</summary>
    static void Cameras(RoomSceneUI ui)
    {
        var main = Cam("Main Camera");
        main.tag = "MainCamera";
        ui.mainCamera = main;
        var controller = main.gameObject.AddComponent<CameraController>();
        controller.turnOnMove = controller.turnOnZoom = true;
        ui.tutorialCamera = main;
        ui.uiCamera = Cam("UICamera");
        ui.uiCamera.orthographicSize = Screen.height / 200f;
        var shot = Cam("ScreenshotCamera");
        shot.tag = "ScreenshotCamera";
        shot.enabled = false;
        shot.gameObject.AddComponent<ScreenshotCamera>();
    }

    static Camera Cam(string name)
    {
        var camera = Add(name).AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);
        return camera;
    }

    /// <summary>The right-hand panel: the player's HUD, the order (customer, payout, a slot per decor task and per bonus trash, the bonus bars), its claim and back buttons and the four invite buttons.</summary>
    static void OrderPanel(Transform canvas, RoomSceneUI ui)
    {
        var panel = ui.rightTransform = UI("OrderPanel", canvas, (Screen.width - PanelWidth) / 2, 0);
        panel.sizeDelta = new Vector2(PanelWidth, Screen.height);
        ui.playerAvatarImage = Image("Avatar", panel, -90, 900);
        ui.playerNameText = Text("Name", panel, 40, 900);
        ui.goldText = Text("Gold", panel, 40, 860);
        ui.playerLevelText = Text("Level", panel, -90, 820);
        ui.playerExpText = Text("HouseValue", panel, 40, 820);
        ui.playerExpBarImage = Image("HouseValueBar", panel, 40, 790);
        ui.orderAvatar = Image("Customer", panel, -90, 720);
        ui.orderGoldText = Text("Gold", ui.orderAvatar.transform, 130, 20);
        ui.orderHousevalueText = Text("HouseValue", ui.orderAvatar.transform, 130, -20);
        ui.orderGoldTotalText = Text("GoldTotal", panel, 40, 640);
        ui.orderHousevalueTotalText = Text("HouseValueTotal", panel, 40, 610);
        ui.bonusCheck = Hidden(Image("BonusCheck", panel, -90, 625)).gameObject;
        ui.orderTasks = new GameObject[TaskSlots];
        ui.orderPositionChecks = new PowerBar2[TaskSlots];
        ui.orderPositionCheckSafes = new GameObject[TaskSlots];
        ui.orderBonusChecks = new Text[TaskSlots];
        for (int i = 0; i < TaskSlots; i++)
        {
            var slot = Slot("Task" + (i + 1), panel, 0, 540 - i * 90, true);
            ui.orderTasks[i] = slot.gameObject;
            ui.orderPositionChecks[i] = Bar<PowerBar2>("PositionCheck", slot, 0, -40);
            ui.orderPositionCheckSafes[i] = Safe(slot);
            ui.orderBonusChecks[i] = Bonus(slot);
        }
        ui.trashTasks = new GameObject[TrashSlots];
        for (int i = 0; i < TrashSlots; i++) ui.trashTasks[i] = Slot("Trash" + (i + 1), panel, -90 + i * 90, -200, false).gameObject;
        ui.trashBonusCheck = Hidden(Image("TrashBonusCheck", panel, 110, -260)).gameObject;
        ui.pieceBonusBar = Bar<PowerBar>("DecorBonusBar", panel, 0, -300);
        ui.orderBonusText = Text("Bonus", ui.pieceBonusBar.transform, 0, -25);
        ui.trashBonusBar = Bar<PowerBar>("TrashBonusBar", panel, 0, -360);
        ui.trashBonusText = Text("Bonus", ui.trashBonusBar.transform, 0, -25);
        ui.orderClaimButton = Button("Claim", panel, 0, -440);
        var back = Button("Back", panel, 0, -600);
        back.onClick.AddListener(ui.GotoMap);
        ui.backButton = back.transform;
        UnityAction[] invites = { ui.InviteFriend, ui.InviteFriend2, ui.InviteFriend3, ui.InviteFriend4 };
        for (int i = 0; i < invites.Length; i++)
        {
            var invite = Button("Invite" + (i + 1), panel, -105 + i * 70, -700);
            invite.GetComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
            invite.onClick.AddListener(invites[i]);
        }
    }

    /// <summary>A task slot: "bg" with the task's "Image" and, for a decor task, its "FinishCheck"; a trash task's "BonusCheck" with its text.</summary>
    static Transform Slot(string name, Transform parent, float x, float y, bool decor)
    {
        var slot = UI(name, parent, x, y);
        var bg = Image("bg", slot).transform;
        Image("Image", bg).gameObject.AddComponent<NativeSizeScale>();
        if (decor) Hidden(Image("FinishCheck", bg));
        else Text("Text", Hidden(Image("BonusCheck", slot)).transform);
        return slot;
    }

    /// <summary>A decor task's mark for a perfectly placed item.</summary>
    static GameObject Safe(Transform slot) => Hidden(Image("PositionSafe", slot, 60, 0)).gameObject;

    /// <summary>A decor task's bonus text, under a mark that shows once the item is placed.</summary>
    static Text Bonus(Transform slot) => Text("Text", Hidden(Image("Bonus", slot, 60, -30)).transform);

    static T Bar<T>(string name, Transform parent, float x, float y) where T : Component
    {
        var bar = UI<T>(name, parent, x, y);
        Set(bar, "bar", Image("Bar", bar.transform));
        return bar;
    }

    /// <summary>The bottom panel: the decor, flower and piece tabs and their lists (the decor list gets an icon per decor task).</summary>
    static void DecorList(Transform canvas, RoomSceneUI ui)
    {
        var panel = ui.bottomTransform = ui.decorPanel = UI("DecorPanel", canvas, -PanelWidth / 2, (ListHeight - Screen.height) / 2);
        panel.sizeDelta = new Vector2(Screen.width - PanelWidth, ListHeight);
        ui.decorView = UI("DecorView", panel);
        ui.decorContent = UI("Content", ui.decorView, 200, 0);
        ui.flowerView = UI("FlowerView", panel);
        ui.mergeDecorContent = UI("Content", ui.flowerView);
        ui.pieceView = UI("PieceView", panel);
        ui.piecesDecorContent = UI("Content", ui.pieceView);
        Tab("DecorTab", panel, -300, ui.DecorTabChanged, true);
        Tab("MergeTab", panel, -150, ui.FlowerTabChanged);
        ui.pieceNumberText = Text("Number", Tab("PiecesTab", panel, 0, ui.PieceTabChanged).transform, 40, 40);
        ui.decorTabNotice = Hidden(Image("Notice", panel.Find("DecorTab"), 40, 40)).gameObject;
        ui.listDecorItemPref = Prefab("Prefabs/UI/DecorListItem", () =>
        {
            var item = Button("DecorListItem", null).transform;
            Image("Image", item).raycastTarget = false;   // the item takes the drag
            return item;
        });
    }

    static Toggle Tab(string name, Transform panel, float x, UnityAction<bool> changed, bool on = false)
    {
        var tab = Image(name, panel, x, -60).gameObject.AddComponent<Toggle>();
        tab.isOn = on;
        tab.onValueChanged.AddListener(changed);
        return tab;
    }

    /// <summary>The drag marks, alerts and effects RoomSceneUI shows, switched off.</summary>
    static void Effects(Transform canvas, RoomSceneUI ui)
    {
        ui.orderPositionCheck = Hidden(Bar<PowerBar2>("PositionCheck", canvas, 0, 0));
        ui.orderPositionCheckSafe = Hidden(Image("PositionSafe", ui.orderPositionCheck.transform)).gameObject;
        ui.uiDragOutline = Hidden(UI<SpriteRenderer>("DragOutline", canvas));
        ui.shopButtonNotice = Hidden(Image("ShopNotice", canvas, 400, 840)).gameObject;
        ui.coinLimitAlert = Hidden(Text("CoinLimitAlert", canvas, -140, 0)).gameObject;
        ui.bonusRateFx = Hidden(UI("BonusRateFx", canvas)).gameObject;
        Text("Text", ui.bonusRateFx.transform).raycastTarget = false;
        ui.buyItemFx = Hidden(UI<ParticleSystem>("BuyItemFx", canvas)).gameObject;
        ui.orderFinishFx = UI<ParticleSystem>("OrderFinishFx", canvas);
        ui.trashFx = Hidden(UI<ParticleSystem>("TrashFx", canvas));
        ui.positionPerfectFx = Hidden(UI<ParticleSystem>("PositionPerfectFx", canvas));
    }

    /// <summary>The receipt: active at load, off the screen until ShowPopup puts it at zero.</summary>
    static void Receipt(Transform canvas, RoomSceneUI ui)
    {
        var receipt = UI<ReceiptPopup>("ReceiptPopup", canvas, 0, -Screen.height);
        var r = receipt.transform;
        receipt.ongoingText = Text("Ongoing", r, 0, 540).gameObject;
        receipt.completedText = Text("Completed", r, 0, 540).gameObject;
        receipt.amountCoinText = Text("AmountCoin", r, -200, 440);
        receipt.amountGemText = Text("AmountGem", r, 200, 440);
        receipt.bonusCoinText = Text("BonusCoin", r, -200, 390);
        receipt.bonusGemText = Text("BonusGem", r, 200, 390);
        receipt.sumCoinText = Text("SumCoin", r, -200, 340);
        receipt.sumGemText = Text("SumGem", r, 200, 340);
        receipt.decorTasks = new Transform[TaskSlots];
        receipt.orderPositionCheckSafes = new GameObject[TaskSlots];
        receipt.orderBonusChecks = new Text[TaskSlots];
        for (int i = 0; i < TaskSlots; i++)
        {
            var slot = receipt.decorTasks[i] = Slot("Task" + (i + 1), r, -330 + i % 4 * 220, 190 - i / 4 * 150, true);
            receipt.orderPositionCheckSafes[i] = Safe(slot);
            receipt.orderBonusChecks[i] = Bonus(slot);
        }
        receipt.trashTasks = new Transform[TrashSlots];
        for (int i = 0; i < TrashSlots; i++) receipt.trashTasks[i] = Slot("Trash" + (i + 1), r, -240 + i * 240, -140, false);
        receipt.pieceBonusBar = Bar<PowerBar>("DecorBonusBar", r, 0, -260);
        receipt.trashBonusBar = Bar<PowerBar>("TrashBonusBar", r, 0, -340);
        receipt.lily = UI<SkeletonGraphic>("Lily", r, -390, -510);
        receipt.targetCoin = ui.goldText.transform;
        receipt.targetGem = UI("GemTarget", ui.rightTransform, 40, 860);
        receipt.fxCoinFly = Effect(Image("CoinFly", r)).gameObject;
        receipt.fxGemFly = Effect(Image("GemFly", r)).gameObject;
        receipt.backButton = Button("Back", r, -200, -710);
        receipt.backButton.onClick.AddListener(receipt.ClosePopup);
        receipt.getPaidButton = Button("GetPaid", r, 200, -710);
        receipt.getPaidButton.onClick.AddListener(receipt.ClaimOrder);
    }

    /// <summary>The truck that brings the shipped decor in: a slot per task (its "Image" and "DropFx"), switched off.</summary>
    static void Shipping(Transform canvas, RoomSceneUI ui)
    {
        var shipping = ui.shippingPopup = Hidden(UI<ShippingPopup>("ShippingPopup", canvas));
        shipping.mainMove = UI("Truck", shipping.transform, -140, 140);
        shipping.dropFx = UI<ParticleSystem>("DropFx", shipping.transform);
        shipping.tasks = new Image[TaskSlots];
        for (int i = 0; i < TaskSlots; i++)
        {
            var slot = UI("Task" + (i + 1), shipping.mainMove);
            UI<ParticleSystem>("DropFx", slot);
            shipping.tasks[i] = Image("Image", slot);
            shipping.tasks[i].raycastTarget = false;   // the truck's load never takes a tap
            shipping.tasks[i].gameObject.AddComponent<NativeSizeScale>();
        }
    }

    /// <summary>RoomScreenShot on its own canvas: the screenshot button, the preview popup (share, confirm, deny) and the content it hides.</summary>
    static void Screenshots()
    {
        var canvas = Canvas("ScreenshotCanvas", 1);
        var shot = canvas.gameObject.AddComponent<RoomScreenShot>();
        shot.contentCanas = canvas;
        shot.contentPopup = Hidden(UI("Content", canvas.transform)).gameObject;
        shot.screenShotBtn = Button("ScreenShot", canvas.transform, Screen.width - PanelWidth / 2, 120);
        shot.screenShotBtn.onClick.AddListener(shot.TakeScreenShot);
        var popup = Hidden(UI("CapturePopup", canvas.transform, 540, 960));
        shot.screenShotCapturePopup = popup.gameObject;
        shot.imageCapture = UI<RawImage>("Capture", popup, 0, 200);
        Button("Share", popup, -250, -300).onClick.AddListener(shot.RoomCapture);
        Button("Confirm", popup, 0, -300).onClick.AddListener(shot.ConfirmTakeScreenShot);
        Button("Deny", popup, 250, -300).onClick.AddListener(shot.DenyTakeScreenShot);
    }
}
