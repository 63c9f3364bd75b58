/*
 * Moves a RectTransform's pivot and shifts localPosition to compensate, so the rect stays where it
 * was.
 */
using UnityEngine;

namespace UnityEngine
{
    public static class RectTransformExtensions
    {
        public static void SetPivot(this RectTransform rectTransform, Vector2 pivot)
        {
            // E.g. changing the pivot from 0.5,0.5 to 0,0 on a 100×50 rect gives an offset of
            // 50,25 before scale and rotation are applied.
            Vector3 deltaPosition = rectTransform.pivot - pivot;
            deltaPosition.Scale(rectTransform.rect.size);
            deltaPosition.Scale(rectTransform.localScale);
            deltaPosition = rectTransform.rotation * deltaPosition;
            rectTransform.pivot = pivot;
            rectTransform.localPosition -= deltaPosition;
        }
    }
}
