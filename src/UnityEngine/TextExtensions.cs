/*
 * Sets a UI Text's string and plays a scale punch on it, optionally counting a number up to a
 * target first. Each count-up or punch is a DOTween tween whose id is the Text's instance id plus
 * a suffix, so a new count-up kills the running one and punches do not stack.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class TextExtensions
    {
        public static void SetText(this Text uiText, string text)
        {
            uiText.text = text;
            // The punch id is shared by all overloads, so a call made mid-punch starts no second
            // punch; OnKill and OnComplete both restore the scale to one.
            if (!DOTween.IsTweening(uiText.GetInstanceID() + "Punch"))
                uiText.transform.DOPunchScale(Vector3.one * 0.4f, 1.5f, 4).SetRelative().OnKill(() =>
                {
                    if (uiText)
                        uiText.transform.localScale = Vector3.one;
                }).OnComplete(() =>
                {
                    if (uiText)
                        uiText.transform.localScale = Vector3.one;
                }).SetId(uiText.GetInstanceID() + "Punch");
        }

        public static void SetText(this Text uiText, double current, double target, float time, global::TemplateList templateList)
        {
            string identity = uiText.GetInstanceID() + "DoubleCountUp";
            // Killing the earlier count-up with this id stops two sequences from writing the Text
            // at once.
            if (DOTween.IsTweening(identity))
                DOTween.Kill(identity);
            float elapsed = 0f;

            // When the interval ends, the callback writes the exact target over any unfinished
            // lerp value.
            DOTween.Sequence().AppendInterval(time).AppendCallback(() =>
            {
                if (uiText)
                    uiText.text = templateList.ParseToString(target);
            }).OnUpdate(() =>
            {
                elapsed += Time.deltaTime;
                // current is reassigned each frame, so each frame closes an elapsed fraction of
                // the remaining gap; once elapsed reaches 1 second, current equals target,
                // whatever time is.
                current = Lerp(current, target, Mathf.Clamp01(elapsed));
                if (uiText)
                    uiText.text = templateList.ParseToString(current);
            }).SetId(identity);

            if (!DOTween.IsTweening(uiText.GetInstanceID() + "Punch"))
                uiText.transform.DOPunchScale(Vector3.one * 0.4f, 1.5f, 4).SetRelative().OnKill(() =>
                {
                    if (uiText)
                        uiText.transform.localScale = Vector3.one;
                }).OnComplete(() =>
                {
                    if (uiText)
                        uiText.transform.localScale = Vector3.one;
                }).SetId(uiText.GetInstanceID() + "Punch");
        }

        /// <summary>
        /// Int counterpart of the double overload, tracking progress in a float and printing plain
        /// integers instead of a template format.
        /// </summary>
        public static void SetText(this Text uiText, int current, int target, float time)
        {
            string identity = uiText.GetInstanceID() + "IntCountUp";
            if (DOTween.IsTweening(identity))
                DOTween.Kill(identity);
            float elapsed = 0f;
            float fCurrent = current;

            DOTween.Sequence().AppendInterval(time).OnUpdate(() =>
            {
                elapsed += Time.deltaTime;
                // Mathf.Lerp clamps t to 0..1; the int cast truncates, so 4.9 shows as 4.
                fCurrent = Mathf.Lerp(fCurrent, target, elapsed);
                if (uiText)
                    uiText.text = ((int)fCurrent).ToString();
            }).AppendCallback(() =>
            {
                if (uiText)
                    uiText.text = target.ToString();
            }).SetId(identity);

            if (!DOTween.IsTweening(uiText.GetInstanceID() + "Punch"))
                uiText.transform.DOPunchScale(Vector3.one * 0.4f, 1.5f, 4).SetRelative().OnKill(() =>
                {
                    if (uiText)
                        uiText.transform.localScale = Vector3.one;
                }).OnComplete(() =>
                {
                    if (uiText)
                        uiText.transform.localScale = Vector3.one;
                }).SetId(uiText.GetInstanceID() + "Punch");
        }

        public static double SmoothStep(double edge0, double edge1, double x)
        {
            // Example: with edges 0 and 10, x of 5 normalizes to 0.5, then 0.25 × 2 = 0.5.
            x = Clamp((x - edge0) / (edge1 - edge0), 0.0f, 1f);
            return x * x * (3 - 2 * x);
        }

        public static double Clamp(double x, double lowerlimit, double upperlimit)
        {
            if (x < lowerlimit)
                x = lowerlimit;
            if (x > upperlimit)
                x = upperlimit;
            return x;
        }

        /// <summary>
        /// t is not clamped, so values outside 0..1 extrapolate past a or b.
        /// </summary>
        public static double Lerp(double a, double b, float t)
        { return (1.0f - t) * a + t * b; }
    }
}
