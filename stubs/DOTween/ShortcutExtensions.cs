// Part of the DOTween replacement (DG.Tweening): the shortcut extensions that tween a Transform,
// RectTransform, Image or SpriteRenderer, and that kill or restart the tweens of a target.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// snapping is ignored here, as it is in DOLocalMove, DOMoveY and DOPunchPosition; in
        /// DOTween, true rounds every tweened value to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.position, v => target.position = v, endValue, duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.position.y, y => { var p = target.position; target.position = new Vector3(p.x, y, p.z); }, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            TweenRunner.Play(Tweener.To(target, () => target.rotation, q => target.rotation = q, endValue, duration, Quaternion.Slerp, null));

        /// <summary>Swings the local scale around its start value and ends back there.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            TweenRunner.Play(Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity));

        /// <summary>Swings the local position around its start value and ends back there.</summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false) =>
            TweenRunner.Play(Punch(target, () => target.localPosition, v => target.localPosition = v, punch, duration, vibrato, elasticity));

        /// <summary>Moves the position to endValue in numJumps arcs of height jumpPower.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            int jumps = Math.Max(1, numJumps);
            var move = Tweener.To(target, () => target.position, v => target.position = v, endValue, duration, (a, b, t) =>
            {
                float q = t >= 1 ? 0 : t * jumps % 1f;
                return Vector3.LerpUnclamped(a, b, t) + new Vector3(0, jumpPower * 4 * q * (1 - q), 0);
            }, null);
            move.ease = Ease.Linear;
            var s = new Sequence(target);
            s.Insert(0, move);
            return TweenRunner.Play(s);
        }

        /// <summary>Kills the tweens of this target; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        /// <summary>Restarts the tweens of this target; returns how many.</summary>
        public static int DORestart(this Component target, bool includeDelay = true)
        {
            var found = TweenRunner.Matching(target);
            foreach (var t in found) t.RestartNow(includeDelay, -1);
            return found.Length;
        }

        internal static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration) =>
            TweenRunner.Play(Tweener.To(target, get, set, end, duration, Vector3.LerpUnclamped, (a, b) => a + b));

        internal static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration) =>
            TweenRunner.Play(Tweener.To(target, get, set, end, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b));

        /// <summary>start + punch × a swing that makes vibrato half-swings, shrinking to 0 at the end;
        /// elasticity scales the backward swings.</summary>
        internal static Tweener Punch(object target, Func<Vector3> get, Action<Vector3> set, Vector3 punch, float duration, int vibrato, float elasticity) =>
            Tweener.To(target, get, set, punch, duration, (start, p, t) =>
            {
                if (t >= 1) return start;
                float swing = (float)Math.Sin(t * Math.PI * Math.Max(1, vibrato));
                if (swing < 0) swing *= elasticity;
                return start + p * (swing * (1 - t));
            }, null);
    }

    public static class DOTweenModuleUI
    {
        /// <summary>
        /// snapping is ignored here and in DOAnchorPosY, unlike DOTween, where true rounds the
        /// anchored position to whole numbers.
        /// </summary>
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            ShortcutExtensions.Float(target, () => target.anchoredPosition.x,
                x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            ShortcutExtensions.Float(target, () => target.anchoredPosition.y,
                y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration);

        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            ShortcutExtensions.Float(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);

        public static Tweener DOFillAmount(this Image target, float endValue, float duration) =>
            ShortcutExtensions.Float(target, () => target.fillAmount, f => target.fillAmount = f, endValue, duration);
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            ShortcutExtensions.Float(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration) =>
            TweenRunner.Play(Tweener.To(target, () => target.color, c => target.color = c, endValue, duration, Color.LerpUnclamped, null));
    }
}
