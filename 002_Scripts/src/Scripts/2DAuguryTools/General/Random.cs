/*
 * Hides random numbers behind IRandom. DefaultRandom is one shared instance that forwards each
 * call to UnityEngine.Random, so it shares that global generator's state.
 */
using System;
using UnityEngine;

namespace RalteNex
{
    public interface IRandom
    {
        float value { get; }

        float Range(float min, float max);

        int Range(int min, int max);
    }

    public sealed class DefaultRandom : IRandom
    {
        private DefaultRandom() {

        }

        public float value { get { return UnityEngine.Random.value; } }

        public static readonly DefaultRandom instance = new DefaultRandom();

        public float Range(float min, float max) {
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// Unity's integer Range excludes max: Range(0, 3) returns 0, 1 or 2.
        /// </summary>
        public int Range(int min, int max) {
            return UnityEngine.Random.Range(min, max);
        }
    }
}
