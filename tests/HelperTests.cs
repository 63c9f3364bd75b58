/*
 * Checks the shared UI helpers in isolation, with each test building only the objects it needs. It
 * covers timed text count-ups, pivot changes that keep a rect's world corners, ScrollRect jumps
 * and child snapping, the suffix number format in both directions, texture resizing, and the value
 * holder's change listener. Count-ups run on Loop's time, so the assertions read the text at
 * chosen points during and after a count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>G5. Shared helpers: text count-ups, pivots, scroll positions, number formats, textures, values.</summary>
public class HelperTests : GameTest
{
    /// <summary>
    /// Seven suffixes: the empty one for numbers under a thousand, then K, M, B, T and two lettered
    /// ranges; the expectations below have each step of a thousand move one suffix on.
    /// </summary>
    static TemplateList Suffixes() => new TemplateList { templates = new List<string> { "", "K", "M", "B", "T", "aa-az", "ba-bz" } };

    [Fact]
    public void SetTextCountsUpToTheTargetAndANewCountReplacesTheRunningOne()
    {
        Text gold = null, gems = null;
        Loop.Build(() =>
        {
            gold = Scenes.Add("Gold").AddComponent<Text>();
            gems = Scenes.Add("Gems").AddComponent<Text>();
        });
        // A plain string is set at once, with no count.
        gold.SetText("Gold");
        Assert.Equal("Gold", gold.text);

        gold.SetText(0, 2500, 1f, Suffixes());
        gems.SetText(10, 40, 1f);
        // A tenth of the way into the one-second counts, both texts show an in-between value: gold
        // is still under a thousand, so it parses as a bare number, and gems is strictly between
        // 10 and 40.
        Loop.Run(0.1f);
        Assert.InRange(double.Parse(gold.text), 1, 999);
        Assert.InRange(int.Parse(gems.text), 11, 39);
        Loop.Run(1.5f);
        // 2500 is 2.5 thousands, so the K suffix applies.
        Assert.Equal("2.5K", gold.text);
        Assert.Equal("40", gems.text);
        // Once the count has ended, the text's scale is back at one.
        Assert.Equal(Vector3.one, gold.transform.localScale);

        gold.SetText(0, 2345.67, 5f, Suffixes());
        Loop.Run(4.5f);
        // 2345.67 is shown in thousands to one decimal, as 2.3K.
        Assert.Equal("2.3K", gold.text);

        gems.SetText(0, 100, 3f);
        Loop.Run(0.2f);
        // A new count on the same text starts while the 0 to 100 count still has 2.8 seconds to
        // run; 3.5 seconds later the text reads 7, so the older count did not write over it.
        gems.SetText(0, 7, 1f);
        Loop.Run(3.5f);
        Assert.Equal("7", gems.text);
    }

    [Fact]
    public void SetPivotKeepsTheRectInPlace()
    {
        var rect = Scenes.Add("Decor", Scenes.Add("List").transform).AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(100, 50);
        rect.localPosition = new Vector3(10, 20, 0);
        rect.localScale = new Vector3(2, 2, 1);
        // With scale 2 and a 90 degree turn, keeping the corners in place needs the pivot's offset
        // scaled and turned as well as moved.
        rect.rotation = Quaternion.Euler(0, 0, 90);
        Vector3[] Corners() { var c = new Vector3[4]; rect.GetWorldCorners(c); return c; }
        var before = Corners();

        rect.SetPivot(new Vector2(0, 0));

        Assert.Equal(new Vector2(0, 0), rect.pivot);
        var after = Corners();
        // Each world corner must stay within a thousandth of a unit of where it was.
        for (int i = 0; i < 4; i++) Assert.True((before[i] - after[i]).magnitude < 1e-3f, before[i] + " moved to " + after[i]);
    }

    [Fact]
    public void ScrollRectExtensionsScrollToTheEndsAndBringAChildToTheViewsOrigin()
    {
        var scroll = Scenes.Add("TaskList").AddComponent<ScrollRect>();
        scroll.transform.position = new Vector3(300, 500, 0);
        scroll.viewport = Scenes.Add("Viewport", scroll.transform).AddComponent<RectTransform>();
        scroll.viewport.localPosition = new Vector3(5, -10, 0);
        scroll.content = Scenes.Add("Content", scroll.viewport).AddComponent<RectTransform>();
        var task = Scenes.Add("Task3", scroll.content).AddComponent<RectTransform>();
        // The task sits 300 units down inside the content, and the viewport is offset from the
        // scroll view.
        task.localPosition = new Vector3(0, -300, 0);

        scroll.ScrollToTop();
        Assert.Equal(new Vector2(0, 1), scroll.normalizedPosition);
        scroll.ScrollToBottom();
        Assert.Equal(new Vector2(0, 0), scroll.normalizedPosition);

        // Moving the content to the returned local position must put the task's world position on
        // the scroll view's own.
        scroll.content.localPosition = scroll.GetSnapToPositionToBringChildIntoView(task);
        Assert.Equal(scroll.transform.position, task.position);
    }

    [Fact]
    public void TemplateListWritesAndReadsSuffixedNumbers()
    {
        var list = Suffixes();
        Assert.Equal("0", list.ParseToString(0));
        // 999.9 gives 999, so the figure is cut off rather than rounded up to a thousand.
        Assert.Equal("999", list.ParseToString(999.9));
        Assert.Equal("12.3K", list.ParseToString(12345));
        Assert.Equal("12K", list.ParseToString(12000));
        Assert.Equal("4.2T", list.ParseToString(4.2e12));
        // 2e99 is 2 times 1000 to the 33rd power: K to T cover steps 1 to 4, aa to az cover steps
        // 5 to 30, and ba, bb and bc cover steps 31 to 33.
        Assert.Equal("2bc", list.ParseToString(2e99));

        Assert.Equal(42, list.ParseToNumber("42"));
        // Reading accepts a space between the figure and the suffix.
        Assert.Equal(12300, list.ParseToNumber("12.3 K"), 1e-6);
        Assert.Equal(4.2e12, list.ParseToNumber("4.2 T"), 1e-2);
        Assert.Equal(2e99, list.ParseToNumber("2 bc"), 1e87);
    }

    [Fact]
    public void TextureScalerResizesTextures()
    {
        var photo = new Texture2D(640, 480, TextureFormat.RGBA32, false);

        // scaled returns a new texture and leaves the source at 640 by 480, while scale below
        // resizes the texture it is given; both leave no render texture active.
        var thumb = TextureScaler.scaled(photo, 160, 120);
        Assert.Equal((160, 120), (thumb.width, thumb.height));
        Assert.Equal((640, 480), (photo.width, photo.height));
        Assert.Null(RenderTexture.active);

        TextureScaler.scale(photo, 320, 240);
        Assert.Equal((320, 240), (photo.width, photo.height));
        Assert.Null(RenderTexture.active);
    }

    [Fact]
    public void ValueCustomStoresTheValueBeforeTellingItsListener()
    {
        var level = new ValueCustom<int>();
        level.SetValue(3);
        Assert.Equal(3, level.value);

        var heard = new List<(int value, int stored)>();
        level.OnChangeValue = v => heard.Add((v, level.value));
        level.SetValue(5);
        level.SetValue(5);
        // Both calls with 5 reach the listener, so an unchanged value is still announced, and each
        // time the value is already stored.
        Assert.Equal(new[] { (5, 5), (5, 5) }, heard);
    }
}
