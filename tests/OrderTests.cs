/*
 * Plays the order flow through taps and frames. It covers random orders in the task list, the
 * map's three offers and their refreshes, the order preview, crafting each decor task, and
 * shipping a finished order to RoomScene. Task slots are children of the task list, whose last
 * child is a template, so active slots are counted among the other children. Most tests start at
 * house value 3600 with every material plentiful, open the map and accept an order. They then read
 * the player data, the slot and preview pictures, and the saved file. Map timers are wall-clock
 * times in the player data, so tests move them by editing timeRemaining or by sleeping.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>C. Orders: random orders, the map and its orders, crafting decor, shipping to the room.</summary>
public class OrderTests : GameTest
{
    static FactorySceneUI UI => FactorySceneUI.Instance;
    static MapPopup Map => MapPopup.Instance;
    static OrderPreviewPopup Preview => OrderPreviewPopup.Instance;
    static MapOrderData MapOrders => PD.mapOrderData;
    static Transform Task(int i) => UI.taskContent.GetChild(i);
    /// <summary>
    /// The last child is the template, which is not a slot.
    /// </summary>
    static Transform Template => UI.taskContent.GetChild(UI.taskContent.childCount - 1);
    static Transform Popup(string path) => UI.materialPopup.transform.Find(path);
    static Transform Marker(int slot) => new[] { Map.order1Transform, Map.order2Transform, Map.order3Transform }[slot - 1];
    static FactoryOrderData[] Offered => new[] { MapOrders.order1Data, MapOrders.order2Data, MapOrders.order3Data };
    /// <summary>
    /// Indexes of the active slots, with the template left out.
    /// </summary>
    static int[] ActiveSlots => Enumerable.Range(0, UI.taskContent.childCount - 1).Where(i => Task(i).gameObject.activeSelf).ToArray();
    static string Art(Transform t, string child = "Image") => t.Find(child).GetComponent<Image>().sprite.name;

    /// <summary>Where the object is on the screen: overlay UI is in pixels, the rest is seen through the main camera.</summary>
    static Vector2 OnScreen(Transform t) =>
        t.root.GetComponent<Canvas>().renderMode == RenderMode.ScreenSpaceOverlay ? t.position : Camera.main.WorldToScreenPoint(t.position);

    /// <summary>
    /// Taps land where the object is drawn, so markers and popups under a camera-rendered canvas
    /// are hit as well.
    /// </summary>
    static void Tap(Component c) => Loop.Click(OnScreen(c.transform));

    /// <summary>The order's decor pictures in room 1's atlas: "Decor_1.3(2)" is "Decor_1_3_2", theme 0 has no postfix.</summary>
    static string[] Pictures(FactoryOrderData order) =>
        order.factoryOrderTaskDatas.Select(t => t.itemRealId.Replace('.', '_') + (order.theme > 0 ? "_" + order.theme : "")).ToArray();

    static string[] PreviewPictures => Preview.taskImages.Where(i => i.gameObject.activeSelf).Select(i => i.sprite.name).ToArray();

    /// <summary>A save at house level 5 (the map is open) with plenty of every material.</summary>
    void StartAtMap(Action<PlayerData> change = null) => StartWith(pd =>
    {
        pd.houseValue.value = 3600;
        // All eight materials are set to 100000.
        for (int i = 0; i < 8; i++) pd.material.materials[i] = 100000;
        change?.Invoke(pd);
    });

    static void OpenMap()
    {
        Tap(UI.getNewOrder);
        // 0.7 seconds of frames pass before the map's orders are read.
        Loop.Run(0.7f);
    }

    /// <summary>Opens the map slot's order in the preview and accepts it.</summary>
    static FactoryOrderData Accept(int slot)
    {
        Tap(Marker(slot));
        Tap(Preview.transform.Find("Accept"));
        Loop.Run(0.7f);
        // Single also checks that exactly one order has been accepted.
        return PD.factoryOrderDatas.Single();
    }

    [Fact]
    public void AFreshStartGetsRandomOrdersAndMachinesToBuy()
    {
        Start();
        Assert.True(FactoryManager.Instance.factoryMachines[1].buyButton.gameObject.activeSelf);
        Assert.True(UI.achievementButton.activeSelf);
        // A fresh start has one random order at once and a second one after ten seconds.
        Assert.Equal(new[] { 0 }, ActiveSlots);
        Loop.Run(10.5f, 0.5f);
        Assert.Equal(new[] { 0, 1 }, ActiveSlots);
    }

    [Fact]
    public void RandomOrdersComeEveryTenSecondsUpToSixOnceTheTutorialAllowsThem()
    {
        // A save at the tutorial's start, before it turns random orders on.
        StartWith(pd => { pd.tutorialStep = 0; pd.canGenerateOrder = false; pd.randOrderDatas.Clear(); pd.prevRandOrderId = 0; });
        // Ten and a half seconds pass without an order while the tutorial holds orders back.
        Loop.Run(10.5f, 0.5f);
        Assert.Empty(PD.randOrderDatas);

        TutorialSupporter.Instance.SetCanRandomOrder();
        Loop.Run(5, 0.5f);
        // Five seconds after orders are allowed, the list is shown but still empty; the first
        // order comes once ten seconds have passed.
        Assert.True(Template.gameObject.activeSelf);
        Assert.Empty(PD.randOrderDatas);
        Loop.Run(5.1f, 0.5f);
        Assert.Single(PD.randOrderDatas);

        Loop.Run(60, 0.5f);   // orders 2 to 6, and a seventh cycle that finds the slots full

        Assert.Equal(6, PD.randOrderDatas.Count);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, ActiveSlots);
        Assert.Equal(PD.randOrderDatas.Select(o => Pictures(o)[0]), ActiveSlots.Select(i => Art(Task(i))));
        // The first order's first task needs 7 of material 0.
        Assert.Equal(7, PD.randOrderDatas[0].factoryOrderTaskDatas[0].materials[0]);
    }

    [Fact]
    public void ClaimingARandomOrderSpendsItsMaterialsAndPaysItsCoin()
    {
        StartWith(pd => pd.material.materials[0] = 50);
        Assert.Equal(new[] { 0 }, ActiveSlots);

        Tap(Task(0));
        Loop.Run(0.35f);
        var claim = Popup("ClaimButton");
        // Coin 7, need 7, have 50.
        Assert.Equal(new[] { "7", "7", "50" }, new[] { "ClaimButton/Coin", "Grid/Material1/Need", "Grid/Material1/Have" }.Select(p => Popup(p).GetComponent<Text>().text));
        Assert.False(Popup("FinishButton").gameObject.activeSelf);
        Tap(claim);

        // 50 minus the 7 needed leaves 43, and the 7 coin brings the gold to 27.
        Assert.Equal(43, PD.material.materials[0]);
        Assert.Equal(27, PD.gold.value);
        Assert.Empty(PD.randOrderDatas);
        Assert.Empty(ActiveSlots);
    }

    [Fact]
    public void TheMapOffersThreeOrdersAndRefreshesForGemsOrFreeAfterTheHour()
    {
        StartAtMap(pd => pd.gem.value = 12);
        OpenMap();

        // Sorted before comparing, so the slots' order does not matter.
        Assert.Equal(new[] { "Order 1", "Order 2", "Order 3" }, Offered.Select(o => o.description).OrderBy(d => d));
        Assert.Equal(new[] { 1001, 1002, 1003 }, Offered.Select(o => o.id));
        Assert.All(Offered, o => Assert.Equal("Room1", o.roomName));
        Assert.All(Offered, o => Assert.InRange(o.factoryOrderTaskDatas.Count, 4, 6));
        // Each marker's avatar shows the customer of the order in its slot.
        Assert.Equal(Offered.Select(o => "Customer" + o.customerId), new[] { 1, 2, 3 }.Select(n => Art(Marker(n), "Avatar")));
        Assert.False(Map.freeRefreshButton.interactable);

        Tap(Map.gemRefreshButton);
        Tap(Map.confirmRefreshButton);
        // The gem refresh cost 5 gems and brought the next three ids.
        Assert.Equal(7, PD.gem.value);
        Assert.Equal(new[] { 1004, 1005, 1006 }, Offered.Select(o => o.id));

        Tap(Map.closeButton);
        Loop.Run(0.7f);
        Assert.False(Map.gameObject.activeSelf);
        // With the free timer set a minute into the past, the next opening refreshes for free: ids
        // 1007 to 1009 arrive and no gems are spent.
        MapOrders.timeRemaining = DateTime.Now.AddMinutes(-1).ToString();
        OpenMap();
        Assert.Equal(new[] { 1007, 1008, 1009 }, Offered.Select(o => o.id));
        Assert.Equal(7, PD.gem.value);
    }

    [Fact]
    public void APaidRefreshKeepsTheFreeRefreshLockedForItsNewHour()
    {
        StartAtMap(pd => pd.gem.value = 5);
        OpenMap();
        Tap(Map.closeButton);
        Loop.Run(0.7f);
        // Two seconds left on the free timer.
        MapOrders.timeRemaining = DateTime.Now.AddSeconds(2).ToString();
        OpenMap();   // the free refresh counts down its last seconds

        Tap(Map.gemRefreshButton);
        Tap(Map.confirmRefreshButton);
        // Real time runs past the old end, yet the free refresh stays locked, because the paid
        // refresh started a new hour.
        System.Threading.Thread.Sleep(2100);
        Loop.Run(1.1f);
        Assert.False(Map.freeRefreshButton.interactable);
    }

    [Fact]
    public void ARefreshNearTheEndOfTheRowOffersOnlyTheOrdersLeftInIt()
    {
        StartAtMap(pd => { pd.gem.value = 5; pd.currentMapOrder = 8; });
        OpenMap();
        // With currentMapOrder at 8, the window offers orders 17 to 19.
        Assert.Equal(new[] { "Order 17", "Order 18", "Order 19" }, Offered.Select(o => o.description).OrderBy(d => d));

        PD.currentMapOrder = 9;   // one more delivered: the window holds order 19 alone
        Tap(Map.gemRefreshButton);
        Tap(Map.confirmRefreshButton);
        Assert.Equal("Order 19", MapOrders.order1Data.description);
        Assert.Null(MapOrders.order2Data);
        Assert.Null(MapOrders.order3Data);
        // Empty slots hide their markers.
        Assert.False(Marker(2).gameObject.activeSelf);
        Assert.False(Marker(3).gameObject.activeSelf);
    }

    [Fact]
    public void ASecondMapCopyDestroysItselfAndLeavesTheMapReachable()
    {
        Start();
        var map = Map;
        // A second MapPopup is created at run time.
        Scenes.Add("MapPopup").AddComponent<MapPopup>();
        Loop.Tick(0.02f);
        // After a frame, Instance is still the first map.
        Assert.Same(map, Map);
    }

    [Fact]
    public void AMapOrderIsCancelledOrAcceptedInItsPreview()
    {
        StartAtMap();
        OpenMap();
        Tap(Marker(2));
        Assert.Equal(MapOrders.order2Data.description, Preview.descriptionText.text);
        Tap(Preview.transform.Find("Cancel"));
        // Cancelling marks the slot as cancelled and disables its marker.
        Assert.True(MapOrders.order2Cancelled);
        Assert.False(Marker(2).GetComponent<Button>().interactable);
        Assert.False(Preview.IsShowing());

        var offered = MapOrders.order1Data;
        Tap(Marker(1));
        Assert.Equal(offered.houseValue.ToString(), Preview.houseValueText.text);
        Assert.Equal(Pictures(offered), PreviewPictures);
        Tap(Preview.transform.Find("Accept"));
        Loop.Run(0.7f);
        var order = PD.factoryOrderDatas.Single();

        Assert.Equal(offered.id, order.id);
        // Accepting makes it the one order in progress and the one being viewed, with one slot per
        // task showing its decor picture.
        Assert.Equal(1, PD.currentInListOrder);
        Assert.True(PD.isViewOrder);
        Assert.False(Map.gameObject.activeSelf);
        Assert.False(Preview.IsShowing());
        Assert.Equal(Enumerable.Range(0, order.factoryOrderTaskDatas.Count), ActiveSlots);
        Assert.Equal(Pictures(order), ActiveSlots.Select(i => Art(Task(i))));
        Assert.Equal(order.factoryOrderTaskDatas.Count.ToString(), UI.taskNumberText.text);
    }

    [Fact]
    public void ThePanelsPreviewShowsTheOrderInProgressAfterDeliveries()
    {
        StartWith(pd => { pd.houseValue.value = 3600; pd.currentMapOrder = 2; });   // no materials: the avatar shows no notice
        OpenMap();
        var offered = MapOrders.order1Data.description;
        var order = Accept(1);

        Tap(UI.orderInfoAvatar.transform.Find("Info"));
        Assert.Equal(Pictures(order), PreviewPictures);
        Assert.Equal(offered, Preview.descriptionText.text);
        // Accepting from the panel's preview keeps the same order rather than adding a second
        // copy.
        Tap(Preview.transform.Find("Accept"));

        Assert.Equal(order.id, PD.factoryOrderDatas.Single().id);
        Assert.Equal(1, PD.currentInListOrder);

        Tap(UI.nonOrderImage);
        // Tapping the empty area leaves the order view after 0.6 seconds, and tapping the avatar
        // returns to it.
        Loop.Run(0.6f);
        Assert.False(PD.isViewOrder);
        Tap(UI.orderInfoAvatar);   // the tap reaches the avatar, not its Info button
        Assert.True(PD.isViewOrder);
    }

    /// <summary>Crafts the task in slot i: its material popup's finish button, then the materials dragged onto the craft machine.</summary>
    static void Craft(int i)
    {
        Tap(Task(i));
        Loop.Run(0.35f);
        Tap(Popup("FinishButton"));
        Loop.Tick(0.02f);
        var craft = UI.craftDecorPopup;
        Loop.Drag(OnScreen(craft.material1.transform), OnScreen(craft.craftMachine), 10);
        // 1.6 seconds pass for the craft to finish before the task is read.
        Loop.Run(1.6f);
    }

    [Fact]
    public void DraggingTheMaterialsOntoTheCraftMachineFinishesTheTask()
    {
        StartAtMap();
        OpenMap();
        var task = Accept(1).factoryOrderTaskDatas[0];
        var before = PD.material.materials.ToArray();

        Craft(0);

        var craft = UI.craftDecorPopup;
        Assert.True(task.finished);
        // Each material dropped by exactly what the task needed, compared element by element.
        Assert.Equal(before.Zip(task.materials, (have, need) => have - need), PD.material.materials);
        Assert.True(Task(0).Find("FinishCheck1").gameObject.activeSelf);
        Assert.True(craft.completeButton.gameObject.activeSelf);
        // The decor picture is drawn in full colour once it is crafted.
        Assert.Equal(Color.white, craft.decorImage.color);
    }

    [Fact]
    public void AFinishedOrderIsShippedToTheRoom()
    {
        StartAtMap();
        OpenMap();
        var order = Accept(1);
        // Shipping stays off until every task is crafted.
        Assert.False(UI.orderInfoShippingButton.interactable);
        for (int i = 0; i < order.factoryOrderTaskDatas.Count; i++) Craft(i);
        Assert.True(UI.orderInfoShippingButton.interactable);
        var pictures = ActiveSlots.Select(i => Art(Task(i))).ToArray();

        Tap(UI.orderInfoShippingButton);
        Assert.True(UI.shippingPopup.gameObject.activeSelf);
        Assert.Equal(pictures, UI.shippingPopup.tasks.Where(t => t.transform.parent.gameObject.activeSelf).Select(t => t.sprite.name));
        // Shipping empties the task slots at once.
        Assert.Empty(ActiveSlots);
        // 3.8 seconds bring up RoomScene.
        Loop.Run(3.8f);

        Assert.Equal("RoomScene", SceneManager.GetActiveScene().name);
        Assert.Equal(order.id, PD.currentSelectOrder);
        // The chosen order is also written to the save file.
        Assert.Equal(order.id, JsonConvert.DeserializeObject<PlayerData>(File.ReadAllText(SavePath)).currentSelectOrder);
    }

    [Fact]
    public void NeitherClaimNorFinishIsOfferedWhileAMaterialIsShort()
    {
        // 6 of material 0 is one short of the 7 the first random order needs.
        StartAtMap(pd => pd.material.materials[0] = 6);
        Tap(Task(0));
        Loop.Run(0.35f);
        Assert.False(Popup("ClaimButton").gameObject.activeSelf);

        OpenMap();
        Accept(1);
        Tap(Task(0));
        Loop.Run(0.35f);
        Assert.False(Popup("FinishButton").gameObject.activeSelf);
        // A map task that cannot be finished is not highlighted either.
        Assert.False(Task(0).Find("Highlight").gameObject.activeSelf);
    }
}
