// Part of the DOTween replacement (DG.Tweening): the tween types, their timing (delay, loops,
// yoyo, ease) and their callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InBack, OutBack, OutQuad, InQuint, OutQuint }

    public enum LoopType { Yoyo }

    /// <summary>
    /// A tween or sequence. It starts at the first Tick after the frame it was made in, waits its
    /// delay, then runs its loops; it is killed when all loops end (OnComplete, then OnKill).
    /// </summary>
    public abstract class Tween
    {
        internal string id;
        internal object target;
        internal float delay, duration;
        internal int loops = 1;
        internal bool yoyo, relative;
        internal Ease ease;
        internal TweenCallback onUpdate, onComplete, onKill;
        internal bool active = true, playing = true, started;
        internal int createdFrame;
        float time;      // since play began, delay included
        float position;  // after the delay, across loops
        bool fresh = true;
        int version;     // changes on Restart, so a restart from a callback wins

        internal Tween(object target, float duration, Ease ease)
        {
            this.target = target;
            this.duration = duration;
            this.ease = ease;
            createdFrame = Loop.Frame;
        }

        /// <summary>Reads the start values (when the tween starts playing, after its delay).</summary>
        internal abstract void Startup();

        /// <summary>Goes from one position to another inside one loop (mirrored already for yoyo).
        /// includeFrom: a loop starts at 'from', so what sits there happens too.</summary>
        internal abstract void Goto(float from, float to, bool includeFrom);

        /// <summary>The target was destroyed: killed without callbacks, as DOTween's safe mode does.</summary>
        internal bool TargetLost => target is UnityEngine.Object o && !o;

        internal void Update(float dt)
        {
            if (TargetLost) { active = false; return; }
            if (!playing) return;
            time += dt;
            if (time < delay) return;
            if (!started) { started = true; Startup(); }
            int v = version;
            bool done;
            if (duration <= 0)
            {
                Goto(0, 0, true);
                done = loops >= 0;
            }
            else
            {
                float end = loops < 0 ? float.PositiveInfinity : loops * duration;
                float pos = Math.Min(time - delay, end);
                done = pos >= end;
                Advance(position, pos, done);
                if (v == version) position = pos;
            }
            if (!active || v != version) return;
            Call(onUpdate);
            if (done && active && v == version)
            {
                Call(onComplete);
                if (v == version) KillNow(false);
            }
        }

        void Advance(float from, float to, bool done)
        {
            int v = version;
            int a = fresh ? 0 : (int)Math.Floor(from / duration);
            int b = done ? loops - 1 : (int)Math.Floor(to / duration);
            for (int i = a; i <= b; i++)
            {
                float s = i == a && !fresh ? from - i * duration : 0;
                float e = i == b ? to - i * duration : duration;
                bool include = i != a || fresh;
                if (yoyo && i % 2 == 1) Goto(duration - s, duration - e, include);
                else Goto(s, e, include);
                if (!active || v != version) return;
            }
            fresh = false;
        }

        internal float Eased(float pos) => Evaluate(ease, duration <= 0 ? 1 : pos / duration);

        internal void KillNow(bool complete)
        {
            if (!active) return;
            if (complete && loops >= 0)
            {
                if (!started) { started = true; Startup(); }
                float end = yoyo && loops % 2 == 0 ? 0 : duration;
                Goto(end, end, false);
                Call(onComplete);
                if (!active) return;
            }
            active = false;
            Call(onKill);
        }

        internal void RestartNow(bool includeDelay, float changeDelayTo)
        {
            if (!active) return;
            if (changeDelayTo >= 0) delay = changeDelayTo;
            if (started) Goto(0, 0, false);
            time = includeDelay ? 0 : delay;
            position = 0;
            fresh = true;
            playing = true;
            version++;
        }

        internal static void Call(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Loop.Report(e); }
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                case Ease.OutQuad: return -t * (t - 2);
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: t -= 1; return t * t * t * t * t + 1;
                default: return t;
            }
        }
    }

    /// <summary>Tweens one property of its target from its start value to the end value.</summary>
    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float> apply;

        internal Tweener(object target, float duration, Ease ease = Ease.OutQuad) : base(target, duration, ease) { }

        internal override void Startup() => startup();
        internal override void Goto(float from, float to, bool includeFrom) => apply(Eased(to));

        /// <summary>A tween of get/set from the start value to end (start + end when relative; no
        /// relative when add is null), lerp taking the eased progress.</summary>
        internal static Tweener To<T>(object target, Func<T> get, Action<T> set, T end, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            var t = new Tweener(target, duration);
            T from = default, to = end;
            t.startup = () => { from = get(); to = t.relative && add != null ? add(from, end) : end; };
            t.apply = p => set(lerp(from, to, p));
            return t;
        }
    }

    /// <summary>Intervals and callbacks in a row (and, for DOJump, a tween inside).</summary>
    public sealed class Sequence : Tween
    {
        readonly List<(float at, TweenCallback callback)> callbacks = new List<(float, TweenCallback)>();
        readonly List<(float at, Tween tween)> tweens = new List<(float, Tween)>();

        internal Sequence(object target = null) : base(target, 0, Ease.Linear) { }

        internal void AddInterval(float interval) => duration += interval;
        internal void AddCallback(TweenCallback callback) => callbacks.Add((duration, callback));
        internal void Insert(float at, Tween tween)
        {
            tweens.Add((at, tween));
            duration = Math.Max(duration, at + tween.duration);
        }

        internal override void Startup() { }

        internal override void Goto(float from, float to, bool includeFrom)
        {
            foreach (var (at, tween) in tweens)
            {
                if (!tween.started)
                {
                    if (to < at) continue;
                    tween.started = true;
                    tween.Startup();
                }
                float p = Math.Min(Math.Max(to - at, 0), tween.duration);
                tween.Goto(p, p, false);
            }
            float lo = Math.Min(from, to), hi = Math.Max(from, to);
            foreach (var (at, callback) in callbacks.ToArray())
            {
                if ((at > lo || includeFrom && at == lo) && at <= hi) Call(callback);
                if (!active) return;
            }
        }
    }
}
