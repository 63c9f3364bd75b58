// Part of the DOTween replacement (DG.Tweening): the DOTween entry class and the settings and
// control extensions of tweens and sequences.
namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>An empty sequence, playing.</summary>
        public static Sequence Sequence() => TweenRunner.Play(new Sequence());

        /// <summary>Whether a live tween has this id or target (and is not paused, if asked).</summary>
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (var t in TweenRunner.Matching(targetOrId))
                if (!alsoCheckIfIsPlaying || t.playing) return true;
            return false;
        }

        /// <summary>Kills the tweens with this id or target (completing them first, if asked); returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            var found = TweenRunner.Matching(targetOrId);
            foreach (var t in found) t.KillNow(complete);
            return found.Length;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        /// <summary>
        /// Ease is stored on a Sequence too, but this stub's Sequence moves its intervals,
        /// callbacks and inner tween on raw time, so a sequence ease does nothing here, unlike
        /// DOTween, which eases a sequence's whole timeline.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetId<T>(this T t, string id) where T : Tween { t.id = id; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops < 0 ? -1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.yoyo = loopType == LoopType.Yoyo;
            return t.SetLoops(loops);
        }
        public static T SetRelative<T>(this T t) where T : Tween => t.SetRelative(true);
        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween { t.relative = isRelative; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }

        public static Sequence AppendInterval(this Sequence s, float interval) { s.AddInterval(interval); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.AddCallback(callback); return s; }
    }

    public static class TweenExtensions
    {
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing;
        public static void Kill(this Tween t, bool complete = false) => t?.KillNow(complete);
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1) => t?.RestartNow(includeDelay, changeDelayTo);
        public static void TogglePause(this Tween t)
        {
            if (t != null && t.active) t.playing = !t.playing;
        }
    }
}
