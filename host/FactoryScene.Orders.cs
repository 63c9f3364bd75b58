// FactoryScene's order panel and what it opens: the two avatars, the get-new-order (map) and
// shipping buttons, the order ring, six task slots and the waiting-timer template as the last child,
// the material popup, the order's texts and flying effects; the map and the order preview (in
// FactoryScene.Map.cs); the craft and shipping popups on a camera canvas, whose scripts place
// things in world units of 100 screen pixels (MaterialUIDrag, ShippingPopup), and the main camera
// that canvas is seen through.
using UnityEngine;
using UnityEngine.UI;
using static Scenes;

public static partial class FactoryScene
{
    const int TaskSlots = 6;
    const int TaskMaterials = 3;

    static void OrderPanel(Transform canvas, FactorySceneUI ui)
    {
        ui.orderDecorScriptable = Asset<OrderDecorScriptable>("Data/OrderDecorScriptable");
        ui.decorMaterialScriptable = Asset<DecorMaterialScriptable>("Data/DecorMaterialScriptable");
        for (int i = 0; i < 8; i++) ui.materialSprites[i] = Asset<Sprite>("Materials/Material" + (i + 1));

        var panel = UI("OrderPanel", canvas, 540, 1600);
        ui.nonOrderImage = Button("NonOrder", panel, -400, 0).GetComponent<Image>();
        ui.orderInfoAvatar = Button("OrderAvatar", panel, -250, 0).GetComponent<Image>();
        Button("Info", ui.orderInfoAvatar.transform, -70, -70).onClick.AddListener(ui.ShowOrderPreview);   // beside the avatar, whose tap switches the view
        ui.getNewOrder = Button("GetNewOrder", panel, -250, 0);
        ui.getNewOrder.onClick.AddListener(ui.GetNewOrder);
        ui.openMapButton.GetComponent<Button>().onClick.AddListener(ui.GetNewOrder);
        ui.orderInfoShippingButton = Button("Shipping", panel, 400, 0);
        ui.orderInfoClaimButton = Hidden(Button("Claim", panel, 400, 0));
        ui.orderInfoCoinText = Text("Coin", panel, -250, -100);
        ui.orderInfoHouseValueText = Text("HouseValue", panel, -150, -100);
        ui.taskNumberText = Text("TaskNumber", panel, -50, -100);
        ui.orderView = UI<CircularScrollView>("OrderView", panel, -320, 0);
        ui.taskContent = UI("Tasks", panel, 80, 0);
        for (int i = 0; i < TaskSlots; i++) TaskSlot(i, ui.taskContent, -250 + i * 100);
        Text("Timer", UI("WaitingTimer", ui.taskContent, 350, 0)).raycastTarget = false;
        ui.materialPopup = MaterialPopup(panel);
        ui.nonOrderMaterialNotice = Image("Notice", ui.nonOrderImage.transform, 30, 30).gameObject;
        ui.orderMaterialNotice = Image("Notice", ui.orderInfoAvatar.transform, 30, 30).gameObject;
        ui.fxclaimcoin = Effect(Image("CoinFx", panel)).gameObject;
        ui.fxclaimhousevalue = Effect(Image("HouseValueFx", panel)).gameObject;
        ui.avatarFirstOrder = Effect(Image("AvatarFx", panel)).gameObject;

        MapPopup(canvas, ui);
        MainCamera();
        var world = Canvas("WorldCanvas", 5);
        world.renderMode = RenderMode.ScreenSpaceCamera;
        world.transform.localScale = Vector3.one * 0.01f;
        ui.craftDecorPopup = CraftDecorPopup(world.transform);
        ui.shippingPopup = ShippingPopup(world.transform);
    }

    /// <summary>A task slot: the decor, its materials (a grid, or the build timer), checks and highlights.</summary>
    static void TaskSlot(int index, Transform tasks, float x)
    {
        var slot = Button("Task" + (index + 1), tasks, x).transform;
        Image("Image", slot, 0, 10).gameObject.AddComponent<NativeSizeScale>();
        var materials = UI("Materials", slot, 0, -40);
        var grid = UI("Grid", materials);
        for (int k = 1; k <= TaskMaterials; k++) Image("Image", UI("Material" + k, grid, -40 + (k - 1) * 40));
        Text("Timer", materials);
        UI("Highlight", materials);
        foreach (var name in new[] { "FX_Claim", "WaitingTimer", "FinishCheck1", "FinishCheck2", "Highlight" }) UI(name, slot);
        foreach (var graphic in slot.gameObject.GetComponentsInChildren<Graphic>(true)) graphic.raycastTarget = graphic.transform == slot;   // the slot takes the tap
    }

    /// <summary>A task's needs: finish (map order) or claim (random order), and a row per material.</summary>
    static GameObject MaterialPopup(Transform panel)
    {
        var popup = UI("MaterialPopup", panel, 0, -200);
        popup.localScale = Vector3.zero;
        Button("FinishButton", popup, 0, -150);
        Text("Coin", Button("ClaimButton", popup, 0, -150).transform);
        var grid = UI("Grid", popup, 0, 40);
        for (int k = 1; k <= TaskMaterials; k++)
        {
            var row = UI("Material" + k, grid, -100 + (k - 1) * 100);
            Image("Image", row);
            Text("Need", row, 0, -30);
            Text("Have", row, 0, -60);
            UI("Finish", row, 0, -60);
        }
        return popup.gameObject;
    }

    /// <summary>An orthographic camera over the screen at 100 pixels per world unit.</summary>
    static void MainCamera()
    {
        var camera = Add("Main Camera").AddComponent<Camera>();
        camera.tag = "MainCamera";
        camera.orthographicSize = Screen.height / 200f;
        camera.transform.position = new Vector3(0, 0, -10);
    }

    /// <summary>Three material slots (icon and amount) to drag onto the craft machine, the decor, effects and buttons.</summary>
    static CraftDecorPopup CraftDecorPopup(Transform world)
    {
        var popup = Hidden(UI<CraftDecorPopup>("CraftDecorPopup", world));
        var panel = UI("Panel", popup.transform);
        var icons = new Image[3];
        var numbers = new Text[3];
        for (int k = 0; k < 3; k++)
        {
            var slot = UI("Material" + (k + 1), panel, -120 + k * 120, -300);
            icons[k] = Image("Icon", slot);
            numbers[k] = Text("Number", slot, 0, -70);
        }
        (popup.material1, popup.material2, popup.material3) = (icons[0], icons[1], icons[2]);
        (popup.material1Text, popup.material2Text, popup.material3Text) = (numbers[0], numbers[1], numbers[2]);
        popup.craftMachine = UI("CraftMachine", panel, 0, 300);
        popup.decorImage = Image("Decor", popup.craftMachine, 0, 150);
        popup.decorTimerText = Text("Timer", popup.craftMachine, 0, -150);
        popup.craftingAnim = Hidden(UI("CraftingAnim", popup.craftMachine)).gameObject;
        popup.craftingFx = UI<ParticleSystem>("CraftingFx", popup.craftMachine);
        popup.finishFx = Hidden(UI<ParticleSystem>("FinishFx", popup.craftMachine));
        popup.fxDecorImage = Hidden(UI("DecorFx", popup.decorImage.transform)).gameObject;
        popup.closeButton = Button("Close", panel, 400, 700);
        popup.closeButton.onClick.AddListener(popup.ClosePopup);
        popup.completeButton = Hidden(Button("Complete", panel, 0, -500));
        popup.completeButton.onClick.AddListener(popup.ClosePopup);
        return popup;
    }

    /// <summary>The delivery truck and an item (its image under a slot) per task it collects.</summary>
    static ShippingPopup ShippingPopup(Transform world)
    {
        var popup = Hidden(UI<ShippingPopup>("ShippingPopup", world));
        popup.mainMove = UI("Truck", popup.transform);
        popup.dropFx = UI<ParticleSystem>("DropFx", popup.mainMove);
        popup.tasks = new Image[TaskSlots];
        for (int i = 0; i < TaskSlots; i++) popup.tasks[i] = Image("Image", UI("Item" + (i + 1), popup.transform));
        return popup;
    }
}
