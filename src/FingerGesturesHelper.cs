/*
 * Lets callers attach tap, drag and swipe callbacks to a GameObject by adding a Recognizer
 * component to it. Each public method looks up that component, and creates it only when at least
 * one handler is non-null. It then overwrites the handlers for its gesture and destroys the
 * component once every handler slot is null. The Recognizer polls the first touch every frame and
 * decides, when the touch begins, whether it started over the object. On release it reports a tap
 * or the end of a drag, plus a swipe when the drag was long and quick enough.
 */
using System;
using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// Tap, drag and swipe handlers for one object, recognised from the touches that start on its
/// collider. Passing null for a gesture removes its handlers; the recognizer goes once the object
/// has none left.
/// </summary>
public static class FingerGesturesHelper
{
    public static void OnObjectTap(GameObject obj, Action<Vector2> onTap)
    {
        // The create flag is false for a null handler, so clearing a gesture never adds a
        // component just to remove it. If the object had no component, r is null and nothing
        // happens.
        Recognizer r = recognizerFor(obj, onTap != null);
        if (r != null) { r.Tap = onTap; r.RemoveIfUnused(); }
    }

    public static void OnObjectDrag(GameObject obj, Action<Vector2, Vector2> onBegin, Action<Vector2, Vector2> onMove, Action<Vector2> onEnd)
    {
        Recognizer r = recognizerFor(obj, onBegin != null || onMove != null || onEnd != null);
        // All three drag handlers are replaced together, so a null onMove clears an earlier move
        // handler even when onBegin is set.
        if (r != null) { r.DragBegin = onBegin; r.DragMove = onMove; r.DragEnd = onEnd; r.RemoveIfUnused(); }
    }

    public static void OnObjectSwipe(GameObject obj, Action<Vector2, FingerGestures.SwipeDirection, float> onSwipe)
    {
        Recognizer r = recognizerFor(obj, onSwipe != null);
        if (r != null) { r.Swipe = onSwipe; r.RemoveIfUnused(); }
    }

    private static Recognizer recognizerFor(GameObject obj, bool create)
    {
        // GameObject overloads ==, so a destroyed object also counts as null here and the call
        // does nothing.
        if (obj == null) return null;
        Recognizer r = obj.GetComponent<Recognizer>();
        if (r == null && create) r = obj.AddComponent<Recognizer>();
        return r;
    }

    /// <summary>
    /// Follows the first touch that begins on the object. It is a tap unless the finger moves
    /// further than DragDistance; a drag released within SwipeTime after moving SwipeDistance is
    /// also a swipe.
    /// </summary>
    private class Recognizer : MonoBehaviour
    {
        private const float DragDistance = 10f;
        private const float SwipeDistance = 50f;
        private const float SwipeTime = 0.4f;

        public Action<Vector2> Tap;
        public Action<Vector2, Vector2> DragBegin;
        public Action<Vector2, Vector2> DragMove;
        public Action<Vector2> DragEnd;
        public Action<Vector2, FingerGestures.SwipeDirection, float> Swipe;

        /// <summary>
        /// _tracking is true only while the current first touch began over this object. _dragging
        /// turns on once the touch has moved past DragDistance and stays on until the next touch
        /// begins.
        /// </summary>
        private bool _tracking, _dragging;
        private Vector2 _start, _last;
        private float _startTime;

        public void RemoveIfUnused()
        {
            // This is called after every handler change, so the component is removed as soon as
            // its last handler is cleared.
            if (Tap == null && DragBegin == null && DragMove == null && DragEnd == null && Swipe == null) Destroy(this);
        }

        void Update()
        {
            // With no touches the gesture is dropped without calling any handler. A touch that
            // disappears without an Ended or Canceled phase therefore produces neither a tap nor a
            // drag end.
            if (Input.touchCount == 0) { _tracking = false; return; }
            // Only the first touch is followed; other fingers never start or end a gesture.
            Touch touch = Input.touches[0];
            Vector2 pos = touch.position;
            if (touch.phase == TouchPhase.Began)
            {
                // The start point, last point and start time are reset even when the touch missed
                // the object; _tracking then stops every later step.
                _tracking = gameObject.IsOverContainer(pos);
                _dragging = false; _start = pos; _last = pos; _startTime = Time.time;
                return;
            }
            if (!_tracking) return;
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                _tracking = false;
                release(pos, touch.phase == TouchPhase.Canceled);
                return;
            }
            // Distance is measured from the start point, so small moves add up. For example,
            // moving from (100,100) to (106,108) is exactly 10 and is still a tap, while (106,109)
            // is about 10.8 and begins a drag.
            if (!_dragging && length(pos - _start) > DragDistance)
            {
                _dragging = true;
                // DragBegin receives the start point and the current point. The DragMove in the
                // same frame reports only the step from the previous frame's point, because _last
                // is updated every frame even before dragging.
                if (DragBegin != null) DragBegin(_start, pos);
            }
            if (_dragging && pos != _last && DragMove != null) DragMove(pos, pos - _last);
            _last = pos;
        }

        private static float length(Vector2 v) { return (float)Math.Sqrt(v.x * v.x + v.y * v.y); }

        private void release(Vector2 pos, bool canceled)
        {
            // A touch that never became a drag is a tap at its release point unless it was
            // canceled; DragEnd and Swipe are not called for it.
            if (!_dragging) { if (!canceled && Tap != null) Tap(pos); return; }
            if (DragEnd != null) DragEnd(pos);
            Vector2 moved = pos - _start;
            float duration = Time.time - _startTime;
            // Example: a drag from (0,0) released at (60,-20) after 0.2 s is about 63.2 pixels
            // long, so it counts as a swipe. Since |x| > |y| it is Right, with a speed of 63.2 /
            // 0.2 = 316 per second. A canceled drag still gets DragEnd but never a swipe.
            if (!canceled && Swipe != null && length(moved) >= SwipeDistance && duration <= SwipeTime)
            {
                FingerGestures.SwipeDirection direction = Mathf.Abs(moved.x) > Mathf.Abs(moved.y)
                    ? (moved.x > 0 ? FingerGestures.SwipeDirection.Right : FingerGestures.SwipeDirection.Left)
                    : (moved.y > 0 ? FingerGestures.SwipeDirection.Up : FingerGestures.SwipeDirection.Down);
                // When |x| equals |y| the direction falls to the vertical branch. The Max keeps
                // the division finite when no game time passed between start and release, as when
                // Time.timeScale is 0.
                Swipe(_start, direction, length(moved) / Mathf.Max(duration, 0.001f));
            }
        }
    }
}
