using System;
using System.Collections.Generic;
using System.Globalization;
using log4net;

namespace TalGameCommon.Utils
{
    /// <summary>
    /// Translation table shared by client and server code: keys such as "MENU.ACTIVE" map to the
    /// text of the current language, filled by Set (the client's Translation loads the language
    /// files, balancing data adds more).
    ///
    /// _(key, args) looks a key up; a key without text falls back to the key itself, so untranslated
    /// keys and plain English texts used as keys still show something. The text then passes
    /// through the filters (AddFilter) in the order they were added, and last, when args are given,
    /// through string.Format with the invariant culture, e.g. "HUD.PING" = "Ping {0} ms" with 42
    /// gives "Ping 42 ms". A text whose placeholders do not fit the args is returned unformatted.
    /// Without args the text is not formatted, so callers can still format it themselves.
    ///
    /// __(text) is for texts that are not known to be keys (chat messages, names from the server):
    /// a text that is a key is translated, any other text is kept; both pass the filters, and a
    /// missing key is not reported.
    ///
    /// A key looked up by _ without a text is reported once through EvTranslationMissingCallback,
    /// unless IsDorkDork is set (no language loaded on purpose); ClearCache forgets which keys were
    /// reported, so a new language reports its own missing keys. All members are thread-safe.
    /// </summary>
    public static class Tr
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Tr));

        private static readonly object sync = new object();
        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>();
        private static readonly HashSet<string> reportedMissing = new HashSet<string>();
        private static readonly List<Func<string, string>> filters = new List<Func<string, string>>();

        /// <summary>
        /// Raised by Set with key and new text when a key gets a text it did not have before.
        /// </summary>
        public static event Action<string, string> EvTranslationChanged;

        /// <summary>
        /// Raised with the key when _ finds no text for it (once per key until ClearCache).
        /// </summary>
        public static event Action<string> EvTranslationMissingCallback;

        /// <summary>
        /// Set while the client runs without a loaded language; missing keys are then expected and
        /// not reported. Texts that are set are still used.
        /// </summary>
        public static bool IsDorkDork { get; set; }

        /// <summary>
        /// Translates key and formats it with args when there are any. A null key gives an empty
        /// string.
        /// </summary>
        public static string _(string key, params object[] args)
        {
            if (key == null)
            {
                return string.Empty;
            }

            string text;
            if (!TryGet(key, out text))
            {
                text = key;
                ReportMissing(key);
            }

            return Format(ApplyFilters(text), args);
        }

        /// <summary>
        /// Translates text when it is a key and keeps it otherwise, without reporting it as missing.
        /// A null text gives an empty string.
        /// </summary>
        public static string __(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }

            string translated;
            if (!TryGet(text, out translated))
            {
                translated = text;
            }
            return ApplyFilters(translated);
        }

        /// <summary>
        /// Sets the text of key, replacing an earlier one. A null text removes the key.
        /// </summary>
        public static void Set(string key, string text)
        {
            if (key == null)
            {
                return;
            }

            bool changed;
            lock (sync)
            {
                string old;
                bool had = texts.TryGetValue(key, out old);
                if (text == null)
                {
                    texts.Remove(key);
                    changed = had;
                }
                else
                {
                    texts[key] = text;
                    changed = !had || old != text;
                }
            }

            if (changed)
            {
                var handler = EvTranslationChanged;
                if (handler != null)
                {
                    try
                    {
                        handler(key, text);
                    }
                    catch (Exception e)
                    {
                        log.Error("translation changed listener failed", e);
                    }
                }
            }
        }

        /// <summary>
        /// Removes all texts, e.g. before a language is loaded; lookups fall back to the keys.
        /// </summary>
        public static void Clear()
        {
            lock (sync)
            {
                texts.Clear();
                reportedMissing.Clear();
            }
        }

        /// <summary>
        /// Forgets which keys were reported missing, so each is reported again on its next lookup.
        /// Called after a language has been loaded.
        /// </summary>
        public static void ClearCache()
        {
            lock (sync)
            {
                reportedMissing.Clear();
            }
        }

        /// <summary>
        /// Adds a filter that every looked-up text passes through, e.g. to expand markup. A filter
        /// returning null leaves the text unchanged; one that throws is logged and skipped.
        /// </summary>
        public static void AddFilter(Func<string, string> filter)
        {
            if (filter == null)
            {
                return;
            }
            lock (sync)
            {
                filters.Add(filter);
            }
        }

        /// <summary>
        /// Removes a filter added before; a filter added twice is removed once.
        /// </summary>
        public static void RemoveFilter(Func<string, string> filter)
        {
            lock (sync)
            {
                filters.Remove(filter);
            }
        }

        private static bool TryGet(string key, out string text)
        {
            lock (sync)
            {
                return texts.TryGetValue(key, out text);
            }
        }

        private static void ReportMissing(string key)
        {
            if (IsDorkDork)
            {
                return;
            }
            lock (sync)
            {
                if (!reportedMissing.Add(key))
                {
                    return;
                }
            }
            var handler = EvTranslationMissingCallback;
            if (handler != null)
            {
                try
                {
                    handler(key);
                }
                catch (Exception e)
                {
                    log.Error("translation missing listener failed", e);
                }
            }
        }

        private static string ApplyFilters(string text)
        {
            Func<string, string>[] current;
            lock (sync)
            {
                if (filters.Count == 0)
                {
                    return text;
                }
                current = filters.ToArray();
            }

            foreach (var filter in current)
            {
                try
                {
                    var filtered = filter(text);
                    if (filtered != null)
                    {
                        text = filtered;
                    }
                }
                catch (Exception e)
                {
                    log.Error("translation filter failed", e);
                }
            }
            return text;
        }

        private static string Format(string text, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return text;
            }
            try
            {
                return string.Format(CultureInfo.InvariantCulture, text, args);
            }
            catch (FormatException)
            {
                if (log.IsWarnEnabled)
                {
                    log.WarnFormat("translation '{0}' does not fit {1} arguments", text, args.Length);
                }
                return text;
            }
        }
    }
}
