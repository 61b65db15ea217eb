// Stand-in for spine-csharp's AnimationState, TrackEntry, Event and EventData (namespace Spine): holds the animations
// the game sets per track. No skeleton data is loaded, so an animation has no length: it completes at once (after
// its set duration, which is 0), and no Spine events are raised.
using System.Collections.Generic;

namespace Spine
{
    public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

    public class AnimationState
    {
        private readonly Dictionary<int, TrackEntry> _tracks = new Dictionary<int, TrackEntry>();

        public event EventDelegate Event;

        /// <summary>The skeleton data the animations come from: none is loaded.</summary>
        public AnimationStateData Data { get; } = new AnimationStateData();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry();
            _tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>The track's current entry, or null when nothing plays on it.</summary>
        public TrackEntry GetCurrent(int trackIndex)
        {
            _tracks.TryGetValue(trackIndex, out var entry);
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            _tracks.Remove(trackIndex);
        }
    }

    public class AnimationStateData
    {
        public SkeletonData SkeletonData { get; } = new SkeletonData();
    }

    public class SkeletonData
    {
        /// <summary>No skeleton data is loaded, so no animation is found.</summary>
        public Animation FindAnimation(string animationName)
        {
            return null;
        }
    }

    public class Animation
    {
    }

    public class TrackEntry
    {
        /// <summary>Length of the animation: 0, as no skeleton data is loaded.</summary>
        internal float duration;

        internal TrackEntry()
        {
        }

        public float Time { get; set; }

        public bool IsComplete
        {
            get { return Time >= duration; }
        }
    }

    public class Event
    {
        public EventData Data { get; }

        internal Event(EventData data)
        {
            Data = data;
        }
    }

    public class EventData
    {
        public string Name { get; }

        internal EventData(string name)
        {
            Name = name;
        }
    }
}
