/*
 * Computes a content position that brings a child into a ScrollRect's view, as the negated sum of
 * the viewport's and the child's local positions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class ScrollRectExtensions
    {
        public static Vector2 GetSnapToPositionToBringChildIntoView(this ScrollRect instance, RectTransform child)
        {
            // Flushes pending layout so the positions read below are current.
            Canvas.ForceUpdateCanvases();

            Vector2 viewportLocalPosition = instance.viewport.localPosition;
            Vector2 childLocalPosition = child.localPosition;
            return new Vector2(
                0 - (viewportLocalPosition.x + childLocalPosition.x),
                0 - (viewportLocalPosition.y + childLocalPosition.y)
            );
        }
    }
}
