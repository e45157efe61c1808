/*
 * Holds an int XORed with a random key chosen once when the type is initialized, and unmasks it on
 * conversion back to int.
 */
using UnityEngine;

namespace BravelandOnline
{
    public struct SecurityInt
    {
        /// <summary>
        /// Nullable, so a default struct that was never assigned reads back as 0 rather than as the
        /// key.
        /// </summary>
        int? _value;

        static int s_randomValue;
        static SecurityInt()
        {
            s_randomValue = Random.Range(1, int.MaxValue);
        }

        public SecurityInt(int value)
        {
            _value = value ^ s_randomValue;
        }

        public static implicit operator int(SecurityInt d)
        {
            return d._value.HasValue ? d._value.Value ^ s_randomValue : 0;
        }

        public static implicit operator SecurityInt(int d)
        {
            return new SecurityInt(d);
        }

        public override int GetHashCode()
        {
            int? value = _value;
            // Hashes the masked bits, so the hash depends on the key chosen in the current run.
            return (value.HasValue ? value.Value : 0).GetHashCode();
        }

        public override string ToString()
        {
            return ((int)this).ToString();
        }
    }
}
