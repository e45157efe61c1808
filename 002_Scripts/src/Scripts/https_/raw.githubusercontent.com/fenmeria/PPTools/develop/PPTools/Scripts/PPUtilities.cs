/*
 * Static helpers for integer interpolation, combining opacities, choosing by sign, a low
 * frame-rate wait check, a lower-bound binary search and in-place bubble sort.
 */
using RalteNex;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

public static class PPUtilities
{
    public static int LerpInt(int from, int to, float t)
    {
        if(from <= to) {
            // Splits the range into to - from + 1 equal buckets, so each integer gets an equal
            // share of t. LerpInt(0, 3, 0.5) is floor(4 * 0.5) = 2; t = 1 gives 4, which is
            // clamped to 3.
            return Mathf.Clamp(from + Mathf.FloorToInt((to - from + 1) * t), from, to);
        } else {
            return Mathf.Clamp(from - Mathf.FloorToInt((from - to + 1) * t), to, from);
        }
    }

    /// <summary>
    /// Returns the ends only for t exactly 0 or 1; any other t lands strictly between them.
    /// LerpIntStrict(0, 3, 0.99) computes 3, which is clamped to 2.
    /// </summary>
    public static int LerpIntStrict(int from, int to, float t)
    {
        if (t == 0) {
            return from;
        } else if (t == 1) {
            return to;
        } else {
            return Mathf.Clamp(LerpInt(from, to, t), Mathf.Min(from, to) + 1, Mathf.Max(from, to) - 1);
        }
    }

    /// <summary>
    /// Multiplies two 0..1 factors with exact ends: either factor at or below 0 gives 0, and both
    /// at or above 1 give 1. For example, 0.5 and 0.4 give 0.2. PPBackground uses it to combine the
    /// parent opacity with its own.
    /// </summary>
    public static float Mul01(float a, float b)
    {
        if(a >= 1f && b >= 1f) {
            return 1f;
        } else if(a <= 0f || b <= 0f) {
            return 0f;
        } else {
            return a * b;
        }
    }

    public static void Exchange<T>(ref T a, ref T b)
    {
        T temp = a;
        a = b;
        b = temp;
    }

    public static T Sign<T>(int value, T negative, T zero, T positive)
    {
        if(value > 0) {
            return positive;
        } else if(value < 0) {
            return negative;
        } else {
            return zero;
        }
    }

    public static T Sign<T>(float value, T negative, T zero, T positive)
    {
        if(value > 0) {
            return positive;
        } else if(value < 0) {
            return negative;
        } else {
            return zero;
        }
    }

    /// <summary>
    /// Returns true and counts up while frames take longer than 0.04 s, at most five times per
    /// counter. The caller keeps the counter between calls.
    /// </summary>
    public static bool WaitFps(ref int counter)
    {
        if(counter < 5 && Time.deltaTime > 0.04f) {
            counter = counter + 1;
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Finds the first index whose key is not less than the given key, in a list sorted by the same
    /// comparison. It returns that index on a match, or else the bitwise complement of the
    /// insertion point. With keys 1, 3, 3, 5, key 3 gives 1 and key 4 gives ~3.
    /// </summary>
    public static int BinarySearchFirst<T, V>(List<T> list, V key, Func<T, V> keyFunc, Comparison<V> comparison)
    {
        int left = -1;
        int right = list.Count;
        while(left + 1 != right) {
            int middle = (left + right) / 2;
            if(comparison(keyFunc(list[middle]), key) < 0) {
                left = middle;
            } else {
                right = middle;
            }
        }
        if(right >= list.Count) {
            return ~list.Count;
        } else if(comparison(keyFunc(list[right]), key) != 0) {
            return ~right;
        } else {
            return right;
        }
    }

    /// <summary>
    /// Each pass moves the smallest remaining item from the end down to position i, and a pass with
    /// no swap stops the sort. Only strict less-than swaps, so equal items keep their order.
    /// </summary>
    public static void BubbleSort<T>(List<T> list, Comparison<T> comparison)
    {
        for(int i = 0; i < list.Count - 1; i++) {
            bool anyExchanged = false;
            for(int j = list.Count - 1; j > i; j--) {
                if(comparison(list[j], list[j - 1]) < 0) {
                    T tmp = list[j];
                    list[j] = list[j - 1];
                    list[j - 1] = tmp;
                    anyExchanged = true;
                }
            }
            if(!anyExchanged) break;
        }
    }

    public static void BubbleSort<T>(T[] array, Comparison<T> comparison)
    {
        for(int i = 0; i < array.Length - 1; i++) {
            bool anyExchanged = false;
            for(int j = array.Length - 1; j > i; j--) {
                if(comparison(array[j], array[j - 1]) < 0) {
                    T tmp = array[j];
                    array[j] = array[j - 1];
                    array[j - 1] = tmp;
                    anyExchanged = true;
                }
            }
            if(!anyExchanged) break;
        }
    }
}
