// Part of the DOTween replacement: runs the tweens on the player loop.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenRunner
    {
        static readonly List<Tween> tweens = new List<Tween>();

        /// <summary>Starts a new tween: it first moves at the Tick of the next frame.</summary>
        internal static T Play<T>(T tween) where T : Tween
        {
            tweens.Add(tween);
            return tween;
        }

        /// <summary>The live tweens whose id or target is targetOrId.</summary>
        internal static Tween[] Matching(object targetOrId) => targetOrId == null ? new Tween[0] : tweens.Where(t => t.active
            && !t.TargetLost && (ReferenceEquals(t.target, targetOrId) || targetOrId is string s && t.id == s)).ToArray();

        /// <summary>Once per frame, after Update, coroutines and Invoke, with the scaled delta time.</summary>
        internal static void Tick(float deltaTime)
        {
            foreach (var t in tweens.ToArray())
                if (t.active && t.createdFrame != Loop.Frame) t.Update(deltaTime);
            tweens.RemoveAll(t => !t.active);
        }

        /// <summary>Drops every tween without callbacks (a new start).</summary>
        internal static void Clear()
        {
            foreach (var t in tweens) t.active = false;
            tweens.Clear();
        }
    }
}
