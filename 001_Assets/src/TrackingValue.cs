/*
 * Holds a trimmed tracking string with an integer priority, and converts to and from the JSON
 * values used to store it. A null value always carries priority 0. GetPriority ranks a value by
 * its class first (any ordinary string, then the organic marker, then the not-set marker) and adds
 * the stored priority below that.
 */
using LitJson;
using RalteNex;

namespace BravelandOnline
{
    public struct TrackingValue : System.IEquatable<TrackingValue>
    {
        public TrackingValue(string value, int priority) : this()
        {
            this.value = value.IfWhiteSpace(null);

            if (this.value != null)
                this.value = this.value.Trim();

            // A null value forces priority 0, so all values built empty compare equal.
            this.priority = this.value != null ? priority : 0;
        }

        public string value { get; private set; }
        public int priority { get; private set; }

        public int GetPriority()
        {
            int valuePriority = 0;
            if (value != null)
            {
                if (value.Equals("(not set)", System.StringComparison.OrdinalIgnoreCase))
                    valuePriority = 1;
                else if (value.Equals("organic", System.StringComparison.OrdinalIgnoreCase))
                    valuePriority = 2;
                else
                    valuePriority = 3;
            }

            // The class is weighted by 100. For example, organic with priority 5 gives 205, and
            // any other string with priority 1 gives 301. For null, only the priority counts, and
            // the constructor makes that 0.
            return valuePriority * 100 + priority;
        }

        public bool Equals(TrackingValue other)
        {
            // Compares strings with ordinal ==, so case differences make values unequal even
            // though GetPriority ignores case.
            return this.value == other.value && this.priority == other.priority;
        }

        public override int GetHashCode()
        {
            return (this.value != null ? this.value.GetHashCode() : 0) ^ this.priority.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj != null && obj is TrackingValue)
            {
                return this.Equals((TrackingValue)obj);
            }

            return false;
        }

        public static implicit operator string(TrackingValue value)
        {
            return value.value;
        }

        public static implicit operator TrackingValue(JValue value)
        {
            if (value == null)
            {
                return new TrackingValue(null, 0);
            }

            // A bare string is read as priority 1. An object supplies its v entry as the value and
            // p as the priority. Any other JSON type yields an empty value.
            if (value.ValueType == JValueType.String)
            {
                return new TrackingValue(value.String(), 1);
            }

            if (value.ValueType == JValueType.Object)
            {
                return new TrackingValue(value.String("v"), value.Int("p"));
            }

            return new TrackingValue(null, 0);
        }

        public static implicit operator JValue(TrackingValue value)
        {
            if (value.value == null)
                return null;

            // Priority 1 or below is written as a bare string and so reads back as priority 1.
            // Only higher priorities use the object form.
            if (value.priority <= 1)
                return value.value;

            JObject obj = new JObject(2);
            obj.Add("v", value.value);
            obj.Add("p", value.priority);
            return obj;
        }
    }
}
