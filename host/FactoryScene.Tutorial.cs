// FactoryScene's tutorial pieces (its steps are scene data and are not written): the story with
// its skip, the dialogs on PopupManager's canvas that TutorialSupporter shows and binds by name,
// and the hint hands.
using Spine.Unity;
using UnityEngine;
using static Scenes;

public static partial class FactoryScene
{
    static partial void TutorialPieces(Transform canvas, FactorySceneUI ui)
    {
        Story(canvas, ui);
        OrderHints(canvas, ui);
        // Switched off: a tutorial step switches it on (FactoryMachine.OnTap asks whether it is enabled).
        UI<TutorialCollectMaterialHint>("TutorialCollectMaterialHint", canvas).enabled = false;
    }

    /// <summary>
    /// The story that TutorialSupporter.ShowStory/CloseStory show and close. Its Skip button switches
    /// on SkipStory, which passes the story's step (NextStepMySelf takes four arguments, more than
    /// an Inspector listener can give).
    /// </summary>
    static void Story(Transform canvas, FactorySceneUI ui)
    {
        var story = Hidden(UI("Story", canvas, 540, 960));
        ui.storyGameobject = story.gameObject;
        var skipped = Hidden(UI<SkipStory>("Skipped", story));
        Button("Skip", story, 400, -800).onClick.AddListener(() => skipped.gameObject.SetActive(true));
    }

    /// <summary>
    /// The tutorial's dialogs, children of PopupManager's canvas above the mask: a tap on one is a
    /// checkpoint; its character talks, then idles (TutorialEnableChracter).
    /// </summary>
    static void TutorialDialogs(Transform popupCanvas)
    {
        string[] names = { "TutorialCustomerSayGood", "TutorialMaxSayNewOrder", "TutorialMaxSayBooster", "TutorialLilySayUseGem" };
        for (int i = 0; i < names.Length; i++)
        {
            var dialog = Hidden(Button(names[i], popupCanvas, 540, 600 + i * 200));
            var enable = dialog.gameObject.AddComponent<TutorialEnableChracter>();
            enable.character = UI<SkeletonGraphic>("Character", dialog.transform);
            enable.startAnimation = "talk";
        }
    }

    /// <summary>
    /// TutorialOrderHint's hands (the task hand is placed on a task by the script, the order hand
    /// waits at the order avatar) and TutorialOrderClaimHint's hand on the shipping button, whose
    /// tap claims the finished order.
    /// </summary>
    static void OrderHints(Transform canvas, FactorySceneUI ui)
    {
        var order = UI<TutorialOrderHint>("TutorialOrderHint", canvas);
        order.tutorialTaskHand = Hidden(UI("TaskHand", order.transform)).gameObject;
        order.tutorialOrderHand = Hidden(UI("OrderHand", order.transform)).gameObject;
        order.tutorialOrderHand.transform.position = ui.orderInfoAvatar.transform.position;
        var claim = UI<TutorialOrderClaimHint>("TutorialOrderClaimHint", canvas);
        claim.claimButton = ui.orderInfoShippingButton;
        claim.tutorialHand = Hidden(UI("Hand", claim.claimButton.transform)).gameObject;
    }
}
