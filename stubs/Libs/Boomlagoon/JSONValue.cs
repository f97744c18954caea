// Stand-in for Boomlagoon JSON (namespace Boomlagoon.JSON): a small JSON reader and writer. Only
// the members the client calls. Strings are kept as they stand between the quotes of the JSON
// text, escapes included: Str gives that raw form, JSONValue.UnEscape turns it into plain text and
// JSONValue.Escape turns plain text into it, so a value read and written again is unchanged.
using System;
using System.Globalization;
using System.Text;

namespace Boomlagoon.JSON
{
    public enum JSONValueType
    {
        String,
        Number,
        Object,
        Array,
        Boolean,
        Null
    }

    public class JSONValue
    {
        public JSONValue(JSONValueType type)
        {
            Type = type;
        }

        public JSONValue(string str)
        {
            Type = JSONValueType.String;
            Str = str;
        }

        public JSONValue(double number)
        {
            Type = JSONValueType.Number;
            Number = number;
        }

        public JSONValue(bool boolean)
        {
            Type = JSONValueType.Boolean;
            Boolean = boolean;
        }

        public JSONValue(JSONObject obj)
        {
            Type = JSONValueType.Object;
            Obj = obj;
        }

        public JSONValue(JSONArray array)
        {
            Type = JSONValueType.Array;
            Array = array;
        }

        public JSONValueType Type { get; private set; }

        /// <summary>The raw text of a string value (escapes kept); null for other types.</summary>
        public string Str { get; set; }

        public double Number { get; set; }

        public bool Boolean { get; set; }

        public JSONObject Obj { get; set; }

        public JSONArray Array { get; set; }

        public static implicit operator JSONValue(string str)
        {
            return new JSONValue(str);
        }

        public static implicit operator JSONValue(double number)
        {
            return new JSONValue(number);
        }

        public static implicit operator JSONValue(bool boolean)
        {
            return new JSONValue(boolean);
        }

        public override string ToString()
        {
            switch (Type)
            {
                case JSONValueType.String:
                    return "\"" + Str + "\"";
                case JSONValueType.Number:
                    return Number.ToString("R", CultureInfo.InvariantCulture);
                case JSONValueType.Object:
                    return Obj.ToString();
                case JSONValueType.Array:
                    return Array.ToString();
                case JSONValueType.Boolean:
                    return Boolean ? "true" : "false";
                default:
                    return "null";
            }
        }

        /// <summary>
        /// Plain text to the raw form inside JSON quotes: backslash, quote and control characters
        /// become escapes, e.g. a"b gives a\"b. Null gives null.
        /// </summary>
        public static string Escape(string text)
        {
            if (text == null)
            {
                return null;
            }
            var sb = new StringBuilder(text.Length + 8);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.AppendFormat("\\u{0:x4}", (int)c);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The raw form inside JSON quotes to plain text, e.g. a\"b\n gives a"b and a line break.
        /// An unknown or cut-off escape is kept as it stands. Null gives null.
        /// </summary>
        public static string UnEscape(string raw)
        {
            if (raw == null || raw.IndexOf('\\') < 0)
            {
                return raw;
            }
            var sb = new StringBuilder(raw.Length);
            for (int i = 0; i < raw.Length; i++)
            {
                char c = raw[i];
                if (c != '\\' || i + 1 >= raw.Length)
                {
                    sb.Append(c);
                    continue;
                }
                char e = raw[i + 1];
                switch (e)
                {
                    case '"': sb.Append('"'); i++; break;
                    case '\\': sb.Append('\\'); i++; break;
                    case '/': sb.Append('/'); i++; break;
                    case 'b': sb.Append('\b'); i++; break;
                    case 'f': sb.Append('\f'); i++; break;
                    case 'n': sb.Append('\n'); i++; break;
                    case 'r': sb.Append('\r'); i++; break;
                    case 't': sb.Append('\t'); i++; break;
                    case 'u':
                        int code;
                        if (i + 5 < raw.Length && int.TryParse(raw.Substring(i + 2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                        {
                            sb.Append((char)code);
                            i += 5;
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
