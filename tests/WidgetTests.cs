/*
 * Tests shared UI and camera widgets by building their objects with Loop.Build and Scenes.Add as a
 * scene would hold them. Each test then drives frames, drags, mouse state or screen size through
 * Loop and asserts the visible result. The helpers Rect, Set, Near and Bar are shared across
 * tests. Set writes serialized fields by reflection, and Near compares positions and sizes within
 * a tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>G4. Shared widgets, each on objects built as a scene holds them.</summary>
public class WidgetTests : GameTest
{
    /// <summary>
    /// One frame at 30 frames per second, so each Loop.Tick(Frame) advances one thirtieth of a
    /// second.
    /// </summary>
    const float Frame = 1f / 30f;

    /// <summary>
    /// Adds a named object under parent (null puts it at the root, as the ZoomLabel prefab does)
    /// and sizes it. It returns the RectTransform so calls can nest, as Label inside Frame does.
    /// </summary>
    static RectTransform Rect(string name, Transform parent, float width, float height)
    {
        var rect = Scenes.Add(name, parent).AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    /// <summary>Sets a serialized field as the scene file would (enums by their number).</summary>
    static void Set(object target, string field, object value)
    {
        // Looks up public and private instance fields, so private serialized fields can be
        // written. A misspelled name makes GetField return null, and the SetValue below then
        // throws NullReferenceException.
        var f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // Enum.ToObject turns a number such as 3 into the enum member numbered 3. Any other value
        // must already match the field's type, or SetValue throws ArgumentException.
        f.SetValue(target, f.FieldType.IsEnum ? Enum.ToObject(f.FieldType, value) : value);
    }

    /// <summary>
    /// Passes on distance, not per axis: expected (250, 90) against actual (250.3, 90.2) gives a
    /// distance of about 0.36, which is under the default 0.5.
    /// </summary>
    static void Near(Vector2 expected, Vector2 actual, float tolerance = 0.5f) =>
        Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", was " + actual);

    [Fact]
    public void TabbarColoursTheSelectedTabsLabel()
    {
        Tabbar bar = null;
        Loop.Build(() =>
        {
            bar = Scenes.Add("Tabbar").AddComponent<Tabbar>();
            for (int i = 0; i < 3; i++)
            {
                var tab = Scenes.Add("Tab" + i, bar.transform).AddComponent<Toggle>();
                Scenes.Add("Label", tab.transform).AddComponent<Text>();
                // This listener is the only path from a toggle change to TabbarHasChanged, so
                // setting isOn below is what recolours the labels.
                tab.onValueChanged.AddListener(_ => bar.TabbarHasChanged());
                bar.tabs.Add(tab);
            }
        });
        var selected = new Color(154f / 255f, 0, 0);
        Color[] Labels() => bar.tabs.Select(t => t.GetComponentInChildren<Text>().color).ToArray();

        bar.tabs[1].isOn = true;
        Assert.Equal(new[] { Color.white, selected, Color.white }, Labels());

        // Tab 1 is turned off before tab 2 is turned on, so at most one tab is on at each change,
        // and only tab 2's label is expected coloured.
        bar.tabs[1].isOn = false;
        bar.tabs[2].isOn = true;
        Assert.Equal(new[] { Color.white, Color.white, selected }, Labels());
    }

    [Fact]
    public void CircularScrollViewSnapsADragToTheNearestChildAndScrollsItUnderTheMark()
    {
        var center = new Vector2(540, 960);
        // Child 0 starts exactly here, 200 units straight above the centre.
        var mark = center + new Vector2(0, 200);
        var children = new List<Transform>();
        var clicks = new List<(int child, float ringAngle, bool scripted)>();
        CircularScrollView view = null;
        Loop.Build(() =>
        {
            Scenes.Add("EventSystem").AddComponent<EventSystem>();
            var canvas = Scenes.Add("Canvas").AddComponent<Canvas>();
            var ring = Rect("OrderView", canvas.transform, 400, 400);
            ring.position = center;
            view = ring.gameObject.AddComponent<CircularScrollView>();
            view.offsetAngle = 30;
            for (int i = 0; i < 5; i++)
            {
                var order = Scenes.Add("Order" + i, ring);
                order.AddComponent<Image>();
                int n = i;
                // Records which child was clicked, the ring's z angle at that moment, and whether
                // the view still had an Invoke pending, which marks a click made by the view's own
                // code.
                order.AddComponent<Button>().onClick.AddListener(() => clicks.Add((n, view.transform.rotation.eulerAngles.z, view.IsInvoking)));
                children.Add(order.transform);
            }
        });
        // One tick lets the view lay out its children around the ring.
        Loop.Tick(Frame);
        for (int i = 0; i < 5; i++)
        {
            // Child i lies i × 30° counterclockwise from the top on a 200-unit circle. For
            // example, Order3 at 90° sits at centre + (-200, 0), where the drag below starts.
            double a = i * 30 * Math.PI / 180;
            Near(center + new Vector2((float)(-200 * Math.Sin(a)), (float)(200 * Math.Cos(a))), children[i].position);
        }

        // Order3 sits at the left; dragging up there turns the ring 10° per degree of pointer angle,
        // clockwise by about 56°, which leaves Order2 nearest the mark when the drag ends.
        Loop.Drag(center + new Vector2(-200, 0), center + new Vector2(-200, 40), 2);
        // The drag produces exactly one click. With the ring at about 304° (that is, −56°),
        // Order2's 60° becomes 4° from the top, Order1's becomes −26° and Order3's 34°, so Order2
        // is nearest.
        var (picked, ringAngle, scripted) = Assert.Single(clicks);
        Assert.Equal(2, picked);
        Assert.InRange(ringAngle, 303f, 305f);
        Assert.True(scripted);
        // Half a second lets the ring finish turning Order2 onto the mark.
        Loop.Run(0.5f);
        Near(mark, children[2].position);

        // ScrollTo clicks its target at once, so the last click is checked without ticking.
        view.ScrollTo(children[0]);
        Assert.Equal(0, clicks.Last().child);
        Loop.Run(0.5f);
        Near(mark, children[0].position);

        // Order0 dragged from the top into the right half, clockwise as before, turns the ring the same way.
        Loop.Drag(mark, mark + new Vector2(40, 0), 2);
        // Ends just like the first drag: Order2 is picked at about 304°.
        Assert.Equal(2, clicks.Last().child);
        Assert.InRange(clicks.Last().ringAngle, 303f, 305f);
    }

    [Fact]
    public void ChildSizeFitterFitsTheLabelSizePlusOffsetWithinItsClamp()
    {
        RectTransform box = null, label = null;
        Loop.Build(() =>
        {
            box = Scenes.Add("Bubble").AddComponent<RectTransform>();
            var fitter = box.gameObject.AddComponent<ChildSizeFitter>();
            Set(fitter, "horizontalFit", 3);   // PreferredClampSize
            Set(fitter, "verticalFit", 2);     // PreferredSize
            Set(fitter, "offset", new Vector2(20, 10));
            Set(fitter, "minSize", new Vector2(100, 0));
            Set(fitter, "maxSize", new Vector2(250, 0));
        });
        Loop.Tick(Frame);   // no label yet
        // The first child's first child is the one measured.
        label = Rect("Label", Rect("Frame", box, 999, 999), 300, 80);
        Loop.Run(1);
        // Width is 300 + 20 = 320, clamped to the maximum 250. Height is 80 + 10 = 90, since the
        // vertical PreferredSize ignores the zero min and max. The Frame's 999 size never appears,
        // because only the label is measured.
        Near(new Vector2(250, 90), box.sizeDelta);

        label.sizeDelta = new Vector2(50, 40);
        Loop.Run(1);
        // Width is 50 + 20 = 70, raised to the minimum 100. Height is 40 + 10 = 50.
        Near(new Vector2(100, 50), box.sizeDelta);
    }

    [Fact]
    public void SpriteNumberTextShowsOneDigitImagePerDigit()
    {
        // Digit d's sprite is (10 + d) × 20 and is named after d, so Shown reads the digits back
        // from sprite names and widths tell the digits apart.
        var digits = Enumerable.Range(0, 10).Select(d => Sprite.Create(
            new Texture2D(10 + d, 20, TextureFormat.RGBA32, false) { name = d.ToString() }, new Rect(0, 0, 10 + d, 20), new Vector2(0.5f, 0.5f))).ToArray();
        SpriteNumberText number = null;
        Loop.Build(() => (number = Scenes.Add("Level").AddComponent<SpriteNumberText>()).numberSprites = digits);
        Image[] Images() => number.GetComponentsInChildren<Image>();
        // GetComponentsInChildren without includeInactive returns only active images, so an image
        // left over for a dropped digit does not count.
        string Shown() => string.Concat(Images().Select(i => i.sprite.name));

        number.text = "407";
        Loop.Tick(Frame);
        Assert.Equal("407", Shown());
        // The first image shows digit 4, and its width 10 + 4 = 14 shows each image takes its
        // sprite's size.
        Assert.Equal(new Vector2(14, 20), Images()[0].rectTransform.sizeDelta);

        number.text = "52";
        Loop.Tick(Frame);
        // The shorter number leaves only two active images.
        Assert.Equal("52", Shown());

        number.text = "5x";
        Loop.Tick(Frame);
        // "5x" is rejected: text reverts to the last accepted value, and the images stay
        // unchanged.
        Assert.Equal("52", number.text);
        Assert.Equal("52", Shown());

        // A minus sign is rejected as well.
        number.text = "-5";
        Loop.Tick(Frame);
        Assert.Equal("52", number.text);
        Assert.Equal("52", Shown());
    }

    [Fact]
    public void CameraSizeAspectKeepsTheReferenceWidthWithinItsBound()
    {
        // Sets the screen, builds a fresh camera and reads its size straight after Build without a
        // tick, so the size must be set during building.
        float SizeOn(int width, int height, bool less)
        {
            Loop.SetScreen(width, height);
            Camera camera = null;
            Loop.Build(() =>
            {
                camera = Scenes.Add("Main Camera").AddComponent<Camera>();
                var fit = camera.gameObject.AddComponent<CameraSizeAspect>();
                fit.originalSize = 5;
                fit.originalAspect = 16f / 9f;
                fit.less = less;
                fit.greater = !less;
            });
            return camera.orthographicSize;
        }

        // 1024 × 768 has aspect 4/3, narrower than 16/9. With less set, the size grows to 5 ×
        // (16/9) / (4/3) = 6.667, keeping the visible width 2 × size × aspect at about 17.78.
        Assert.Equal(6.667f, SizeOn(1024, 768, less: true), 3);
        // 2560 × 1080 has aspect about 2.37, wider than 16/9, so with less set the size stays at
        // 5.
        Assert.Equal(5f, SizeOn(2560, 1080, less: true), 3);
        Assert.Equal(5f, SizeOn(1024, 768, less: false), 3);
        // With greater set, the wide screen shrinks the size to 5 × (16/9) / 2.37 = 3.75, and the
        // narrow screen on the line above is left at 5.
        Assert.Equal(3.75f, SizeOn(2560, 1080, less: false), 3);
    }

    [Fact]
    public void SizeByCameraSizesByTheCamerasZoomBetweenItsSizes()
    {
        // The min and max camera sizes are written on the prefab and reach the label through
        // Instantiate.
        var prefab = Scenes.Prefab("Prefabs/ZoomLabel", () =>
        {
            var size = Rect("ZoomLabel", null, 200, 100).gameObject.AddComponent<SizeByCamera>();
            Set(size, "defaultMinCameraSize", 2f);
            Set(size, "defaultMaxCameraSize", 8f);
            return size;
        });
        Camera camera = null;
        RectTransform label = null;
        Loop.Build(() =>
        {
            camera = Scenes.Add("Main Camera").AddComponent<Camera>();
            label = UnityEngine.Object.Instantiate(prefab).GetComponent<RectTransform>();
            label.GetComponent<SizeByCamera>().camera = camera;
        });
        camera.orthographicSize = 8;
        Loop.Tick(Frame);
        // At the maximum camera size of 8, the label keeps its full 200 × 100. At the minimum of
        // 2, it is halved to 100 × 50.
        Near(new Vector2(200, 100), label.sizeDelta);

        camera.orthographicSize = 2;
        Loop.Tick(Frame);
        Near(new Vector2(100, 50), label.sizeDelta);
    }

    [Fact]
    public void ScaleFollowCopiesTheFollowedScale()
    {
        Transform followed = null, follower = null;
        Loop.Build(() =>
        {
            followed = Scenes.Add("Machine").transform;
            follower = Scenes.Add("Shadow").transform;
            follower.gameObject.AddComponent<ScaleFollow>().transformFollow = followed;
        });
        followed.localScale = new Vector3(1.5f, 0.5f, 1);
        Loop.Tick(Frame);
        Assert.Equal(new Vector3(1.5f, 0.5f, 1), follower.localScale);
    }

    [Fact]
    public void ButtonEnableChildShowsChildrenByInteractableAndText()
    {
        Button button = null;
        Text count = null;
        GameObject badge = null, locked = null;
        Loop.Build(() =>
        {
            button = Scenes.Add("Upgrade").AddComponent<Button>();
            badge = Scenes.Add("Badge", button.transform);
            locked = Scenes.Add("Lock", button.transform);
            count = Scenes.Add("Count", button.transform).AddComponent<Text>();
            count.text = "3";
            var show = button.gameObject.AddComponent<ButtonEnableChild>();
            show.textLengthCheck = count;
            show.childs = new[] { badge.transform };
            show.inverseChilds = new[] { locked.transform };
        });
        (bool, bool) Shown() => (badge.activeSelf, locked.activeSelf);

        Loop.Tick(Frame);
        // The badge needs the button interactable and non-empty text. The lock shows only while
        // the button is not interactable.
        Assert.Equal((true, false), Shown());

        button.interactable = false;
        Loop.Tick(Frame);
        Assert.Equal((false, true), Shown());

        count.text = "";
        button.interactable = true;
        Loop.Tick(Frame);
        // Empty text hides the badge even while the button is interactable, and the lock stays
        // hidden.
        Assert.Equal((false, false), Shown());

        count.text = "5";
        Loop.Tick(Frame);
        Assert.Equal((true, false), Shown());
    }

    [Fact]
    public void ButtonInteractableImageGreysOutWithItsButton()
    {
        Button button = null;
        Image icon = null;
        Loop.Build(() =>
        {
            button = Scenes.Add("Buy").AddComponent<Button>();
            icon = Scenes.Add("Icon", button.transform).AddComponent<Image>();
            icon.color = Color.red;
            icon.gameObject.AddComponent<ButtonInteractableImage>().disableColor = Color.gray;
        });
        // This tick runs the component once while the icon is still red, before the button
        // changes.
        Loop.Tick(Frame);

        button.interactable = false;
        Loop.Tick(Frame);
        Assert.Equal(Color.gray, icon.color);

        button.interactable = true;
        Loop.Tick(Frame);
        // Re-enabling the button restores red, not the Image default.
        Assert.Equal(Color.red, icon.color);
    }

    [Fact]
    public void ButtonSoundPlaysTheButtonSound()
    {
        Button button = null;
        Loop.Build(() =>
        {
            var sounds = Scenes.Add("SoundManager");
            var manager = sounds.AddComponent<SoundManager>();
            manager.musicAudioSource = sounds.AddComponent<AudioSource>();
            manager.soundAudioSource = sounds.AddComponent<AudioSource>();
            manager.listRoomAudio.Add(Resources.Load<AudioClip>("Sounds/Theme"));
            manager.buttonSound = Resources.Load<AudioClip>("Sounds/Click");
            button = Scenes.Add("Close").AddComponent<Button>();
            button.onClick.AddListener(button.gameObject.AddComponent<ButtonSound>().PlayButtonSound);
        });
        Loop.Tick(Frame);

        // Logged runs onClick.Invoke and returns the text captured meanwhile. The click clip must
        // appear there as played one-shot.
        Assert.Contains("AudioSource.PlayOneShot: Click", Logged(button.onClick.Invoke));
    }

    /// <summary>ShopBlockButton keeps its gesture only in its protected flags, for subclasses.</summary>
    class ShopBlock : ShopBlockButton
    {
        /// <summary>
        /// Reads the protected press and drag flags so the test can assert the gesture.
        /// </summary>
        public (bool press, bool drag) State => (bPress, bDrag);
    }

    [Fact]
    public void ShopBlockButtonTakesAPressUnlessOverUIOrTheItemRefusesTouch()
    {
        ShopBlock block = null;
        Item item = null;
        GameObject overlay = null;
        Loop.Build(() =>
        {
            Scenes.Add("EventSystem").AddComponent<EventSystem>();
            var camera = Scenes.Add("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            // The camera is pulled back 10 on z so objects at the origin lie in front of it.
            camera.transform.position = new Vector3(0, 0, -10);
            item = Scenes.Add("Sofa").AddComponent<Item>();
            item.enabled = false;   // only asked whether it refuses touch
            var button = Scenes.Add("ShopBlock", item.transform);
            button.AddComponent<BoxCollider2D>();
            block = button.AddComponent<ShopBlock>();
            overlay = Scenes.Add("Popup").AddComponent<Canvas>().gameObject;
            var cover = Rect("Cover", overlay.transform, 1080, 1920);
            cover.gameObject.AddComponent<Image>();
            cover.position = new Vector2(540, 960);
            // The overlay starts inactive so the first gesture reaches the block.
            overlay.SetActive(false);
        });
        // Moves the mouse along the row y = 960 with the given button state, then ticks one frame
        // so the block sees each state on its own frame.
        void Mouse(float x, bool down) { Loop.SetMouse(new Vector3(x, 960), down); Loop.Tick(Frame); }
        Loop.Tick(Frame);

        Mouse(540, true);
        // A press alone sets only press; a 20-unit move with the button held adds drag; release
        // clears both.
        Assert.Equal((true, false), block.State);
        Mouse(560, true);
        Assert.Equal((true, true), block.State);
        Mouse(560, false);
        Assert.Equal((false, false), block.State);

        overlay.SetActive(true);
        Mouse(540, true);
        Mouse(560, true);
        // With the full-screen cover active, neither press nor drag is taken.
        Assert.Equal((false, false), block.State);
        // Releases the button so the next gesture starts from button up.
        Mouse(560, false);

        overlay.SetActive(false);
        item.SetNoTouch(true);
        Mouse(540, true);
        // An item that refuses touch keeps the press from being taken.
        Assert.Equal((false, false), block.State);
        Mouse(540, false);
    }

    [Fact]
    public void SimpleContactTogglesItsObject()
    {
        GameObject panel = null;
        Button button = null;
        Loop.Build(() =>
        {
            panel = Scenes.Add("ContactPanel");
            button = Scenes.Add("Contact").AddComponent<Button>();
            button.onClick.AddListener(panel.AddComponent<SimpleContact>().Contact);
        });
        button.onClick.Invoke();
        // The panel starts active, so the first click hides it and the second shows it again.
        Assert.False(panel.activeSelf);
        button.onClick.Invoke();
        Assert.True(panel.activeSelf);
    }

    [Fact]
    public void StartDeactiveHidesAtTheFirstFrameAndDebugOnlyAtLoadOnAReleaseVersion()
    {
        GameObject hint = null, cheats = null;
        Loop.Build(() =>
        {
            (hint = Scenes.Add("Hint")).AddComponent<StartDeactive>();
            (cheats = Scenes.Add("Cheats")).AddComponent<DebugOnly>();
        });
        // Straight after Build, the hint is still shown while the cheats are already hidden. The
        // hint hides only after the first tick.
        Assert.True(hint.activeSelf);
        Assert.False(cheats.activeSelf);   // Application.version "1.0.0" has three parts

        Loop.Tick(Frame);
        Assert.False(hint.activeSelf);
    }

    /// <summary>A PowerBar or PowerBar2 with its 400 × 30 fill image and its value text, as a scene holds it.</summary>
    static T Bar<T>(out Image fill, out Text label) where T : MonoBehaviour
    {
        // These locals exist because out parameters cannot be used inside a lambda; they are
        // copied out once Build returns.
        T power = null;
        Image f = null;
        Text l = null;
        Loop.Build(() =>
        {
            power = Scenes.Add(typeof(T).Name).AddComponent<T>();
            Set(power, "bar", f = Scenes.Add("Fill", power.transform).AddComponent<Image>());
            f.rectTransform.sizeDelta = new Vector2(400, 30);
            Set(power, "barText", l = Scenes.Add("Value", power.transform).AddComponent<Text>());
        });
        (fill, label) = (f, l);
        return power;
    }

    [Fact]
    public void PowerBarTweensTheFillToTheValueAndWritesIt()
    {
        var power = Bar<PowerBar>(out var fill, out var label);
        Loop.Tick(Frame);

        power.SetBarValue(30, 120);
        Assert.Equal("30/120", label.text);
        Loop.Run(0.5f);
        // fillAmount starts at the Image default of 1. Half a second in, the fill is still moving
        // toward 30 / 120 = 0.25, and by 1.1 s it has settled there.
        Assert.InRange(fill.fillAmount, 0.3f, 0.95f);
        Loop.Run(0.6f);
        Assert.Equal(0.25f, fill.fillAmount, 3);

        // With three arguments, the fill is (250 − 100) / (300 − 100) = 0.75, and the text shows
        // the value over the last argument.
        power.SetBarValue(250, 100, 300);
        Loop.Run(1.1f);
        Assert.Equal(0.75f, fill.fillAmount, 3);
        Assert.Equal("250/300", label.text);
    }

    [Fact]
    public void PowerBar2SizesTheBarToTheValueEvenBeforeItsStart()
    {
        var power = Bar<PowerBar2>(out var fill, out var label);
        (float, float, string) Shown() => (fill.fillAmount, fill.rectTransform.sizeDelta.x, label.text);

        // This call comes before the first tick, so before the bar's Start, and the values must
        // survive it.
        power.SetBarValue(50, 200);
        Loop.Tick(Frame);
        Assert.Equal((0.25f, 100f, "50/200"), Shown());

        power.SetBarValue(2500.4, 2000);
        // Applied without a tick. 2500.4 / 2000 is clamped to 1, giving a width of 400, and the
        // text drops the .4 and groups thousands.
        Assert.Equal((1f, 400f, "2,500/2,000"), Shown());

        power.SetBarValue(150, 100, 300);
        // (150 − 100) / (300 − 100) = 0.25, which gives a width of 0.25 × 400 = 100.
        Assert.Equal((0.25f, 100f, "150/300"), Shown());
    }
}
