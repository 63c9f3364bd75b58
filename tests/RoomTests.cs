/*
 * Drives RoomScene as a player would, starting from a save that holds a shipped Room1 order, and
 * asserts on the room's objects, its UI and the saved player data. StartRoom adds the order
 * through StartWith, then GoToRoom selects it and loads the scene behind the loading cover, so
 * each test that starts this way begins with the room built. Taps are Loop clicks at the point
 * Seen works out. Icon drops send drag events straight to the icon. Item moves, pans and pinches
 * go through Loop.Drag and Loop.SetTouches, with frames ticked between steps. Screen points for
 * room objects come from the room's main camera, so the helpers that project through it need
 * RoomScene loaded first.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>D. Room (RoomScene), and G2 the scene switch: from a save holding a shipped order of Room1.</summary>
public class RoomTests : GameTest
{
    /// <summary>
    /// The id of the order each test adds; GoToRoom selects an order by this id, so it must match
    /// the one put in the save.
    /// </summary>
    const int OrderId = 1001;
    /// <summary>
    /// One frame at 30 frames a second; taps and drags tick this much so handlers see each step.
    /// </summary>
    const float Frame = 1 / 30f;
    static RoomSceneUI UI => RoomSceneUI.Instance;
    static ReceiptPopup Receipt => ReceiptPopup.Instance;
    /// <summary>
    /// Read through UI each time, so it only resolves once RoomScene is loaded.
    /// </summary>
    static Camera Main => UI.mainCamera;
    static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>A shipped order of Room1 as the map hands it on: its decor tasks crafted, its payout.</summary>
    internal static FactoryOrderData Order(int id, int[] decor) => new FactoryOrderData
    {
        id = id, roomName = "Room1", customerId = 3, coin = 510, gem = 10, houseValue = 50, booster = "Booster_1.1", shipping = true,
        factoryOrderTaskDatas = decor.Select(n => new FactoryOrderTaskData { itemId = "Decor_1." + n + "(0)", itemRealId = "Decor_1." + n, finished = true }).ToList(),
    };

    /// <summary>Starts on a save holding the shipped order, then goes to its room.</summary>
    void StartRoom(params int[] decor)
    {
        // With decor 1, 2, 3 the added order holds the finished tasks Decor_1.1(0), Decor_1.2(0)
        // and Decor_1.3(0).
        StartWith(pd => pd.factoryOrderDatas.Add(Order(OrderId, decor)));
        GoToRoom(OrderId);
    }

    /// <summary>As shipping does: the order selected, then RoomScene behind the loading cover.</summary>
    internal static void GoToRoom(int orderId)
    {
        // The selection is made before the cover starts the load, so it is in place when RoomScene
        // is built.
        PD.currentSelectOrder = orderId;
        PopupManager.Instance.ShowLoadingCover("RoomScene");
        // 0.7 s covers the switch; the loading-cover test shows the cover still opaque at this
        // point and clear 0.7 s later.
        Loop.Run(0.7f);
    }

    /// <summary>
    /// Looks up a direct child of RoomManager by exact name; a missing name gives a null transform,
    /// and the GetComponent call then throws.
    /// </summary>
    static T Room<T>(string name) where T : Component => RoomManager.Instance.transform.Find(name).GetComponent<T>();
    /// <summary>
    /// Decor(3) finds the child Decor_1.3; when two children share a name, Find returns only one of
    /// them.
    /// </summary>
    static Item Decor(int n) => Room<Item>("Decor_1." + n);
    static Vector2 OnScreen(Vector3 world) => Main.WorldToScreenPoint(world);

    /// <summary>Where the player sees an object: through its canvas's camera (an overlay canvas is in screen pixels), else the room's camera.</summary>
    static Vector2 Seen(Component c)
    {
        // Only the root's Canvas is looked at; an object with no Canvas on its root is a room
        // object and goes through the main camera.
        var canvas = c.transform.root.GetComponent<Canvas>();
        // A root canvas with no worldCamera leaves camera null, so the position is returned
        // unprojected.
        var camera = canvas ? canvas.worldCamera : Main;
        return camera ? (Vector2)camera.WorldToScreenPoint(c.transform.position) : (Vector2)c.transform.position;
    }

    /// <summary>A tap on the object where it is seen, and the frame after.</summary>
    static void Tap(Component c)
    {
        Loop.Click(Seen(c));
        // The extra frame lets the click's handlers run before the caller asserts.
        Loop.Tick(Frame);
    }

    /// <summary>Where a decor icon is let go to drop the item on its spot, or this far below it (the drop lands 100 px left of and above the finger).</summary>
    static Vector2 Spot(int n, float below = 0) => Spot(Decor(n), below);

    /// <summary>
    /// Example: an origin seen at (300, 500) gives a release point of (400, 400), and the 100 px
    /// offset drops the item back on (300, 500); below shifts the origin down in world units before
    /// projecting it.
    /// </summary>
    static Vector2 Spot(Item item, float below = 0) => OnScreen(item.GetOriginPosition() + Vector3.down * below) + new Vector2(100, -100);

    /// <summary>Drags a decor task's list icon to a screen point and lets go.</summary>
    static void DropIcon(int n, Vector2 to) => DropIcon(Decor(n), to);

    static void DropIcon(Item item, Vector2 to)
    {
        // The drag starts from the icon's own on-screen position, where a finger would pick it up.
        var icon = item.decorUIDrag.gameObject;
        var from = Seen(icon.transform);
        var data = new PointerEventData(EventSystem.current) { position = from };
        // Events go straight to the icon through ExecuteEvents, so the drag needs no raycast hit.
        ExecuteEvents.Execute(icon, data, ExecuteEvents.beginDragHandler);
        // Five steps at i/5: a drag from (0, 0) to (500, 0) passes 100, 200, 300, 400 and 500 px,
        // with a frame after each so per-frame follow code runs.
        for (int i = 1; i <= 5; i++)
        {
            data.position = Vector2.Lerp(from, to, i / 5f);
            ExecuteEvents.Execute(icon, data, ExecuteEvents.dragHandler);
            Loop.Tick(Frame);
        }
        // The end event carries the last position, equal to the target, so the drop is judged
        // there; the next frame lets the snap and the ticks update.
        ExecuteEvents.Execute(icon, data, ExecuteEvents.endDragHandler);
        Loop.Tick(Frame);
    }

    /// <summary>
    /// The tick shown on an order task row once its decor is in place.
    /// </summary>
    static GameObject Check(GameObject task) => task.transform.Find("bg/FinishCheck").gameObject;

    /// <summary>Opens the item's billboard as a player does: in edit mode, a tap on the item's shop block.</summary>
    static BillboardVisible OpenBillboard(Item item)
    {
        // Edit mode is switched on only when it is off, so a second call does not toggle it back
        // and hide the shop blocks.
        if (!Object.FindObjectOfType<RoomEditMode>().GetIsEditMode()) Tap(UI.rightTransform.Find("EditMode"));
        Tap(item.transform.Find("ShopBlock"));
        // Time for the billboard to open; it is then found among the item's active children.
        Loop.Run(0.4f);
        return item.GetComponentInChildren<BillboardVisible>();
    }

    [Fact]
    public void TheRoomIsLaidOutForTheShippedOrder()
    {
        StartRoom(1, 2, 3);

        Assert.Equal("RoomScene", Scene);
        Assert.Equal("Customer3", UI.orderAvatar.sprite.name);
        // Eight task rows exist and only as many as the order has tasks are shown, here the first
        // three.
        Assert.Equal(new[] { true, true, true, false, false, false, false, false }, UI.orderTasks.Select(t => t.activeSelf));
        for (int n = 1; n <= 3; n++)
        {
            // Row sprites are named with an underscore, Decor_1_n, unlike the items' Decor_1.n.
            Assert.StartsWith("Decor_1_" + n, UI.orderTasks[n - 1].transform.Find("bg/Image").GetComponent<Image>().sprite.name);
            Assert.False(Check(UI.orderTasks[n - 1]).activeSelf);
            // Ordered decor stays hidden until its icon is dropped, while Decor_1.4, not in the
            // order, is already in the room.
            Assert.False(Decor(n).gameObject.activeSelf);
        }
        // One list icon per ordered task, named UI_ plus the item id.
        Assert.Equal(new[] { "UI_Decor_1.1", "UI_Decor_1.2", "UI_Decor_1.3" }, UI.decorContent.Cast<Transform>().Select(t => t.name));
        Assert.True(Decor(4).gameObject.activeSelf);
        // Trash items carry list indices 0, 1 and 2, one per trash row.
        Assert.Equal(new[] { 0, 1, 2 }, RoomManager.Instance.GetComponentsInChildren<TrashItem>().Select(t => t.indexInList).OrderBy(i => i));
        Assert.All(UI.trashTasks, t => Assert.False(t.transform.Find("BonusCheck").gameObject.activeSelf));
        Assert.False(UI.orderClaimButton.interactable);
    }

    [Fact]
    public void AnotherReleaseLoadsTheShippedItemsOnTheTruckAgain()
    {
        StartRoom(1, 2, 3);
        Loop.Run(5);   // the first release has dropped the items onto the list
        var shipping = UI.shippingPopup;
        var slot = shipping.tasks[0].transform.parent;

        // Running the move-in again must put the task slot back under the truck's mainMove.
        UI.StartCoroutine(UI.MoveInUI());
        Loop.Run(0.2f);
        Assert.Same(shipping.mainMove, slot.parent);
        Assert.Equal(Vector3.zero, slot.localPosition);   // its place on the truck
    }

    [Fact]
    public void ADecorIconDroppedNearItsSpotSnapsHomeAndAllPlacedEnableTheClaim()
    {
        StartRoom(1, 2, 3);
        // Released 20 px right of and 10 px above the spot, the drop still snaps exactly onto the
        // origin.
        DropIcon(3, Spot(3) + new Vector2(20, 10));

        var item = Decor(3);
        Assert.True(item.gameObject.activeSelf);
        Assert.Equal(item.GetOriginPosition(), item.transform.position);
        // Row 3 and the receipt's third position mark both turn on, and the icon leaves the list.
        Assert.True(Check(UI.orderTasks[2]).activeSelf);
        Assert.True(Receipt.orderPositionCheckSafes[2].activeSelf);
        Assert.False(item.decorUIDrag.gameObject.activeSelf);
        // One of three placed is not enough for the claim; all three turn it on.
        Assert.False(UI.orderClaimButton.interactable);

        DropIcon(1, Spot(1));
        DropIcon(2, Spot(2));
        Assert.True(UI.orderClaimButton.interactable);
    }

    /// <summary>A room holding two alike items (the prefab's Decor_1.2 renamed Decor_1.1) and an order for both: each drop does its own task.</summary>
    [Fact]
    public void TwoTasksOfTheSameItemAreEachDoneOnlyByTheirOwnItem()
    {
        StartRoom(1);
        // Back to the factory first, so the room is built again after the prefab change.
        Tap(UI.backButton);
        Loop.Run(3.7f);
        // Renames the child inside the loaded Room1 prefab, so the room built next holds two
        // children named Decor_1.1.
        Resources.Load<GameObject>("Prefabs/Room/Room1").transform.Find("Decor_1.2").name = "Decor_1.1";
        // The second order asks for Decor_1.1 twice: two tasks with the same item id.
        PD.factoryOrderDatas.Add(Order(OrderId + 1, new[] { 1, 1 }));
        GoToRoom(OrderId + 1);
        // The alike items are told apart only by their child order.
        var items = RoomManager.Instance.transform.Cast<Transform>().Where(t => t.name == "Decor_1.1").Select(t => t.GetComponent<Item>()).ToArray();

        // The second item's drop ticks only the second task, and the claim waits for the other.
        DropIcon(items[1], Spot(items[1], 1.5f));
        Assert.Equal(new[] { false, true }, UI.orderTasks.Take(2).Select(t => Check(t).activeSelf));
        Assert.False(UI.orderClaimButton.interactable);

        DropIcon(items[0], Spot(items[0]));
        Assert.True(UI.orderClaimButton.interactable);
        Assert.False(UI.bonusCheck.activeSelf);
    }

    [Fact]
    public void AMovedItemComesToTheFrontGoesToTheBackAndSnapsHomeOnItsSpot()
    {
        StartRoom(1);
        var item = Decor(1);
        var trash = RoomManager.Instance.GetComponentsInChildren<TrashItem>();
        // Dropped 1.5 world units below its spot, the item stays where it fell and its receipt
        // mark stays off.
        DropIcon(1, Spot(1, 1.5f));
        Assert.NotEqual(item.GetOriginPosition(), item.transform.position);
        Assert.False(Receipt.orderPositionCheckSafes[0].activeSelf);

        // One unit right and 0.7 below the origin: the item follows the drag there, its x matching
        // to 3 decimals.
        var to = item.GetOriginPosition() + new Vector3(1, -0.7f);
        Loop.Drag(OnScreen(item.transform.position), OnScreen(to), 10);
        Assert.Equal(to.x, item.transform.position.x, 3);
        // A smaller z than every trash item is how being in front is checked.
        Assert.All(trash, t => Assert.True(item.transform.position.z < t.transform.position.z));

        var board = OpenBillboard(item);
        // After Bottom, its z is larger than that of every other layerable item.
        Tap(board.transform.Find("Bottom"));
        Assert.All(RoomManager.Instance.roomCanLayerItems.Where(other => other != item), other => Assert.True(item.transform.position.z > other.transform.position.z));
        Tap(board.transform.Find("Close"));
        Loop.Run(0.4f);

        // Dragged back onto its origin it snaps exactly, and the task and receipt marks turn on.
        Loop.Drag(OnScreen(item.transform.position), OnScreen(item.GetOriginPosition()), 10);
        Assert.Equal(item.GetOriginPosition(), item.transform.position);
        Assert.True(Check(UI.orderTasks[0]).activeSelf);
        Assert.True(Receipt.orderPositionCheckSafes[0].activeSelf);
    }

    [Fact]
    public void TrashIsClearedByATapForItsBonusOrByCarryingItToTheBin()
    {
        StartRoom(1);
        var tapped = Room<TrashItem>("Trash1");
        // Two taps and half a second leave the trash mid-fade, alpha between 0.3 and 0.7; a second
        // later it is gone.
        Tap(tapped);
        Tap(tapped);
        Loop.Run(0.5f);
        Assert.InRange(tapped.GetSpriteRenderer().color.a, 0.3f, 0.7f);
        Loop.Run(1f);

        // A destroyed Unity object compares equal to null, which is how removal is checked.
        Assert.True(tapped == null);
        var task = UI.trashTasks[tapped.indexInList].transform.Find("BonusCheck");
        Assert.True(task.gameObject.activeSelf);
        // The cleared row and the trash total both show +0.5% after one tap-clear; the order bonus
        // is still +0%.
        Assert.Equal("+0.5%", task.GetChild(0).GetComponent<Text>().text);
        Assert.Equal("+0.5%", UI.trashBonusText.text);
        Assert.Equal("+0%", UI.orderBonusText.text);

        var carried = Room<TrashItem>("Trash3");
        var bin = Room<TrashBinItem>("TrashBin");
        // Two drags: first 1.2 right and 1 down, then from there to a point one unit right of and
        // below the bin; 0.5 s later the trash is gone.
        Loop.Drag(OnScreen(carried.transform.position), OnScreen(carried.transform.position + new Vector3(1.2f, -1)), 10);
        Loop.Drag(OnScreen(carried.transform.position), OnScreen(bin.transform.position + new Vector3(1, -1)), 20);
        Loop.Run(0.5f);
        Assert.True(carried == null);
    }

    [Fact]
    public void GettingPaidPaysTheOrderByItsBonusRateAndGoesBackToTheFactory()
    {
        StartRoom(1);
        double gold = PD.gold.value;
        DropIcon(1, Spot(1));
        Tap(Room<TrashItem>("Trash1"));
        Tap(Room<TrashItem>("Trash2"));
        // One decor placed and two trash cleared before the claim.
        Tap(UI.orderClaimButton);

        Assert.True(Receipt.IsShowing());
        // 2.0% of 510 coins is 10.2, shown as +10, and 510 + 10 = 520; 2.0% of 10 gems is 0.2,
        // shown as +0, so gems stay 10.
        Assert.Equal(new[] { "510", "10", "+10 (2.0%)", "+0 (2.0%)", "520", "10" },
            new[] { Receipt.amountCoinText, Receipt.amountGemText, Receipt.bonusCoinText, Receipt.bonusGemText, Receipt.sumCoinText, Receipt.sumGemText }.Select(t => t.text));

        Tap(Receipt.getPaidButton);
        // The trash bonus at least; whether the decor bonus is paid is left as written (SLIPS.md, Leave).
        Assert.InRange(PD.gold.value - gold, 510 * 1.01 - 0.01, 510 * 1.02 + 0.01);
        // Gems rise by the order's 10, its booster is added, fame counts it and the order leaves
        // the save.
        Assert.Equal(10, PD.gem.value);
        Assert.Equal("Booster_1.1", PD.haveBoosters.Single().id);
        Assert.Equal(1, PD.fameCount);
        Assert.Empty(PD.factoryOrderDatas);
        Loop.Run(3.8f);
        Assert.Equal("FactoryScene", Scene);
    }

    [Fact]
    public void ABillboardBuysAStyleTheGoldCoversAndSendsAPieceToStorage()
    {
        StartRoom(1);
        // 150 gold: too little for Theme2, enough for Theme1.
        PD.gold.value = 150;
        var item = Decor(4);
        var board = OpenBillboard(item);
        var styles = board.transform.Find("Styles/Content");
        Tap(styles.Find("Theme2"));
        // Tapping a style previews its level sprite before any purchase.
        Assert.Same(item.itemLevelSprites[2].sprite, item.GetSpriteRenderer().sprite);
        Tap(board.transform.Find("Confirm"));
        // Short of gold, Confirm opens the coin alert and charges nothing.
        Assert.True(UI.coinLimitAlert.activeSelf);
        Assert.Equal(150, PD.gold.value);

        Tap(styles.Find("Theme1"));
        Tap(board.transform.Find("Confirm"));
        Loop.Run(0.4f);
        // 150 − 50 = 100 paid for Theme1; the item is now level 2 showing itemLevelSprites[1], and
        // the billboard closes.
        Assert.Equal(50, PD.gold.value);
        Assert.Equal("50", UI.goldText.text);
        Assert.Equal(2, item.GetCurrentLevel());
        Assert.Same(item.itemLevelSprites[1].sprite, item.GetSpriteRenderer().sprite);
        Assert.False(board.gameObject.activeSelf);

        var piece = Room<PieceItem>("Piece_1.1");
        // Storage hides the piece, marks it stored and counts it in the piece label.
        Tap(OpenBillboard(piece).transform.Find("Storage"));
        Loop.Run(0.4f);
        Assert.True(piece.isStored);
        Assert.False(piece.gameObject.activeSelf);
        Assert.Equal("1", UI.pieceNumberText.text);
    }

    [Fact]
    public void EditModeShowsTheShopBlocksAndTheCameraPansAndZoomsWithinItsLimits()
    {
        StartRoom(1);
        var editMode = Object.FindObjectOfType<RoomEditMode>();
        var block = Decor(4).transform.Find("ShopBlock").gameObject;
        Assert.False(editMode.GetIsEditMode());
        Assert.False(block.activeSelf);
        // The EditMode button toggles: the first tap shows the shop blocks, the second hides them.
        Tap(UI.rightTransform.Find("EditMode"));
        Assert.True(editMode.GetIsEditMode());
        Assert.True(block.activeSelf);
        Tap(UI.rightTransform.Find("EditMode"));
        Assert.False(block.activeSelf);

        var controller = CameraController.Instance;
        // The screen point of world (0, 3.8), where each pan starts.
        Vector2 wall = OnScreen(new Vector3(0, 3.8f));
        // Dragging 300 px right moves the camera left, past x = −1.
        Loop.Drag(wall, wall + new Vector2(300, 0), 10);
        Assert.True(Main.transform.position.x < -1);
        // Further pans stop at the limit: the view's left edge stays at or right of leftdownPos.x.
        for (int i = 0; i < 5; i++) Loop.Drag(wall, wall + new Vector2(300, 0), 10);
        Assert.True(Main.ScreenToWorldPoint(Vector3.zero).x >= controller.leftdownPos.x);

        // Fingers moving apart zoom in until the view width sits at the minimum, within 0.5 units.
        float size = Main.orthographicSize;
        Pinch(0.25f);
        Assert.InRange(Main.ScreenToWorldPoint(new Vector3(Screen.width, 0)).x - Main.ScreenToWorldPoint(Vector3.zero).x,
            controller.sizeRoomLimitMin, controller.sizeRoomLimitMin + 0.5f);
        // Fingers moving together zoom back out to within 0.25 of the size before the first pinch.
        Pinch(-0.25f);
        Assert.InRange(Main.orthographicSize, size - 0.25f, size);

        // Held keys zoom too: J in, H out, 0.1 a frame.
        size = Main.orthographicSize;
        // 5 frames of J take 0.5 off the size; 3 frames of H add 0.3 back, ending 0.2 below the
        // start.
        Hold(KeyCode.J, 5);
        Assert.Equal(size - 0.5f, Main.orthographicSize, 3);
        Hold(KeyCode.H, 3);
        Assert.Equal(size - 0.2f, Main.orthographicSize, 3);
    }

    /// <summary>A key held for the frames given, then let go.</summary>
    static void Hold(KeyCode key, int frames)
    {
        Loop.SetKey(key, true);
        for (int i = 0; i < frames; i++) Loop.Tick(Frame);
        // The release gets its own frame, so the key is up before the next step reads input.
        Loop.SetKey(key, false);
        Loop.Tick(Frame);
    }

    /// <summary>Two fingers on the room moving apart (or together) by the step each frame, for a hundred frames.</summary>
    static void Pinch(float step)
    {
        // The fingers sit either side of (400, 1200), starting 200 px apart.
        var center = new Vector2(400, 1200);
        // 101 frames, i from 0 to 100: at step 0.25 the half gap grows from 100 to 125 px, ending
        // 250 px apart; at −0.25 they end 150 px apart.
        for (int i = 0; i <= 100; i++)
        {
            var half = new Vector2(100 + i * step, 0);
            Loop.SetTouches(center - half, center + half);
            Loop.Tick(Frame);
        }
        // No touches lifts both fingers, and the frame lets the release be seen.
        Loop.SetTouches();
        Loop.Tick(Frame);
    }

    [Fact]
    public void AScreenshotIsPreviewedAndTheRoomCaptureIsShared()
    {
        StartRoom(1);
        var shot = Object.FindObjectOfType<RoomScreenShot>();
        // The shot opens a 480 by 270 preview, writes HouseMap_shot_0.png, hides the button and
        // gives the shot camera the main camera's size.
        Tap(shot.screenShotBtn);
        Assert.True(shot.screenShotCapturePopup.activeSelf);
        Assert.Equal((480, 270), (shot.imageCapture.texture.width, shot.imageCapture.texture.height));
        Assert.True(File.Exists(Path.Combine(dataPath, "HouseMap_shot_0.png")));
        Assert.False(shot.screenShotBtn.gameObject.activeSelf);
        Assert.Equal(Main.orthographicSize, ScreenshotCamera.Instance.shotCamera.orthographicSize);

        // Deny closes the preview, brings the button back and turns the shot camera off.
        Tap(shot.screenShotCapturePopup.transform.Find("Deny"));
        Assert.False(shot.screenShotCapturePopup.activeSelf);
        Assert.True(shot.screenShotBtn.gameObject.activeSelf);
        Assert.False(ScreenshotCamera.Instance.shotCamera.enabled);

        Tap(shot.screenShotBtn);
        // Sharing is checked through the line NativeShare.Share logs, with the subject and the
        // room_screen.png path.
        string log = Logged(() => { Tap(shot.screenShotCapturePopup.transform.Find("Share")); Loop.Run(0.2f); });
        Assert.Contains("NativeShare.Share: subject \"See my room!\", files: " + Path.Combine(dataPath, "room_screen.png"), log);
        // The shared capture is screen-sized, and every canvas is enabled again.
        Assert.Equal((Screen.width, Screen.height), (shot.imageCapture.texture.width, shot.imageCapture.texture.height));
        Assert.All(Object.FindObjectsOfType<Canvas>(), canvas => Assert.True(canvas.enabled));
    }

    [Fact]
    public void TheLoadingCoverHidesEachSceneSwitchAndUIBySceneFollowsTheScene()
    {
        StartWith(pd => pd.factoryOrderDatas.Add(Order(OrderId, new[] { 1, 2 })));
        var mapOnly = Object.FindObjectOfType<UIByScene>().gameObject;
        var cover = PopupManager.Instance.loadingCover.GetComponent<Image>();
        Loop.Tick(Frame);

        GoToRoom(OrderId);
        Assert.Equal("RoomScene", Scene);
        // Right after GoToRoom's 0.7 s the room is loaded but the cover is opaque and takes taps,
        // and the map-only UI is off.
        Assert.Equal(1, cover.color.a, 2);
        Assert.True(cover.raycastTarget);
        Assert.False(mapOnly.activeSelf);
        // 0.7 s more fades the cover clear and lets taps through.
        Loop.Run(0.7f);
        Assert.Equal(0, cover.color.a, 2);
        Assert.False(cover.raycastTarget);
        // The first decor icon starts invisible and is fully shown within 4 s.
        var icon = UI.decorContent.GetChild(0).GetChild(0).GetComponent<Image>();
        Assert.Equal(0, icon.color.a);
        Loop.Run(4f);
        Assert.Equal(1, icon.color.a);

        Tap(UI.backButton);
        // 3.7 s back to the factory brings the map-only UI back; 0.7 s more clears the cover.
        Loop.Run(3.7f);
        Assert.Equal("FactoryScene", Scene);
        Assert.True(mapOnly.activeSelf);
        Loop.Run(0.7f);
        Assert.False(cover.raycastTarget);
    }

    [Fact]
    public void FacebookInvitesFromTheRoomAreAnsweredCancelled()
    {
        StartRoom(1);
        // Taps Invite2 to Invite4, three buttons, and counts the logged requests that say
        // cancelled.
        string log = Logged(() => { for (int i = 2; i <= 4; i++) Tap(UI.rightTransform.Find("Invite" + i)); });
        Assert.Equal(3, log.Split('\n').Count(l => l.Contains("FacebookGameRequest") && l.Contains("cancelled")));
    }

    /// <summary>From the factory at house level 5: the map's first order accepted, its decor crafted and a coin reward (as a save holds them), shipped.</summary>
    FactoryOrderData ShipAMapOrder()
    {
        StartWith(pd => pd.houseValue.value = 3600);
        Tap(FactorySceneUI.Instance.getNewOrder);
        Loop.Run(0.7f);
        Tap(MapPopup.Instance.order1Transform);
        // The accepted order is then edited in place, every task finished and its coin set to 500,
        // before the restart and the ship tap.
        Tap(OrderPreviewPopup.Instance.transform.Find("Accept"));
        Loop.Run(0.7f);
        // Single: accepting adds exactly one order to a save that had none.
        var order = PD.factoryOrderDatas.Single();
        order.factoryOrderTaskDatas.ForEach(t => t.finished = true);
        order.coin = 500;
        Restart();
        Tap(FactorySceneUI.Instance.orderInfoShippingButton);
        // 3.8 s covers shipping and the switch to RoomScene.
        Loop.Run(3.8f);
        return order;
    }

    [Fact]
    public void WhatARoomEarnedStaysSavedThroughFactoryAndRoomAgain()
    {
        var order = ShipAMapOrder();
        Assert.Equal("RoomScene", Scene);
        // Each task's item id gives its decor number, e.g. Decor_1.3 gives 3, and that icon is
        // dropped on its spot.
        foreach (int n in order.factoryOrderTaskDatas.Select(t => int.Parse(t.itemRealId.Substring("Decor_1.".Length)))) DropIcon(n, Spot(n));
        Tap(UI.orderClaimButton);
        Tap(Receipt.getPaidButton);
        double paid = PD.gold.value;
        // More than the 20 gold a new save starts with shows the payout landed.
        Assert.True(paid > 20);
        Loop.Run(3.8f);
        Assert.Equal("FactoryScene", Scene);

        // A second visit: the file's gold, read after the switch, must equal what was paid.
        PD.factoryOrderDatas.Add(Order(OrderId + 100, new[] { 1 }));
        GoToRoom(OrderId + 100);
        Assert.Equal("RoomScene", Scene);
        Assert.Equal(paid, JsonConvert.DeserializeObject<PlayerData>(File.ReadAllText(SavePath)).gold.value);
    }
}
