// Part of the engine stand-in: UnityEngine.PlayerPrefs. Values persist in a text file,
// playerprefs.txt under Application.persistentDataPath, rewritten on every Set/Delete.
// One entry a line: type (i or s), key and value, tab-separated, with \t \n \r \\ escaped.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, object> values;
        static string loadedFrom;

        /// <summary>The file the values live in.</summary>
        public static string FilePath {
            // Unity keeps preferences in the registry on Windows and in a plist on macOS, not in a
            // text file like this one.
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
        }

        /// <summary>Forgets the values held in memory; the next access reads the file again (for tests, or after persistentDataPath changed).</summary>
        public static void Reload()
        {
            lock (gate) {
                values = null;
            }
        }

        public static bool HasKey(string key)
        {
            lock (gate) {
                return Values().ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (gate) {
                if (Values().Remove(key)) {
                    Write();
                }
            }
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (gate) {
                object v;
                return Values().TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? "");
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (gate) {
                object v;
                return Values().TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
            }
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        /// <summary>
        /// Every Set goes straight to disk. Unity holds changes in memory until PlayerPrefs.Save or
        /// a normal quit writes them out.
        /// </summary>
        static void Set(string key, object value)
        {
            lock (gate) {
                Values()[key] = value;
                Write();
            }
        }

        static Dictionary<string, object> Values()
        {
            string file = FilePath;
            if (values != null && loadedFrom == file) {
                return values;
            }
            values = new Dictionary<string, object>();
            loadedFrom = file;
            if (!File.Exists(file)) {
                return values;
            }
            foreach (var line in File.ReadAllLines(file, Encoding.UTF8)) {
                var parts = line.Split('\t');
                if (parts.Length != 3) {
                    continue;
                }
                string key = Unescape(parts[1]);
                string text = Unescape(parts[2]);
                int number;
                if (parts[0] == "i" && int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out number)) {
                    values[key] = number;
                } else if (parts[0] == "s") {
                    values[key] = text;
                }
            }
            return values;
        }

        static void Write()
        {
            var sb = new StringBuilder();
            foreach (var pair in values) {
                sb.Append(pair.Value is int ? "i" : "s").Append('\t')
                  .Append(Escape(pair.Key)).Append('\t')
                  .Append(Escape(pair.Value is int ? ((int)pair.Value).ToString(System.Globalization.CultureInfo.InvariantCulture) : (string)pair.Value))
                  .Append('\n');
            }
            string dir = Path.GetDirectoryName(loadedFrom);
            if (!string.IsNullOrEmpty(dir)) {
                Directory.CreateDirectory(dir);
            }
            string tmp = loadedFrom + ".tmp";
            File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
            File.Move(tmp, loadedFrom, true);
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; ++i) {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                } else {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
