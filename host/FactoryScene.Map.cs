// FactoryScene's map of orders and the order preview. Both are awake from the start (their
// Instance is read before they are first shown) and hide themselves on the first frame.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Scenes;

public static partial class FactoryScene
{
    /// <summary>
    /// Builds the map popup and stores each part in MapPopup's fields. It also builds the order
    /// preview and keeps it on the map, so map code reaches the preview through
    /// map.orderPreviewPopup.
    /// </summary>
    static void MapPopup(Transform canvas, FactorySceneUI ui)
    {
        var map = ui.mapPopup = UI<MapPopup>("MapPopup", canvas, 540, 960);
        var panel = UI("Panel", map.transform);   // first child: it slides in and out
        map.closeButton = Button("Close", panel, 400, 850);
        map.closeButton.onClick.AddListener(map.ClosePopup);
        // The unexpand button and the prestige panel start hidden under the sliding panel. The
        // fame bar, house image and house buttons start visible.
        map.unexpandButton = Hidden(Button("Unexpand", panel, 300, 850));
        map.prestigePanel = Hidden(UI("PrestigePanel", panel)).gameObject;
        map.fameBar = UI<PowerBar2>("FameBar", panel, 0, 700);
        map.fameBar.bar = Image("Bar", map.fameBar.transform);
        map.houseImage = Image("House", panel, -400, 700);
        map.houseImage.gameObject.AddComponent<Button>();
        map.houseImage.gameObject.AddComponent<NativeSizeScale>();
        (map.house1Icon, map.house2Icon, map.house3Icon) = (Asset<Sprite>("Map/House1"), Asset<Sprite>("Map/House2"), Asset<Sprite>("Map/House3"));
        map.infoText = Text("Text", Hidden(UI("Info", panel, -250, 600)));
        var houses = new Button[3];
        for (int i = 0; i < 3; i++)
        {
            // Each house is placed at x = -300 + i × 300 and y 450. For i = 0, 1 and 2 that gives
            // x -300, 0 and 300.
            var house = houses[i] = Button("House" + (i + 1), panel, -300 + i * 300, 450);
            UI("Done", house.transform);
            // Both buttons sit at the same offset (0, -60) under their house. All three enhance
            // buttons call the same ShowEnhance and all three move buttons call the same
            // ShowPrestige, so the listener does not say which house was tapped.
            Button("EnhanceButton", house.transform, 0, -60).onClick.AddListener(map.ShowEnhance);
            Button("MoveButton", house.transform, 0, -60).onClick.AddListener(map.ShowPrestige);
        }
        (map.house1, map.house2, map.house3) = (houses[0], houses[1], houses[2]);
        (map.star1, map.star2, map.star3) = (UI("Star1", panel).gameObject, UI("Star2", panel).gameObject, UI("Star3", panel).gameObject);
        (map.cloud1, map.cloud2) = (UI("Cloud1", panel).gameObject, UI("Cloud2", panel).gameObject);
        (map.dominate1, map.dominate2) = (UI("Dominate1", panel).gameObject, UI("Dominate2", panel).gameObject);
        // The map content is added after the stars, clouds and dominate objects. Unity UI draws
        // later siblings on top, so the areas and order markers lie above them.
        MapContent(map, panel);
        map.freeRefreshButton = Button("FreeRefresh", panel, -200, -750);
        Text("Text", map.freeRefreshButton.transform);
        map.gemRefreshButton = Button("GemRefresh", panel, 200, -750);
        Text("Text", map.gemRefreshButton.transform);
        map.refreshPanel = Hidden(UI("RefreshPanel", panel));
        map.confirmRefreshButton = Button("Confirm", map.refreshPanel, 0, -200);
        // The preview is a child of the canvas, not of the panel, so it does not slide in and out
        // with the map's panel.
        map.orderPreviewPopup = OrderPreviewPopup(canvas);
        // StartDeactive is added last, once every child and listener exists.
        map.gameObject.AddComponent<StartDeactive>();
    }

    /// <summary>
    /// The three maps' areas (a 700 × 200 band each, two triangles), a pin per order slot and
    /// above it the order's marker, a small button with the customer's avatar.
    /// </summary>
    static void MapContent(MapPopup map, Transform panel)
    {
        map.mapContent = UI("Map", panel);
        var areas = new PolygonCollider2D[3][];
        for (int m = 0; m < 3; m++)
        {
            // Each map's band rises by 200. Map 0 spans y -450 to -250, map 1 spans -250 to -50,
            // and map 2 spans -50 to 150.
            float bottom = -450 + m * 200, top = bottom + 200;
            areas[m] = new PolygonCollider2D[2];
            for (int t = 0; t < 2; t++)
            {
                areas[m][t] = UI<PolygonCollider2D>("Area" + (m + 1) + "." + (t + 1), map.mapContent);
                // Triangle 0 (bottom-left, top-left, top-right) and triangle 1 (bottom-left,
                // top-right, bottom-right) share the diagonal. Together they cover the whole
                // 700-wide band.
                areas[m][t].points = t == 0
                    ? new[] { new Vector2(-350, bottom), new Vector2(-350, top), new Vector2(350, top) }
                    : new[] { new Vector2(-350, bottom), new Vector2(350, top), new Vector2(350, bottom) };
            }
        }
        (map.map1Collider2Ds, map.map2Collider2Ds, map.map3Collider2Ds) = (areas[0], areas[1], areas[2]);
        var markers = new Transform[3];
        // Actions are indexed by slot, so marker i opens order i + 1.
        UnityAction[] shows = { map.ShowOrder1, map.ShowOrder2, map.ShowOrder3 };
        for (int i = 0; i < 3; i++)
        {
            // The pin is made just before its marker, so the marker draws above it.
            UI("Button" + (i + 1), map.mapContent);
            var marker = Button("Order" + (i + 1), map.mapContent);
            ((RectTransform)marker.transform).sizeDelta = new Vector2(60, 60);
            marker.onClick.AddListener(shows[i]);
            var avatar = Image("Avatar", marker.transform);
            avatar.rectTransform.sizeDelta = new Vector2(60, 60);
            // The avatar covers the whole 60 × 60 marker. With raycasts off, taps reach the
            // marker's own image and its click listener.
            avatar.raycastTarget = false;
            markers[i] = marker.transform;
        }
        (map.order1Transform, map.order2Transform, map.order3Transform) = (markers[0], markers[1], markers[2]);
    }

    /// <summary>The preview: customer, description, rewards, a picture per task, accept, cancel and close.</summary>
    static OrderPreviewPopup OrderPreviewPopup(Transform canvas)
    {
        var preview = UI<OrderPreviewPopup>("OrderPreviewPopup", canvas, 540, 960);
        var p = preview.transform;
        preview.boosterScriptable = Asset<BoosterScriptable>("Data/BoosterScriptable");
        preview.avatarImage = Image("Avatar", p, -300, 400);
        preview.descriptionText = Text("Description", p, 100, 400);
        preview.coinText = Text("Coin", p, -250, 250);
        preview.gemText = Text("Gem", p, 0, 250);
        preview.boosterImage = Image("Booster", p, 250, 250);
        preview.houseValueText = Text("HouseValue", p, 0, 150);
        preview.taskImages = new Image[TaskSlots];
        for (int i = 0; i < TaskSlots; i++)
        {
            // Task i goes to x = -300 + (i % 3) × 300, with y 0 for the first three and -150
            // after. For example, i = 4 gives (0, -150), so six slots form two rows of three.
            preview.taskImages[i] = Image("Task" + (i + 1), p, -300 + i % 3 * 300, i < 3 ? 0 : -150);
            preview.taskImages[i].gameObject.AddComponent<NativeSizeScale>();
        }
        Button("Accept", p, -150, -350).onClick.AddListener(preview.AcceptOrder);
        Button("Cancel", p, 150, -350).onClick.AddListener(preview.CancelOrder);
        Button("Close", p, 400, 500).onClick.AddListener(preview.ClosePopup);
        // The preview must be awake from the start like the map, because its Instance is read
        // before it is first shown.
        preview.gameObject.AddComponent<StartDeactive>();
        return preview;
    }
}
