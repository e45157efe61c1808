// Replacement for the in-house LitJson JSON API (JValue/JObject/JArray and LitJSON's reader/writer), written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace LitJson
{
    // Compact JSON writer in the shape of LitJSON's JsonWriter.
    public class JsonWriter
    {
        readonly TextWriter _writer;
        readonly List<char> _context = new List<char>(); // '{' or '[' per open container
        readonly List<bool> _hasItems = new List<bool>();
        bool _afterName;

        /// <summary>
        /// Only the TextWriter constructor exists here and there is no PrettyPrint switch, unlike
        /// LitJSON's writer.
        /// </summary>
        public JsonWriter(TextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            _writer = writer;
        }

        public TextWriter TextWriter
        {
            get { return _writer; }
        }

        public void WriteObjectStart()
        {
            BeforeValue();
            _writer.Write('{');
            _context.Add('{');
            _hasItems.Add(false);
        }

        public void WriteObjectEnd()
        {
            End('{', '}');
        }

        public void WriteArrayStart()
        {
            BeforeValue();
            _writer.Write('[');
            _context.Add('[');
            _hasItems.Add(false);
        }

        public void WriteArrayEnd()
        {
            End('[', ']');
        }

        public void WritePropertyName(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (_context.Count == 0 || _context[_context.Count - 1] != '{' || _afterName)
                throw new JsonException("A property name is only allowed inside an object, before its value");
            Separator();
            WriteString(name);
            _writer.Write(':');
            _afterName = true;
        }

        public void Write(bool value)
        {
            BeforeValue();
            _writer.Write(value ? "true" : "false");
        }

        public void Write(long value)
        {
            BeforeValue();
            _writer.Write(value.ToString(CultureInfo.InvariantCulture));
        }

        public void Write(double value)
        {
            BeforeValue();
            _writer.Write(FormatDouble(value));
        }

        // A null string is written as null.
        public void Write(string value)
        {
            BeforeValue();
            if (value == null)
                _writer.Write("null");
            else
                WriteString(value);
        }

        // Round-trip form in invariant culture; integral values keep a ".0" so they read back as floating values.
        // NaN and infinities have no JSON form and are written as null.
        public static string FormatDouble(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return "null";
            var s = value.ToString("R", CultureInfo.InvariantCulture);
            if (s.IndexOf('.') < 0 && s.IndexOf('E') < 0)
                s += ".0";
            return s;
        }

        void BeforeValue()
        {
            if (_context.Count == 0)
                return;
            if (_context[_context.Count - 1] == '{')
            {
                if (!_afterName)
                    throw new JsonException("A value inside an object needs a property name");
                _afterName = false;
                return;
            }
            Separator();
        }

        void Separator()
        {
            var last = _hasItems.Count - 1;
            if (_hasItems[last])
                _writer.Write(',');
            _hasItems[last] = true;
        }

        void End(char open, char close)
        {
            var last = _context.Count - 1;
            if (last < 0 || _context[last] != open || _afterName)
                throw new JsonException("Unbalanced '" + close + "'");
            _context.RemoveAt(last);
            _hasItems.RemoveAt(last);
            _writer.Write(close);
        }

        void WriteString(string s)
        {
            _writer.Write('"');
            int start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                string esc;
                switch (c)
                {
                    case '"': esc = "\\\""; break;
                    case '\\': esc = "\\\\"; break;
                    case '\n': esc = "\\n"; break;
                    case '\r': esc = "\\r"; break;
                    case '\t': esc = "\\t"; break;
                    case '\b': esc = "\\b"; break;
                    case '\f': esc = "\\f"; break;
                    default:
                        if (c >= 0x20 && c != '\u2028' && c != '\u2029')
                            continue;
                        esc = "\\u" + ((int)c).ToString("x4", CultureInfo.InvariantCulture);
                        break;
                }
                if (i > start)
                    _writer.Write(s.AsSpan(start, i - start));
                _writer.Write(esc);
                start = i + 1;
            }
            if (start < s.Length)
                _writer.Write(s.AsSpan(start));
            _writer.Write('"');
        }
    }
}
