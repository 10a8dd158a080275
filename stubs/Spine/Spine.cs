// Stand-in for spine-csharp (Spine): skeleton colour and skin, and an AnimationState without skeleton data,
// in which every animation lasts 1 s (at TimeScale 1), raises Complete at its end and, if it plays once (an action, not
// an idle, move or death loop), one Event halfway.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class Event { }

    public class Skin
    {
        public readonly string name;

        public Skin(string name) { this.name = name; }
    }

    public class Skeleton
    {
        public float r = 1f, g = 1f, b = 1f, a = 1f;
        public Skin skin;

        public Skeleton(string skinName) { SetSkin(skinName); }

        public float A { get { return a; } set { a = value; } }

        public void SetSkin(string skinName)
        {
            skin = new Skin(string.IsNullOrEmpty(skinName) ? "default" : skinName);
        }
    }

    public class TrackEntry
    {
        internal string name;
        internal bool loop;
        internal double time; // double, so frame times add up exactly enough
        internal float delay; // the previous entry's time at which this queued entry starts
        internal TrackEntry next;

        public event AnimationState.TrackEntryDelegate Complete;

        internal void OnComplete()
        {
            if (Complete != null)
                Complete(this);
        }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);

        private const float Duration = 1f;
        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public float TimeScale { get; set; } = 1f;

        public event TrackEntryDelegate Complete;
        public event TrackEntryEventDelegate Event;

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            while (tracks.Count <= trackIndex)
                tracks.Add(null);
            return tracks[trackIndex] = new TrackEntry { name = animationName, loop = loop };
        }

        /// <summary>Queues the animation after the track's last one; a delay of 0 or less starts it when that one's cycle ends.</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null)
                return SetAnimation(trackIndex, animationName, loop);
            while (last.next != null)
                last = last.next;
            if (delay <= 0f)
                delay += Duration * (1 + (int)(last.time / Duration));
            return last.next = new TrackEntry { name = animationName, loop = loop, delay = delay };
        }

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex < tracks.Count)
                tracks[trackIndex] = null;
        }

        /// <summary>Removes the Complete handlers.</summary>
        public void ClearEndDelegate()
        {
            Complete = null;
        }

        /// <summary>Removes the Event handlers.</summary>
        public void ClearAnimEventDelegate()
        {
            Event = null;
        }

        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry entry = tracks[i];
                if (entry == null)
                    continue;
                double last = entry.time;
                entry.time += delta * TimeScale;
                double now = entry.time;
                if (!entry.loop)
                {
                    last = Math.Min(last, Duration);
                    now = Math.Min(now, Duration);
                }
                for (int n = Crossings(last, now, Duration / 2f); n > 0 && Event != null && !entry.loop; n--)
                    Event(entry, new Spine.Event());
                for (int n = Crossings(last, now, Duration); n > 0; n--)
                {
                    entry.OnComplete();
                    if (Complete != null)
                        Complete(entry);
                }
                if (tracks[i] == entry && entry.next != null && entry.time >= entry.next.delay)
                    tracks[i] = entry.next;
            }
        }

        // How many of the times offset, offset + Duration, ... lie in (from, to].
        private static int Crossings(double from, double to, double offset)
        {
            return (int)Math.Floor((to - offset) / Duration) - (int)Math.Floor((from - offset) / Duration);
        }
    }
}
