// Replacement for the in-house LitJson JSON API (JValue/JObject/JArray and LitJSON's reader/writer), written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LitJson
{
    // Pull tokenizer in the shape of LitJSON's JsonReader: Read() advances to the next token and
    // returns false once the single top-level value is complete. Value is a string (String, PropertyName),
    // boxed int (Int), long (Long), double (Double), bool (Boolean) or null.
    // Like LitJSON it accepts // and /* */ comments and single-quoted strings. Errors throw JsonException.
    public class JsonReader
    {
        enum State { Start, AfterName, AfterValue }

        readonly string _text;
        readonly List<char> _stack = new List<char>(); // '{' or '[' per open container
        readonly StringBuilder _buffer = new StringBuilder();
        State _state;
        int _pos;
        bool _rootDone;
        bool _end;

        /// <summary>
        /// Only a string can be read here, and comments and single-quoted strings cannot be turned
        /// off; LitJSON's reader also takes a TextReader and has AllowComments and
        /// AllowSingleQuotedStrings switches.
        /// </summary>
        public JsonReader(string json)
        {
            if (json == null)
                throw new ArgumentNullException("json");
            _text = json;
        }

        public JsonToken Token { get; private set; }

        public object Value { get; private set; }

        public bool Read()
        {
            if (_end)
                return false;

            SkipWhitespace();

            if (_stack.Count == 0)
            {
                if (_rootDone || _pos >= _text.Length)
                {
                    if (_pos < _text.Length)
                        throw Error("Unexpected text after the JSON value");
                    _end = true;
                    Token = JsonToken.None;
                    Value = null;
                    return false;
                }
                ReadValue();
                return true;
            }

            if (_pos >= _text.Length)
                throw Error("Unexpected end of JSON input");

            char c = _text[_pos];
            bool inObject = _stack[_stack.Count - 1] == '{';
            switch (_state)
            {
                case State.Start:
                    if (c == (inObject ? '}' : ']'))
                    {
                        EndContainer();
                        return true;
                    }
                    break;
                case State.AfterName:
                    if (c != ':')
                        throw Error("':' expected");
                    _pos++;
                    SkipWhitespace();
                    ReadValue();
                    return true;
                case State.AfterValue:
                    if (c == (inObject ? '}' : ']'))
                    {
                        EndContainer();
                        return true;
                    }
                    if (c != ',')
                        throw Error("',' or '" + (inObject ? '}' : ']') + "' expected");
                    _pos++;
                    SkipWhitespace();
                    break;
            }

            if (inObject)
            {
                if (_pos >= _text.Length || (_text[_pos] != '"' && _text[_pos] != '\''))
                    throw Error("Property name expected");
                Value = ReadString();
                Token = JsonToken.PropertyName;
                _state = State.AfterName;
            }
            else
            {
                ReadValue();
            }
            return true;
        }

        void ReadValue()
        {
            if (_pos >= _text.Length)
                throw Error("Unexpected end of JSON input");

            char c = _text[_pos];
            switch (c)
            {
                case '{':
                case '[':
                    _pos++;
                    _stack.Add(c);
                    _state = State.Start;
                    Token = c == '{' ? JsonToken.ObjectStart : JsonToken.ArrayStart;
                    Value = null;
                    return;
                case '"':
                case '\'':
                    Value = ReadString();
                    Token = JsonToken.String;
                    break;
                case 't':
                    ReadLiteral("true");
                    Token = JsonToken.Boolean;
                    Value = true;
                    break;
                case 'f':
                    ReadLiteral("false");
                    Token = JsonToken.Boolean;
                    Value = false;
                    break;
                case 'n':
                    ReadLiteral("null");
                    Token = JsonToken.Null;
                    Value = null;
                    break;
                default:
                    if (c == '-' || (c >= '0' && c <= '9'))
                    {
                        ReadNumber();
                        break;
                    }
                    throw Error("Unexpected character '" + c + "'");
            }
            ValueDone();
        }

        void ValueDone()
        {
            if (_stack.Count == 0)
                _rootDone = true;
            else
                _state = State.AfterValue;
        }

        void EndContainer()
        {
            char open = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            _pos++;
            Token = open == '{' ? JsonToken.ObjectEnd : JsonToken.ArrayEnd;
            Value = null;
            ValueDone();
        }

        void ReadLiteral(string word)
        {
            if (string.CompareOrdinal(_text, _pos, word, 0, word.Length) != 0)
                throw Error("Invalid literal");
            _pos += word.Length;
            if (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
                throw Error("Invalid literal");
        }

        void ReadNumber()
        {
            int start = _pos;
            bool floating = false;
            if (_text[_pos] == '-')
                _pos++;
            if (SkipDigits() == 0)
                throw Error("Invalid number");
            if (_pos < _text.Length && _text[_pos] == '.')
            {
                floating = true;
                _pos++;
                if (SkipDigits() == 0)
                    throw Error("Invalid number");
            }
            if (_pos < _text.Length && (_text[_pos] == 'e' || _text[_pos] == 'E'))
            {
                floating = true;
                _pos++;
                if (_pos < _text.Length && (_text[_pos] == '+' || _text[_pos] == '-'))
                    _pos++;
                if (SkipDigits() == 0)
                    throw Error("Invalid number");
            }

            var s = _text.Substring(start, _pos - start);
            int i;
            long l;
            if (!floating && int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i))
            {
                Token = JsonToken.Int;
                Value = i;
            }
            else if (!floating && long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
            {
                Token = JsonToken.Long;
                Value = l;
            }
            else
            {
                Token = JsonToken.Double;
                Value = double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
        }

        int SkipDigits()
        {
            int start = _pos;
            while (_pos < _text.Length && _text[_pos] >= '0' && _text[_pos] <= '9')
                _pos++;
            return _pos - start;
        }

        string ReadString()
        {
            char quote = _text[_pos++];
            _buffer.Length = 0;
            while (true)
            {
                if (_pos >= _text.Length)
                    throw Error("Unterminated string");
                char c = _text[_pos++];
                if (c == quote)
                    return _buffer.ToString();
                if (c != '\\')
                {
                    _buffer.Append(c);
                    continue;
                }
                if (_pos >= _text.Length)
                    throw Error("Unterminated string");
                c = _text[_pos++];
                switch (c)
                {
                    case '"': case '\'': case '\\': case '/': _buffer.Append(c); break;
                    case 'b': _buffer.Append('\b'); break;
                    case 'f': _buffer.Append('\f'); break;
                    case 'n': _buffer.Append('\n'); break;
                    case 'r': _buffer.Append('\r'); break;
                    case 't': _buffer.Append('\t'); break;
                    case 'u':
                        int code;
                        if (_pos + 4 > _text.Length
                            || !int.TryParse(_text.AsSpan(_pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            throw Error("Invalid \\u escape");
                        _buffer.Append((char)code);
                        _pos += 4;
                        break;
                    default:
                        throw Error("Invalid escape '\\" + c + "'");
                }
            }
        }

        void SkipWhitespace()
        {
            while (_pos < _text.Length)
            {
                char c = _text[_pos];
                if (c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == '\uFEFF')
                {
                    _pos++;
                }
                else if (c == '/' && _pos + 1 < _text.Length && _text[_pos + 1] == '/')
                {
                    while (_pos < _text.Length && _text[_pos] != '\n')
                        _pos++;
                }
                else if (c == '/' && _pos + 1 < _text.Length && _text[_pos + 1] == '*')
                {
                    int close = _text.IndexOf("*/", _pos + 2, StringComparison.Ordinal);
                    if (close < 0)
                        throw Error("Unterminated comment");
                    _pos = close + 2;
                }
                else
                {
                    return;
                }
            }
        }

        JsonException Error(string message)
        {
            return new JsonException(message + " at position " + _pos);
        }
    }
}
