// Stand-in for FingerGestures (global FingerGestures): only its swipe direction flags, which the game's own gesture
// helper passes to its handlers.
using System;

public static class FingerGestures
{
    [Flags]
    public enum SwipeDirection
    {
        Right = 1 << 0,
        Left = 1 << 1,
        Up = 1 << 2,
        Down = 1 << 3
    }
}
