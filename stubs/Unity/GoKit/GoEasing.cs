// Stand-in for GoKit's GoEaseType and easing functions (prime31 GoKit, global namespace): the standard Robert Penner
// curves, on progress 0..1.
using System;

public enum GoEaseType
{
    Linear,
    SineOut,
    QuadIn,
    QuadOut,
    QuadInOut,
    CubicInOut,
    QuintIn,
    QuintOut,
    CircIn,
    CircOut,
    BackIn,
    BackOut,
    BackInOut
}

internal static class GoEasing
{
    private const float Overshoot = 1.70158f;

    internal static float ease(GoEaseType type, float t)
    {
        switch (type)
        {
            case GoEaseType.SineOut: return (float)Math.Sin(t * Math.PI / 2);
            case GoEaseType.QuadIn: return t * t;
            case GoEaseType.QuadOut: return t * (2f - t);
            case GoEaseType.QuadInOut: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case GoEaseType.CubicInOut: return t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
            case GoEaseType.QuintIn: return t * t * t * t * t;
            case GoEaseType.QuintOut: return 1f + (float)Math.Pow(t - 1f, 5);
            case GoEaseType.CircIn: return 1f - (float)Math.Sqrt(1f - t * t);
            case GoEaseType.CircOut: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
            case GoEaseType.BackIn: return t * t * ((Overshoot + 1f) * t - Overshoot);
            case GoEaseType.BackOut: return backOut(t, Overshoot);
            case GoEaseType.BackInOut:
            {
                const float s = Overshoot * 1.525f;
                float u = 2f * t;
                if (u < 1f)
                    return 0.5f * u * u * ((s + 1f) * u - s);
                return 0.5f * (1f + backOut(u - 1f, s));
            }
            default: return t;
        }
    }

    private static float backOut(float t, float s)
    {
        float u = t - 1f;
        return u * u * ((s + 1f) * u + s) + 1f;
    }
}
