/*
 * Tracks a balance held in a masked SecurityInt, with plain running totals of everything added and
 * spent. The struct converts to int to give the current balance.
 */
namespace BravelandOnline
{
    public struct SecurityAmount
    {
        SecurityInt _value;
        int _earned;
        int _spent;

        public SecurityAmount(int value, int earned, int spent)
        {
            _value = value;
            _earned = earned;
            _spent = spent;
        }

        /// <summary>
        /// Compares the masked value through its int conversion, so empty means a zero balance and
        /// no recorded activity.
        /// </summary>
        public bool isEmpty { get { return _value == 0 && _earned == 0 && _spent == 0; } }
        public int earned { get { return _earned; } }
        public int spent { get { return _spent; } }

        public void Add(int value)
        {
            // Unmasks, adds and re-masks through the implicit conversions. The earned total grows
            // by the same delta.
            _value = (int) _value + value;
            _earned += value;
        }

        public void Spend(int value)
        {
            _value = (int) _value - value;
            _spent += value;
        }

        public static implicit operator int(SecurityAmount d)
        {
            return d._value;
        }
    }
}
