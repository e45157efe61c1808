/*
 * Easing curves looked up by EasingType through the easings table, each taking start, end and
 * progress.
 */
using System.Collections.Generic;
using UnityEngine;

public enum EasingType
{
    Linear,
    EaseInOutCubic,
    EaseOutExpo
}

public delegate float EasingFunc(float start, float end, float value);

/// <summary>
/// Easing curves (Penner's equations): each maps value in 0..1 to a point between start and end.
/// </summary>
public static class Easings
{
    /// <summary>
    /// linear is private, so callers reach it only through this table.
    /// </summary>
    public static readonly Dictionary<EasingType, EasingFunc> easings = new Dictionary<EasingType, EasingFunc>
    {
        { EasingType.Linear, linear },
        { EasingType.EaseInOutCubic, easeInOutCubic },
        { EasingType.EaseOutExpo, easeOutExpo },
    };

    static float linear(float start, float end, float value)
    {
        return Mathf.Lerp(start, end, value);
    }

    public static float easeInOutCubic(float start, float end, float value)
    {
        // Progress is doubled: below 1 it is a cubic ease-in over the first half; after
        // subtracting 2 the second half mirrors it. At 0.5 the value becomes -1 and the result is
        // exactly the midpoint.
        value /= .5f;
        end -= start;
        if (value < 1)
            return end * 0.5f * value * value * value + start;
        value -= 2;
        return end * 0.5f * (value * value * value + 2) + start;
    }

    public static float easeOutExpo(float start, float end, float value)
    {
        end -= start;
        // At value 1 this gives start plus (end - start) times 1 - 2^-10, about 0.999 of the way,
        // not exactly end.
        return end * (-(float)System.Math.Pow(2, -10 * value) + 1) + start;
    }
}
