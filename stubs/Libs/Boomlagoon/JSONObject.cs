// Stand-in for Boomlagoon JSON's JSONObject and JSONArray (see JSONValue.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Boomlagoon.JSON
{
    /// <summary>
    /// A JSON object: names to values, in the order they were added. A name added again replaces
    /// its value.
    /// </summary>
    public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
    {
        /// <summary>
        /// The Boomlagoon JSONObject also has GetBoolean, GetObject, GetArray, a string indexer,
        /// Remove and Clear, none of which this stub gives.
        /// </summary>
        private readonly List<KeyValuePair<string, JSONValue>> values = new List<KeyValuePair<string, JSONValue>>();

        /// <summary>Reads a JSON object; null (and an error log) for text that is not one.</summary>
        public static JSONObject Parse(string jsonString)
        {
            var value = JSONParser.Parse(jsonString);
            if (value == null || value.Type != JSONValueType.Object)
            {
                if (value != null)
                {
                    Debug.LogError("JSONObject.Parse: the text is not a JSON object");
                }
                return null;
            }
            return value.Obj;
        }

        public void Add(string key, JSONValue value)
        {
            int i = IndexOf(key);
            if (i >= 0)
            {
                values[i] = new KeyValuePair<string, JSONValue>(key, value);
            }
            else
            {
                values.Add(new KeyValuePair<string, JSONValue>(key, value));
            }
        }

        public bool ContainsKey(string key)
        {
            return IndexOf(key) >= 0;
        }

        /// <summary>The value under key, or null.</summary>
        public JSONValue GetValue(string key)
        {
            int i = IndexOf(key);
            return i >= 0 ? values[i].Value : null;
        }

        /// <summary>The raw string under key; null when missing or not a string.</summary>
        public string GetString(string key)
        {
            var value = GetValue(key);
            return value != null && value.Type == JSONValueType.String ? value.Str : null;
        }

        /// <summary>The number under key; NaN when missing or not a number.</summary>
        public double GetNumber(string key)
        {
            var value = GetValue(key);
            return value != null && value.Type == JSONValueType.Number ? value.Number : double.NaN;
        }

        public override string ToString()
        {
            var sb = new StringBuilder("{");
            for (int i = 0; i < values.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                sb.Append('"').Append(values[i].Key).Append("\":").Append(values[i].Value == null ? "null" : values[i].Value.ToString());
            }
            return sb.Append('}').ToString();
        }

        public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private int IndexOf(string key)
        {
            for (int i = 0; i < values.Count; i++)
            {
                if (values[i].Key == key)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>A JSON array of values.</summary>
    public class JSONArray : IEnumerable<JSONValue>
    {
        /// <summary>
        /// The Boomlagoon JSONArray also has Remove and Clear, which this stub does not give.
        /// </summary>
        private readonly List<JSONValue> values = new List<JSONValue>();

        /// <summary>Reads a JSON array; null (and an error log) for text that is not one.</summary>
        public static JSONArray Parse(string jsonString)
        {
            var value = JSONParser.Parse(jsonString);
            if (value == null || value.Type != JSONValueType.Array)
            {
                if (value != null)
                {
                    Debug.LogError("JSONArray.Parse: the text is not a JSON array");
                }
                return null;
            }
            return value.Array;
        }

        public void Add(JSONValue value)
        {
            values.Add(value);
        }

        public int Length
        {
            get { return values.Count; }
        }

        public JSONValue this[int index]
        {
            get { return values[index]; }
        }

        public override string ToString()
        {
            var sb = new StringBuilder("[");
            for (int i = 0; i < values.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                sb.Append(values[i] == null ? "null" : values[i].ToString());
            }
            return sb.Append(']').ToString();
        }

        public IEnumerator<JSONValue> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Recursive-descent reader of one JSON value.</summary>
    internal class JSONParser
    {
        private readonly string s;
        private int pos;

        private JSONParser(string s)
        {
            this.s = s;
        }

        /// <summary>The value the whole text holds; null (and an error log) for bad JSON.</summary>
        internal static JSONValue Parse(string text)
        {
            if (text == null)
            {
                Debug.LogError("JSON parse: no text");
                return null;
            }
            var parser = new JSONParser(text);
            try
            {
                var value = parser.ReadValue();
                parser.SkipWhite();
                if (parser.pos != text.Length)
                {
                    throw new FormatException("text after the value");
                }
                return value;
            }
            catch (FormatException e)
            {
                Debug.LogError(string.Format("JSON parse error at {0}: {1}", parser.pos, e.Message));
                return null;
            }
        }

        private void SkipWhite()
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
            {
                pos++;
            }
        }

        private char Peek()
        {
            SkipWhite();
            if (pos >= s.Length)
            {
                throw new FormatException("unexpected end");
            }
            return s[pos];
        }

        private void Expect(char c)
        {
            if (Peek() != c)
            {
                throw new FormatException("expected '" + c + "'");
            }
            pos++;
        }

        private JSONValue ReadValue()
        {
            char c = Peek();
            switch (c)
            {
                case '{':
                    return new JSONValue(ReadObject());
                case '[':
                    return new JSONValue(ReadArray());
                case '"':
                    return new JSONValue(ReadString());
                case 't':
                    ReadWord("true");
                    return new JSONValue(true);
                case 'f':
                    ReadWord("false");
                    return new JSONValue(false);
                case 'n':
                    ReadWord("null");
                    return new JSONValue(JSONValueType.Null);
                default:
                    return new JSONValue(ReadNumber());
            }
        }

        private JSONObject ReadObject()
        {
            var obj = new JSONObject();
            Expect('{');
            if (Peek() == '}')
            {
                pos++;
                return obj;
            }
            while (true)
            {
                if (Peek() != '"')
                {
                    throw new FormatException("expected a name");
                }
                string key = JSONValue.UnEscape(ReadString());
                Expect(':');
                obj.Add(key, ReadValue());
                char c = Peek();
                pos++;
                if (c == '}')
                {
                    return obj;
                }
                if (c != ',')
                {
                    throw new FormatException("expected ',' or '}'");
                }
            }
        }

        private JSONArray ReadArray()
        {
            var array = new JSONArray();
            Expect('[');
            if (Peek() == ']')
            {
                pos++;
                return array;
            }
            while (true)
            {
                array.Add(ReadValue());
                char c = Peek();
                pos++;
                if (c == ']')
                {
                    return array;
                }
                if (c != ',')
                {
                    throw new FormatException("expected ',' or ']'");
                }
            }
        }

        /// <summary>The raw text between the quotes, escapes kept.</summary>
        private string ReadString()
        {
            Expect('"');
            int start = pos;
            while (pos < s.Length && s[pos] != '"')
            {
                pos += s[pos] == '\\' ? 2 : 1;
            }
            if (pos >= s.Length)
            {
                throw new FormatException("unterminated string");
            }
            string raw = s.Substring(start, pos - start);
            pos++;
            return raw;
        }

        private void ReadWord(string word)
        {
            if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0)
            {
                throw new FormatException("unknown word");
            }
            pos += word.Length;
        }

        private double ReadNumber()
        {
            int start = pos;
            while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0)
            {
                pos++;
            }
            double d;
            if (pos == start || !double.TryParse(s.Substring(start, pos - start), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
            {
                throw new FormatException("bad number");
            }
            return d;
        }
    }
}
