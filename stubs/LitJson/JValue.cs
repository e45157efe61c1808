// Replacement for the in-house LitJson JSON API (JValue/JObject/JArray and LitJSON's reader/writer), written from its callers.
using System;
using System.Globalization;
using System.IO;

namespace LitJson
{
    // A JSON value. Scalars are instances of this class; objects and arrays are JObject and JArray.
    // JSON null is represented by a C# null reference.
    public class JValue
    {
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        readonly JValueType _type;
        readonly long _long;     // Int, Long, Boolean (0/1)
        readonly double _double; // Double
        readonly string _string; // String

        protected JValue(JValueType type)
        {
            _type = type;
        }

        JValue(JValueType type, long l, double d, string s)
        {
            _type = type;
            _long = l;
            _double = d;
            _string = s;
        }

        public JValueType ValueType
        {
            get { return _type; }
        }

        // ---- typed getters on this value ----

        public int Int()
        {
            long l;
            return TryLong(out l) ? (int)l : 0;
        }

        public float Float()
        {
            double d;
            return TryDouble(out d) ? (float)d : 0f;
        }

        public bool Bool()
        {
            bool b;
            return TryBool(out b) && b;
        }

        public string String()
        {
            switch (_type)
            {
                case JValueType.String: return _string;
                case JValueType.Int:
                case JValueType.Long: return _long.ToString(Invariant);
                case JValueType.Double: return _double.ToString("R", Invariant);
                case JValueType.Boolean: return _long != 0 ? "true" : "false";
                default: return null;
            }
        }

        public JObject Object()
        {
            return this as JObject;
        }

        public JArray Array()
        {
            return this as JArray;
        }

        // Element of an array, as an object.
        public JObject Object(int index)
        {
            var a = this as JArray;
            if (a == null || index < 0 || index >= a.Count)
                return null;
            var v = a[index];
            return v == null ? null : v.Object();
        }

        // Number of elements of an array or object; 0 for anything else.
        public int Count()
        {
            var a = this as JArray;
            if (a != null)
                return a.Count;
            var o = this as JObject;
            return o != null ? o.Count : 0;
        }

        // ---- keyed getters: act on this value as an object; default on a non-object or a missing/null key ----

        public virtual JValue this[string key]
        {
            get { return Value(key); }
            set { throw new InvalidOperationException("JValue of type " + _type + " is not an object"); }
        }

        public JValue Value(string key)
        {
            var o = this as JObject;
            if (o == null || key == null)
                return null;
            JValue v;
            return o.TryGetValue(key, out v) ? v : null;
        }

        public int Int(string key, int def = 0)
        {
            var v = Value(key);
            long l;
            return v != null && v.TryLong(out l) ? (int)l : def;
        }

        public float Float(string key, float def = 0f)
        {
            var v = Value(key);
            double d;
            return v != null && v.TryDouble(out d) ? (float)d : def;
        }

        public bool Bool(string key, bool def = false)
        {
            var v = Value(key);
            bool b;
            return v != null && v.TryBool(out b) ? b : def;
        }

        public string String(string key, string def = null)
        {
            var v = Value(key);
            var s = v == null ? null : v.String();
            return s ?? def;
        }

        public JObject Object(string key)
        {
            return Value(key) as JObject;
        }

        public JArray Array(string key)
        {
            return Value(key) as JArray;
        }

        public DateTime DateTimeUtc(string key, DateTime def = default(DateTime))
        {
            var v = Value(key);
            DateTime dt;
            return v != null && v.TryDateTimeUtc(out dt) ? dt : def;
        }

        // ---- conversions ----

        bool TryLong(out long l)
        {
            switch (_type)
            {
                case JValueType.Int:
                case JValueType.Long:
                case JValueType.Boolean:
                    l = _long;
                    return true;
                case JValueType.Double:
                    l = double.IsNaN(_double) ? 0 : (long)_double;
                    return true;
                case JValueType.String:
                    double d;
                    if (long.TryParse(_string, NumberStyles.Integer, Invariant, out l))
                        return true;
                    if (double.TryParse(_string, NumberStyles.Float, Invariant, out d) && !double.IsNaN(d))
                    {
                        l = (long)d;
                        return true;
                    }
                    return false;
                default:
                    l = 0;
                    return false;
            }
        }

        bool TryDouble(out double d)
        {
            switch (_type)
            {
                case JValueType.Int:
                case JValueType.Long:
                case JValueType.Boolean:
                    d = _long;
                    return true;
                case JValueType.Double:
                    d = _double;
                    return true;
                case JValueType.String:
                    return double.TryParse(_string, NumberStyles.Float, Invariant, out d);
                default:
                    d = 0;
                    return false;
            }
        }

        // True for boolean true and for any non-zero number (counters are tested with Bool).
        bool TryBool(out bool b)
        {
            switch (_type)
            {
                case JValueType.Boolean:
                case JValueType.Int:
                case JValueType.Long:
                    b = _long != 0;
                    return true;
                case JValueType.Double:
                    b = _double != 0;
                    return true;
                case JValueType.String:
                    if (bool.TryParse(_string, out b))
                        return true;
                    double d;
                    if (double.TryParse(_string, NumberStyles.Float, Invariant, out d))
                    {
                        b = d != 0;
                        return true;
                    }
                    return false;
                default:
                    b = false;
                    return false;
            }
        }

        // Strings as written by the DateTime conversion (ISO 8601, UTC) or any invariant date;
        // numbers as Unix time in seconds (milliseconds when too large for seconds).
        bool TryDateTimeUtc(out DateTime dt)
        {
            if (_type == JValueType.String)
                return DateTime.TryParse(_string, Invariant, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt);

            double d;
            if (_type != JValueType.Boolean && TryDouble(out d) && !double.IsNaN(d) && !double.IsInfinity(d))
            {
                try
                {
                    dt = Math.Abs(d) > 1e11
                        ? DateTime.UnixEpoch.AddMilliseconds(d)
                        : DateTime.UnixEpoch.AddSeconds(d);
                    return true;
                }
                catch (ArgumentOutOfRangeException)
                {
                }
            }
            dt = default(DateTime);
            return false;
        }

        public static implicit operator JValue(string value)
        {
            return value == null ? null : new JValue(JValueType.String, 0, 0, value);
        }

        public static implicit operator JValue(bool value)
        {
            return new JValue(JValueType.Boolean, value ? 1 : 0, 0, null);
        }

        public static implicit operator JValue(int value)
        {
            return new JValue(JValueType.Int, value, 0, null);
        }

        public static implicit operator JValue(long value)
        {
            var type = value >= int.MinValue && value <= int.MaxValue ? JValueType.Int : JValueType.Long;
            return new JValue(type, value, 0, null);
        }

        // Stored as the double of its shortest decimal form, so 0.1f is written as 0.1.
        public static implicit operator JValue(float value)
        {
            double d = value;
            if (!float.IsNaN(value) && !float.IsInfinity(value))
                d = double.Parse(value.ToString("R", Invariant), NumberStyles.Float, Invariant);
            return new JValue(JValueType.Double, 0, d, null);
        }

        public static implicit operator JValue(double value)
        {
            return new JValue(JValueType.Double, 0, value, null);
        }

        // Stored as an ISO 8601 round-trip string in UTC ("2024-01-02T03:04:05.1234567Z"); read back by DateTimeUtc.
        public static implicit operator JValue(DateTime value)
        {
            if (value.Kind == DateTimeKind.Local)
                value = value.ToUniversalTime();
            else if (value.Kind == DateTimeKind.Unspecified)
                value = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            return new JValue(JValueType.String, 0, 0, value.ToString("o", Invariant));
        }

        // ---- JSON text ----

        public string ToJson()
        {
            var sw = new StringWriter(Invariant);
            WriteJson(this, new JsonWriter(sw));
            return sw.ToString();
        }

        // A string value gives its text, as LitJSON's JsonData does; the rest give their JSON.
        public override string ToString()
        {
            return _type == JValueType.String ? String() : ToJson();
        }

        public static void WriteJson(JValue value, JsonWriter writer)
        {
            if (value == null)
            {
                writer.Write((string)null);
                return;
            }

            switch (value._type)
            {
                case JValueType.Object:
                    writer.WriteObjectStart();
                    foreach (var kv in (JObject)value)
                    {
                        writer.WritePropertyName(kv.Key);
                        WriteJson(kv.Value, writer);
                    }
                    writer.WriteObjectEnd();
                    break;
                case JValueType.Array:
                    writer.WriteArrayStart();
                    foreach (var item in (JArray)value)
                        WriteJson(item, writer);
                    writer.WriteArrayEnd();
                    break;
                case JValueType.String:
                    writer.Write(value._string);
                    break;
                case JValueType.Int:
                case JValueType.Long:
                    writer.Write(value._long);
                    break;
                case JValueType.Double:
                    writer.Write(value._double);
                    break;
                case JValueType.Boolean:
                    writer.Write(value._long != 0);
                    break;
                default:
                    writer.Write((string)null);
                    break;
            }
        }

        // Parses any JSON value; JSON null gives null. Throws JsonException on invalid JSON.
        public static JValue FromJson(string json)
        {
            var reader = new JsonReader(json);
            if (!reader.Read())
                throw new JsonException("Empty JSON input");
            var value = ReadValue(reader);
            if (reader.Read())
                throw new JsonException("Unexpected " + reader.Token + " after the JSON value");
            return value;
        }

        static JValue ReadValue(JsonReader reader)
        {
            switch (reader.Token)
            {
                case JsonToken.ObjectStart:
                    var obj = new JObject();
                    while (true)
                    {
                        if (!reader.Read())
                            throw new JsonException("Unexpected end of JSON input");
                        if (reader.Token == JsonToken.ObjectEnd)
                            return obj;
                        var key = (string)reader.Value;
                        if (!reader.Read())
                            throw new JsonException("Unexpected end of JSON input");
                        obj[key] = ReadValue(reader);
                    }
                case JsonToken.ArrayStart:
                    var arr = new JArray();
                    while (true)
                    {
                        if (!reader.Read())
                            throw new JsonException("Unexpected end of JSON input");
                        if (reader.Token == JsonToken.ArrayEnd)
                            return arr;
                        arr.Add(ReadValue(reader));
                    }
                case JsonToken.String: return (string)reader.Value;
                case JsonToken.Int: return (int)reader.Value;
                case JsonToken.Long: return (long)reader.Value;
                case JsonToken.Double: return (double)reader.Value;
                case JsonToken.Boolean: return (bool)reader.Value;
                case JsonToken.Null: return null;
                default: throw new JsonException("Unexpected " + reader.Token);
            }
        }
    }
}
