// Stand-in for spine-unity's SkeletonAnimation and WaitForSpineAnimationComplete (namespace Spine.Unity): the
// component holds its AnimationState, time scale and starting animation name; the wait ends once the track entry is
// complete, which with no skeleton data is at once.
using System.Collections;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public float timeScale = 1f;
        public Spine.AnimationState state = new Spine.AnimationState();

        [SerializeField]
        private string _animationName;

        public string AnimationName
        {
            get { return _animationName; }
        }
    }

    public class WaitForSpineAnimationComplete : IEnumerator
    {
        private readonly TrackEntry _trackEntry;

        public WaitForSpineAnimationComplete(TrackEntry trackEntry)
        {
            _trackEntry = trackEntry;
        }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return _trackEntry != null && !_trackEntry.IsComplete;
        }

        public void Reset()
        {
        }
    }
}
