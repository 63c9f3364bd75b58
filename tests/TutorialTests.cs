/*
 * Runs FactoryScene, and once RoomScene, with step lists made here in place of the scene's own,
 * and checks how TutorialManager moves through them, saves the step and lets taps through
 * TutorialMasker. StartAt installs a scene builder that makes the steps again on every build, so
 * targets such as Machine(1) point into the live scene, then restarts from a save at the given
 * step. Steps come from NewStep, Action and Check. Taps go through Loop.Click at a transform's
 * position, and the asserts read the mask's followed target, the manager's current step and the
 * step saved in PD.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>F. Tutorial: steps, checkpoints, skips, the mask's input filter, runtime binding, hint hands.</summary>
public class TutorialTests : GameTest
{
    static TutorialManager Tutorial => TutorialManager.Instance;
    static TutorialMasker Mask => Tutorial.GetComponent<TutorialMasker>();
    /// <summary>
    /// Machines are numbered from 1 in FactoryManager's list; Result is a machine's child.
    /// </summary>
    static Transform Machine(int id) => Object.FindObjectOfType<FactoryManager>().factoryMachines[id - 1].transform;
    static Transform Result(int id) => Machine(id).Find("Result");
    /// <summary>PopupManager's canvas; while the scene is built again, the new copy (the kept one goes on).</summary>
    static Transform PopupCanvas => Object.FindObjectsOfType<PopupManager>().Last().transform;
    static Transform Dialog(string name) => PopupCanvas.Find(name);

    /// <summary>A tap on the object's screen position.</summary>
    static void Tap(Component c) => Loop.Click(c.transform.position);

    /// <summary>A step as the Inspector makes one (strings, arrays and events empty), resuming at itself.</summary>
    static Step NewStep(int number, Transform follow = null, Action<Step> set = null)
    {
        var step = new Step
        {
            step = number, restartStep = number, transformToFollow = follow,
            transformsToCheck = new Transform[0], namesToCheck = new string[0], nameToFind = "", nameDragFrom = "",
            nameDragTo = "", nameToAllowMove = "", description = "", methodNameIf = "",
            callback = new UnityEvent(), checkIntervalCallback = new UnityEvent(), checkBy = new UntilCheckEvent(),
            findTranformCallback = new FindTransformEvent(), findCheckpointCallback = new FindTransformEvent(),
        };
        // set runs last, so it can override any default above.
        set?.Invoke(step);
        return step;
    }

    /// <summary>
    /// An action step runs its callback and moves on without a tap.
    /// </summary>
    static Step Action(int number, UnityAction callback) => NewStep(number, set: s => { s.isAction = true; s.callback.AddListener(callback); });

    /// <summary>
    /// A checkpoint over the given targets: ALL needs each one tapped, ANY just one.
    /// </summary>
    static Step Check(int number, Step.CheckType type, params Transform[] targets) =>
        NewStep(number, set: s => { s.isMultiCheck = true; s.checkType = type; s.transformsToCheck = targets; });

    /// <summary>
    /// Runs FactoryScene with these steps as its scene data (made again each time it is built), from a
    /// save at the given step.
    /// </summary>
    void StartAt(int saved, Func<Step[]> steps, Action<PlayerData> save = null)
    {
        // Every FactoryScene build, restarts included, gets a new step list bound to that build's
        // objects.
        Loop.SceneBuilders["FactoryScene"] = () =>
        {
            FactoryScene.Build();
            var list = steps();
            Object.FindObjectOfType<TutorialSupporter>().steps = list;
            // tutorialMaxStep is the highest step number, set on every manager, kept or new.
            foreach (var manager in Object.FindObjectsOfType<TutorialManager>()) manager.tutorialMaxStep = list.Max(s => s.step);
        };
        Start();
        // The step goes into the save and the game restarts, so the tutorial starts there.
        PD.tutorialStep = saved;
        save?.Invoke(PD);
        Restart();
    }

    [Fact]
    public void ASavedStepStartsAndATapOnItsTargetRunsTheActionStepAfterItAndSaves()
    {
        StartAt(1, () => new[]
        {
            NewStep(1, Machine(1)),
            Action(2, () => PopupManager.Instance.ShowTutorialBackground()),
            NewStep(3, Result(1)),
        });
        Loop.Run(0.1f);
        Assert.True(Mask.IsShowing());
        Assert.Same(Machine(1), Mask.transformToFollow);

        // Tapping the target ends step 1; action 2 runs at once, and step 3 is saved and followed.
        Tap(Machine(1));
        Assert.True(PopupManager.Instance.tutorialBackground.activeSelf);
        Assert.Equal(3, PD.tutorialStep);
        Assert.Same(Result(1), Mask.transformToFollow);

        // After a restart the tutorial resumes at 3.
        Restart();
        Loop.Run(0.1f);
        Assert.Equal(3, Tutorial.tutorialStep);
        Assert.Same(Result(1), Mask.transformToFollow);
    }

    [Fact]
    public void ACheckpointStepPassesOnceAllOrAnyOfItsTargetsAreTapped()
    {
        StartAt(1, () => new[]
        {
            Action(1, () => { TutorialSupporter.Instance.ShowTutorialCustomerSayGood(); TutorialSupporter.Instance.ShowTutorialMaxSayNewOrder(); }),
            Check(2, Step.CheckType.ALL, Dialog("TutorialCustomerSayGood"), Dialog("TutorialMaxSayNewOrder")),
            Check(3, Step.CheckType.ANY, Dialog("TutorialCustomerSayGood"), Dialog("TutorialMaxSayNewOrder")),
            NewStep(4, Machine(1)),
        });
        Loop.Run(0.1f);
        // The same dialog tapped twice does not meet ALL; the other is still needed.
        Tap(Dialog("TutorialCustomerSayGood"));
        Tap(Dialog("TutorialCustomerSayGood"));
        Assert.Equal(2, Tutorial.tutorialStep);
        Tap(Dialog("TutorialMaxSayNewOrder"));
        Assert.Equal(3, Tutorial.tutorialStep);
        // ANY passes on one tap.
        Tap(Dialog("TutorialMaxSayNewOrder"));
        Assert.Equal(4, PD.tutorialStep);
    }

    [Fact]
    public void SkipPassesTheStoryAndAStepSkipsItselfOnceItsConditionHolds()
    {
        StartAt(1, () => new[]
        {
            Action(1, () => TutorialSupporter.Instance.ShowStory()),
            NewStep(2, set: s => s.isNoMask = true),
            Action(3, () => { TutorialSupporter.Instance.CloseStory(); TutorialSupporter.Instance.ShowTutorialMaxSayBooster(); }),
            NewStep(4, Dialog("TutorialMaxSayBooster"), s => { s.isCanSkip = true; s.methodNameIf = "IsTaskInactive"; s.gotoStep = 6; }),
            NewStep(5, Machine(1)),
            NewStep(6, Result(1)),
        });
        Loop.Run(0.1f);
        var story = FactorySceneUI.Instance.storyGameobject;
        Assert.True(story.activeSelf);
        // Skip closes the story and the saved step reaches 4.
        Tap(story.transform.Find("Skip"));
        Assert.False(story.activeSelf);
        Assert.Equal(4, PD.tutorialStep);

        // Step 4 holds while the booster dialog is up; once hidden, its condition holds within 0.6
        // s and gotoStep jumps to 6, past 5.
        Loop.Run(1f);
        Assert.Equal(4, PD.tutorialStep);
        Dialog("TutorialMaxSayBooster").gameObject.SetActive(false);
        Loop.Run(0.6f);
        Assert.Equal(6, PD.tutorialStep);
    }

    [Fact]
    public void UnderTheMaskATapReachesOnlyTheStepsTarget()
    {
        StartAt(1, () => new[] { NewStep(1, Machine(1)), NewStep(2, Result(1)), NewStep(3, Machine(1)) });
        Loop.Run(2.2f);
        // Before the machine, a tap on Result is held back: nothing collected, step still 1.
        Tap(Result(1));
        Assert.Equal(0, PD.material.materials[0]);
        Assert.Equal(1, Tutorial.tutorialStep);

        // Machine then Result: material is collected, the machine's storage empties and the step
        // reaches 3.
        Tap(Machine(1));
        Tap(Result(1));
        Assert.True(PD.material.materials[0] > 0);
        Assert.Equal(0, PD.machineStorage.materials[0]);
        Assert.Equal(3, PD.tutorialStep);
    }

    /// <summary>Under the cover, the first spot a capsule turned as the scene sets it: a tap reaches the step's second spot, its allowed-move target.</summary>
    [Fact]
    public void UnderATurnedCapsuleATapReachesTheSecondSpot()
    {
        Button move = null;
        StartAt(1, () =>
        {
            move = Scenes.Button("Move", Object.FindObjectOfType<FactorySceneUI>().transform, 240, 1400);
            return new[] { NewStep(1, set: s => s.transformAllowMove = move.transform), NewStep(2, Machine(1)) };
        });
        (Mask.capsuleLength, Mask.capsuleRadius, Mask.capsuleAngle) = (300, 50, 90);
        // The capsule is 300 long, radius 50, turned 90 degrees, set after start.
        int taps = 0;
        move.onClick.AddListener(() => taps++);
        Loop.Run(0.1f);

        Tap(move);
        Assert.Equal(1, taps);
    }

    /// <summary>In the room the mask's hole is where the room's camera shows the step's target, so a tap there goes through.</summary>
    [Fact]
    public void InTheRoomTheMaskLetsATapThroughWhereItsTargetIsDrawn()
    {
        // Step 1 finds Trash1 by name in the room and marks it as not UI.
        Func<Step[]> steps = () => new[] { NewStep(1, set: s => { s.nameToFind = "Trash1"; s.isNotUI = true; }), NewStep(2) };
        // RoomScene gets the same steps when built.
        Loop.SceneBuilders["RoomScene"] = () => { RoomScene.Build(); Object.FindObjectOfType<TutorialSupporter>().steps = steps(); };
        StartAt(1, steps, pd => pd.factoryOrderDatas.Add(RoomTests.Order(1001, new[] { 1 })));
        RoomTests.GoToRoom(1001);
        Loop.Run(0.2f);
        var trash = RoomManager.Instance.transform.Find("Trash1");
        Assert.Same(trash, Mask.transformToFollow);

        // A click where the room camera draws Trash1 goes through and ends step 1.
        Loop.Click(RoomSceneUI.Instance.mainCamera.WorldToScreenPoint(trash.position));
        Assert.Equal(2, PD.tutorialStep);
    }

    [Fact]
    public void TargetsThatAppearLaterAreBoundByTheirNames()
    {
        StartAt(1, () => new[]
        {
            NewStep(1, set: s => s.nameToFind = "Offer/Buy"),
            NewStep(2, set: s => { s.isMultiNameCheck = true; s.namesToCheck = new[] { "Offer/Close" }; }),
            NewStep(3, Machine(1)),
        });
        // Offer with Buy and Close is made after the start; TutorialNeedTransform on it lets the
        // steps bind by path name.
        var offer = Scenes.UI("Offer", FactorySceneUI.Instance.transform, 540, 960);
        var buy = Scenes.Button("Buy", offer, -100, 0);
        var close = Scenes.Button("Close", offer, 100, 0);
        offer.gameObject.AddComponent<TutorialNeedTransform>();
        Loop.Run(0.1f);
        Assert.Same(buy.transform, Mask.transformToFollow);

        Tap(buy);
        Tap(close);   // under the mask that covers the screen: only a checkpoint takes the tap
        Assert.Equal(3, PD.tutorialStep);
    }

    [Fact]
    public void AKeptTargetRebindsItsStepWhenItsSceneLoadsAgain()
    {
        // KeptButton runs inside the step builder, so each build adds a Next button on the newest
        // PopupManager canvas.
        StartAt(1, () => new[] { NewStep(1, KeptButton()), NewStep(2, Machine(1)) });
        // Loading FactoryScene again binds step 1 to the Next button on the kept canvas.
        SceneManager.LoadScene("FactoryScene");
        Loop.Run(0.1f);
        var next = PopupManager.Instance.transform.Find("Next");
        Assert.Same(next, Mask.transformToFollow);

        Tap(next);
        Assert.Equal(2, PD.tutorialStep);
    }

    /// <summary>A button on PopupManager's canvas, which is kept across scenes, with TutorialStepTransform.</summary>
    static Transform KeptButton()
    {
        var next = Scenes.Button("Next", PopupCanvas, 540, 400);
        next.gameObject.AddComponent<TutorialStepTransform>();
        return next.transform;
    }

    [Fact]
    public void ADuplicateSupporterGoesAndTheLivingOneStaysTheInstance()
    {
        Start();
        var supporter = TutorialSupporter.Instance;
        // A second TutorialSupporter is added; after a frame the first is still Instance.
        Scenes.Add("TutorialSupporter").AddComponent<TutorialSupporter>();
        Loop.Tick(0.02f);

        Assert.Same(supporter, TutorialSupporter.Instance);
    }

    [Fact]
    public void TheFindActionsMakeEachDialogTheCheckpointOfItsStep()
    {
        string[] names = { "TutorialCustomerSayGood", "TutorialMaxSayNewOrder", "TutorialMaxSayBooster", "TutorialLilySayUseGem" };
        StartAt(1, () =>
        {
            var s = Object.FindObjectOfType<TutorialSupporter>();
            UnityAction[] shows =
                { s.ShowTutorialCustomerSayGood, s.ShowTutorialMaxSayNewOrder, s.ShowTutorialMaxSayBooster, s.ShowTutorialLilySayUseGem };
            UnityAction<int>[] finds =
            {
                s.FindTutorialCustomerSayGoodTransformCheck, s.FindTutorialMaxSayNewOrderTransformCheck,
                s.FindTutorialMaxSayBoosterTransformCheck, s.FindTutorialLilySayUseGemTransformCheck,
            };
            // Four pairs: action 2i+1 shows dialog i, check 2i+2 finds it; i = 3 gives steps 7 and
            // 8, then step 9.
            return Enumerable.Range(0, 4).SelectMany(i =>
            {
                // The check starts with no targets; its find callback supplies them.
                var check = Check(2 * i + 2, Step.CheckType.ANY);
                check.isActionFindCheck = true;
                check.findCheckpointCallback.AddListener(finds[i]);
                return new[] { Action(2 * i + 1, shows[i]), check };
            }).Append(NewStep(9, Machine(1))).ToArray();
        });
        Loop.Run(0.1f);
        for (int i = 0; i < 4; i++)
        {
            // Each dialog tap passes its check, and the next action shows the next dialog.
            Assert.Equal(2 * i + 2, Tutorial.tutorialStep);
            Tap(Dialog(names[i]));
        }
        Assert.Equal(9, PD.tutorialStep);
    }

    /// <summary>Slip 7: the refound achievement row is the step's checkpoint, not a target to follow.</summary>
    [Fact]
    public void RefindingTheAchievementCheckpointMakesTheRowItsCheckpoint()
    {
        StartAt(1, () =>
        {
            var button = Object.FindObjectOfType<FactorySceneUI>().achievementButton.GetComponent<Button>();
            var s = Object.FindObjectOfType<TutorialSupporter>();
            // Step 1 opens achievements and refinds the checkpoint for step 2, which has no
            // targets of its own.
            return new[]
            {
                Action(1, () => { button.onClick.Invoke(); s.RefindAchievementCheckPoint(2); }),
                Check(2, Step.CheckType.ANY),
                NewStep(3, Machine(1)),
            };
        }, pd => pd.achievements.Single(a => a.id == "ProduceMaterial1").count = 100);
        Loop.Run(0.1f);
        // With ProduceMaterial1's count at 100, a tap on its row passes step 2 and adds
        // Booster_1.1.
        Tap(AchievementPopup.Instance.GetAchievementTransform("ProduceMaterial1"));
        Assert.Equal(3, PD.tutorialStep);
        Assert.Equal("Booster_1.1", PD.haveBoosters.Single().id);
    }

    [Fact]
    public void TheHintHandsShowWhenTheirConditionsHold()
    {
        UnityAction enableCollectHint = () => TutorialCollectMaterialHint.Instance.enabled = true;
        // The order needs 3 of the first material and nothing else.
        StartAt(1, () => new[] { Action(1, enableCollectHint), NewStep(2, Result(1)), NewStep(3, Machine(1)) },
            pd => pd.factoryOrderDatas.Add(new FactoryOrderData
            {
                customerId = 1,
                factoryOrderTaskDatas = { new FactoryOrderTaskData { materials = new double[] { 3, 0, 0, 0, 0, 0, 0, 0 } } },
            }));
        var orderHand = Object.FindObjectOfType<TutorialOrderHint>().tutorialOrderHand;
        var claimHand = Object.FindObjectOfType<TutorialOrderClaimHint>().tutorialHand;
        var collectHand = Machine(1).GetComponent<FactoryMachine>().tutorialHint;
        var claim = FactorySceneUI.Instance.orderInfoShippingButton;
        claim.interactable = false;   // as ShowOrderInfo makes it until every task is done
        // Claim off for 2.4 s, then on: at 6.9 s no hand shows; by 7.5 s the claim and collect
        // hands do.
        Loop.Run(2.4f);
        claim.interactable = true;
        Loop.Run(4.5f);
        Assert.False(claimHand.activeSelf);
        Assert.False(collectHand.activeSelf);
        Assert.False(orderHand.activeSelf);
        Loop.Run(0.6f);
        Assert.True(claimHand.activeSelf);
        Assert.True(collectHand.activeSelf);

        // Collecting shows the order hand; the collect hand goes within a second.
        Tap(Result(1));
        Assert.True(orderHand.activeSelf);
        Loop.Run(1f);
        Assert.False(collectHand.activeSelf);
    }

    [Fact]
    public void ADialogsCharacterTalksThenIdles()
    {
        Start();
        var dialog = Dialog("TutorialMaxSayBooster").gameObject;
        var character = dialog.GetComponent<TutorialEnableChracter>().character;
        // The character talks, then idles after 1.1 s; hiding the dialog hides it.
        TutorialSupporter.Instance.ShowTutorialMaxSayBooster();
        Assert.True(character.gameObject.activeInHierarchy);
        Assert.Equal("talk", character.AnimationState.ToString());
        Loop.Run(1.1f);
        Assert.Equal("idle", character.AnimationState.ToString());

        dialog.SetActive(false);
        Assert.False(character.gameObject.activeSelf);
    }

    [Fact]
    public void ACharacterWithAFirstDelayWaitsInItsOwnIdle()
    {
        Start();
        var dialog = Dialog("TutorialMaxSayBooster").gameObject;
        var enable = dialog.GetComponent<TutorialEnableChracter>();
        (enable.idleAnimation, enable.firstDelay) = ("rest", 1f);   // as the scene may set them
        // With a first delay of 1 s, the character starts in the given idle, rest.
        dialog.SetActive(true);

        Assert.Equal("rest", enable.character.AnimationState.ToString());
    }
}
