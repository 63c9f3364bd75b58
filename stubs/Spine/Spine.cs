// Stand-in for the Spine runtime (spine-csharp, up to 3.6): skins and animations are names, and a
// track entry completes after a fixed time. Events are queued and raised in order once the change
// that caused them is done, so a handler may set or clear tracks from inside an event.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spine
{
    public class Skin
    {
        internal Skin(string name) { this.name = name; }
        /// <summary>Lower case as the game reads it (spine-csharp's public member is Name).</summary>
        public string name { get; }
    }

    public class Skeleton
    {
        /// <summary>Starts with the "default" skin, as a skeleton set up from its data would show.</summary>
        public Skin Skin { get; private set; } = new Skin("default");
        public bool FlipX { get; set; }

        public void SetSkin(string skinName)
        {
            if (skinName == null) throw new ArgumentNullException(nameof(skinName));
            Skin = new Skin(skinName);
        }

        /// <summary>Nothing is posed: slots are not drawn.</summary>
        public void SetSlotsToSetupPose() { }
    }

    public class TrackEntry
    {
        /// <summary>Every animation lasts this long.</summary>
        internal const float Duration = 1f;

        internal TrackEntry(int trackIndex, string animation, bool loop)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }

        public int TrackIndex { get; }
        internal string Animation { get; }
        internal bool Loop { get; }
        internal float Time;
        internal bool Ended;

        /// <summary>The animation's name, as spine-csharp gives it.</summary>
        public override string ToString() => Animation;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public event TrackEntryDelegate Complete;
        public event TrackEntryDelegate End;

        readonly SortedDictionary<int, TrackEntry> tracks = new SortedDictionary<int, TrackEntry>();
        readonly Queue<(bool complete, TrackEntry entry)> events = new Queue<(bool, TrackEntry)>();
        bool draining;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            if (animationName == null) throw new ArgumentNullException(nameof(animationName));
            var entry = new TrackEntry(trackIndex, animationName, loop);
            if (tracks.TryGetValue(trackIndex, out var old)) QueueEnd(old);
            tracks[trackIndex] = entry;
            Drain();
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            if (!tracks.TryGetValue(trackIndex, out var old)) return;
            tracks.Remove(trackIndex);
            QueueEnd(old);
            Drain();
        }

        /// <summary>The current animation of each track, as spine-csharp lists them ("&lt;none&gt;" when no track plays).</summary>
        public override string ToString() => tracks.Count == 0 ? "<none>" : string.Join(", ", tracks.Values);

        /// <summary>Poses nothing; answers whether any track has an animation to apply.</summary>
        public bool Apply(Skeleton skeleton)
        {
            if (skeleton == null) throw new ArgumentNullException(nameof(skeleton));
            return tracks.Count > 0;
        }

        /// <summary>Advances every track (SkeletonGraphic.Update): Complete at each loop's end, End when a one-shot finishes.</summary>
        internal void Update(float delta)
        {
            foreach (var entry in tracks.Values.ToArray())
            {
                entry.Time += delta;
                if (entry.Loop)
                {
                    for (; entry.Time >= TrackEntry.Duration; entry.Time -= TrackEntry.Duration)
                        events.Enqueue((true, entry));
                }
                else if (entry.Time >= TrackEntry.Duration)
                {
                    events.Enqueue((true, entry));
                    tracks.Remove(entry.TrackIndex);
                    QueueEnd(entry);
                }
            }
            Drain();
        }

        void QueueEnd(TrackEntry entry)
        {
            if (entry.Ended) return;
            entry.Ended = true;
            events.Enqueue((false, entry));
        }

        void Drain()
        {
            if (draining) return;
            draining = true;
            try
            {
                while (events.Count > 0)
                {
                    var (complete, entry) = events.Dequeue();
                    (complete ? Complete : End)?.Invoke(entry);
                }
            }
            finally { draining = false; }
        }
    }
}

namespace Spine.Unity
{
    /// <summary>The exported skeleton data: a reference only, nothing is read from it.</summary>
    public class SkeletonDataAsset : UnityEngine.ScriptableObject { }

    /// <summary>A skeleton drawn in the UI: it draws nothing and advances its animations in Update.</summary>
    public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
    {
        // readonly: an Instantiate copy gets its own skeleton and state rather than sharing these.
        readonly Skeleton skeleton = new Skeleton();
        readonly AnimationState state = new AnimationState();

        public Skeleton Skeleton => skeleton;
        public AnimationState AnimationState => state;

        void Update() => state.Update(UnityEngine.Time.deltaTime);
    }
}
