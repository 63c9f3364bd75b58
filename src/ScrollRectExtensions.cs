/*
 * Helpers that move a ScrollRect to an edge by setting normalizedPosition, where y = 1 is the top
 * and x = 0 is the left.
 */
using UnityEngine;
using UnityEngine.UI;

public static class ScrollRectExtensions
{
    public static void ScrollToTop(this ScrollRect scrollRect)
    {
        scrollRect.normalizedPosition = new Vector2(0, 1);
    }

    public static void ScrollToBottom(this ScrollRect scrollRect)
    {
        scrollRect.normalizedPosition = new Vector2(0, 0);
    }

    public static void ScrollToLeft(this ScrollRect scrollRect)
    {
        // Keeps the current vertical position and changes only the horizontal one.
        scrollRect.normalizedPosition = new Vector2(0, scrollRect.normalizedPosition.y);
    }
}
