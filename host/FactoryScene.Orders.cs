// FactoryScene's order panel, as plain as FactorySceneUI.Start needs it: the two avatars, the
// get-new-order and shipping buttons, the order ring, the task slots (here only the last child,
// the waiting-timer template), the material popup and the notices.
using UnityEngine;
using UnityEngine.UI;
using static Scenes;

public static partial class FactoryScene
{
    static void OrderPanel(Transform canvas, FactorySceneUI ui)
    {
        var panel = UI("OrderPanel", canvas, 540, 1600);
        ui.nonOrderImage = Button("NonOrder", panel, -400, 0).GetComponent<Image>();
        ui.orderInfoAvatar = Button("OrderAvatar", panel, -250, 0).GetComponent<Image>();
        ui.getNewOrder = Button("GetNewOrder", panel, -250, 0);
        ui.orderInfoShippingButton = Button("Shipping", panel, 400, 0);
        ui.orderView = UI<CircularScrollView>("OrderView", panel, -320, 0);
        ui.taskContent = UI("Tasks", panel, 80, 0);
        Text("Timer", UI("WaitingTimer", ui.taskContent));
        ui.materialPopup = UI("MaterialPopup", panel, 0, -200).gameObject;
        ui.materialPopup.transform.localScale = Vector3.zero;
        ui.nonOrderMaterialNotice = Image("Notice", ui.nonOrderImage.transform, 30, 30).gameObject;
        ui.orderMaterialNotice = Image("Notice", ui.orderInfoAvatar.transform, 30, 30).gameObject;
    }
}
