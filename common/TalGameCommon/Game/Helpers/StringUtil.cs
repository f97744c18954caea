using System.Collections.Generic;
using System.Text;

namespace TalGameCommon.Game.Helpers
{
    /// <summary>
    /// Text helpers for chat commands and message templates.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// Splits text at separator, keeping separators inside quotes: "/w \"Big Bob\" hi" split at
        /// ' ' with quote '"' gives "/w", "Big Bob", "hi". The quotes themselves are removed, escape
        /// makes the next character literal (also a quote or a separator), and runs of separators
        /// give no empty parts; an empty pair of quotes gives an empty part. Null gives no parts.
        /// </summary>
        public static string[] CannonicalSplitQuoted(string text, char separator, char quote, char escape)
        {
            var parts = new List<string>();
            if (text == null)
            {
                return parts.ToArray();
            }

            var current = new StringBuilder();
            bool inQuotes = false;
            bool hasPart = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == escape && i + 1 < text.Length)
                {
                    current.Append(text[++i]);
                    hasPart = true;
                }
                else if (c == quote)
                {
                    inQuotes = !inQuotes;
                    hasPart = true;
                }
                else if (c == separator && !inQuotes)
                {
                    if (hasPart)
                    {
                        parts.Add(current.ToString());
                    }
                    current.Length = 0;
                    hasPart = false;
                }
                else
                {
                    current.Append(c);
                    hasPart = true;
                }
            }
            if (hasPart)
            {
                parts.Add(current.ToString());
            }
            return parts.ToArray();
        }

        /// <summary>
        /// True when pattern occurs in text ignoring case and white space, e.g. "bigbob" matches
        /// "Player Big Bob". An empty pattern matches every text; null never matches.
        /// </summary>
        public static bool MatchesLoose(string text, string pattern)
        {
            if (text == null || pattern == null)
            {
                return false;
            }
            return Simplify(text).Contains(Simplify(pattern));
        }

        /// <summary>
        /// Replaces the variables "[NAME]" of a template by their values; variables holds name and
        /// value alternately, e.g. "You have [MINUTES] minutes" with { "MINUTES", 5 } gives "You
        /// have 5 minutes". Unknown variables stay as they are; a null value gives an empty text.
        /// </summary>
        public static string ReplaceVariablesInString(string text, object[] variables)
        {
            if (text == null || variables == null)
            {
                return text;
            }
            for (int i = 0; i + 1 < variables.Length; i += 2)
            {
                var name = variables[i] != null ? variables[i].ToString() : null;
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                var value = variables[i + 1] != null ? variables[i + 1].ToString() : string.Empty;
                text = text.Replace("[" + name + "]", value);
            }
            return text;
        }

        private static string Simplify(string s)
        {
            var builder = new StringBuilder(s.Length);
            foreach (var c in s)
            {
                if (!char.IsWhiteSpace(c))
                {
                    builder.Append(char.ToLowerInvariant(c));
                }
            }
            return builder.ToString();
        }
    }
}
