/*
 * Singleton that fills the Tr translation table from per-language JSON files kept in Storage,
 * refreshes those files over HTTP, and records missing keys. Awake hooks Tr's change and
 * missing-key events. Start waits for Storage, seeds it from bundled files, registers the color
 * filter and schedules the missing-key dump. Only when IsDorkDork is false does Start pick a start
 * language and load it, first from storage and then with a download. LoadLanguage is the entry
 * point for switching: it loads the fallback language and lays the requested one over it.
 * missingKeySet and isMissingDirty are shared by the missing-key callback, the loader and the
 * periodic dump.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Boomlagoon.JSON;
using BestHTTP;
using log4net;
using TalGameCommon.Utils;
using UnityEngine;

// ReSharper disable InconsistentNaming

public class Translation : UKUnitySingletonManuallyCreated<Translation>
{
    /// <summary>
    /// Skips downloads on normal loads; a language whose file is not in storage is still
    /// downloaded.
    /// </summary>
    public bool DontDownload;
    /// <summary>
    /// When set, RefreshMissingText never writes missing.json.
    /// </summary>
    public bool DontSaveMissing;
    /// <summary>
    /// Set when the missing set changes or a language load starts; RefreshMissingText writes the
    /// file and resets the flag.
    /// </summary>
    private bool isMissingDirty;

    private string currentLanguage;
    public bool DontTrackAndLogMissing;
    /// <summary>
    /// Overrides the system language at start, but a stored lang.config still wins over it.
    /// </summary>
    public string EnforceStartLanguage;

    public string CurrentLanguage
    {
        get { return currentLanguage; }
    }

    /// <summary>
    /// Languages seeded from bundled files at start and stepped through by CycleLanguage.
    /// </summary>
    public string[] AvailableLanguages = { "de", "en", "br", "fr", "pl", "ru" };
    /// <summary>
    /// Loaded before every requested language unless empty. An empty value makes each load clear Tr
    /// and skip the language broadcast.
    /// </summary>
    public string FallbackLanguage = "en";

    private HashSet<string> missingKeySet = new HashSet<string>();
    /// <summary>
    /// Defaults to true, which skips the automatic language load in Start; Awake also copies it
    /// into Tr.
    /// </summary>
    public bool IsDorkDork = true;

    private IEnumerator Start()
    {
        // Everything below reads or writes Storage, so this waits one frame at a time until
        // Storage exists.
        while (Storage.Instance == null)
            yield return null;

        CopyInitialTranslations();

        Tr.AddFilter(ResolveFilterColor);
        // The first call comes after five seconds, then one every five seconds.
        InvokeRepeating("RefreshMissingText", 5.0f, 5.0f);

        if (!IsDorkDork)
        {
            var systemLanguage = GetSystemLanguage();
            if (!string.IsNullOrEmpty(EnforceStartLanguage))
                systemLanguage = EnforceStartLanguage;
            // Precedence is stored lang.config, then EnforceStartLanguage, then the system
            // language.
            if (Storage.Instance.Exists("lang.config"))
                systemLanguage = Storage.Instance.LoadText("lang.config").Trim();

            // The first load reads stored files only. The second, unless DontDownload is set, also
            // downloads, and its LoadLanguage call stops whatever of the first load is still
            // running.
            LoadLanguage(systemLanguage, true);

            if (!DontDownload)
                LoadLanguage(systemLanguage, false);
        }
    }

    private void CopyInitialTranslations()
    {
        if (AvailableLanguages != null)
        {
            foreach (var language in AvailableLanguages)
            {
                try
                {
                    var filename = GenerateLanguageFilename(language);
                    var fallback =
                        Path.Combine(Path.Combine(Application.streamingAssetsPath, "FallbackTranslations"), filename);

                    // Seeds storage only when it has no file for this language, so an existing
                    // downloaded copy is kept.
                    if (!Storage.Instance.Exists(filename))
                        Storage.Instance.SaveText(filename, File.ReadAllText(fallback));
                }
                catch (Exception ex)
                {
                    // A failing language is logged, and the remaining languages are still copied.
                    Debug.LogError(ex);
                }
            }
        }
    }

    public static string ResolveFilterColor(string t)
    {
        // Null text passes through as null.
        if (t == null)
            return null;

        if (t.Contains("<color"))
        {
            // Expands three-digit color codes to six digits by doubling each digit. In
            // <color=#f80> the digits sit at indices 8, 9 and 10, giving <color=#ff8800>.
            // Six-digit codes do not match, because the pattern needs a > right after three
            // digits.
            return Regex.Replace(t, @"<color=#[0-9a-fA-F][0-9a-fA-F][0-9a-fA-F]>",
                m => string.Format(@"<color=#{0}{0}{1}{1}{2}{2}>", m.Value[8], m.Value[9], m.Value[10]));
        }

        return t;
    }

    protected override void Awake()
    {
        base.Awake();
        // Command-line flags can only switch these on, never off.
        if (UKCommandLineHelper.HasParameter(Environment.GetCommandLineArgs(), "--dork"))
            IsDorkDork = true;
        if (UKCommandLineHelper.HasParameter(Environment.GetCommandLineArgs(), "--no-translation-download"))
            DontDownload = true;

        Tr.IsDorkDork = IsDorkDork;
        Tr.EvTranslationChanged += Tr_EvTranslationChanged;
        Tr.EvTranslationMissingCallback += Tr_EvTranslationMissingCallback;
    }

    protected override void OnDestroy()
    {
        // Unhooks everything that Awake and Start registered on the static Tr, so a destroyed
        // instance is not called back.
        Tr.EvTranslationChanged -= Tr_EvTranslationChanged;
        Tr.EvTranslationMissingCallback -= Tr_EvTranslationMissingCallback;
        Tr.RemoveFilter(ResolveFilterColor);

        base.OnDestroy();
    }

    private static readonly ILog log =
        LogManager.GetLogger(typeof(Translation));

    private void Tr_EvTranslationMissingCallback(string key)
    {
        // Each key is logged and recorded once, until the next language load clears the set.
        if (!DontTrackAndLogMissing && !missingKeySet.Contains(key))
        {
            if (log.IsErrorEnabled)
                log.ErrorFormat("translation key missing: {0}", key);
            missingKeySet.Add(key);
            isMissingDirty = true;
        }
    }

    /// <summary>
    /// One translation record as it appears in the JSON files; MaxLen is kept as a string and
    /// written unescaped by GenerateJson.
    /// </summary>
    public struct Entry
    {
        /** translated text */
        public string Text;

        /** Key */
        public string Key;

        /** Group namespace */
        public string Group;

        /** A translator context to get a better translation */
        public string Context;

        /** Usually 0, otherwise the maximal allowed number of characters */
        public string MaxLen;

        public string CompleteKey
        {
            // For example, Group ui and Key ok give ui.ok, the same form CoLoadLanguage passes to
            // Tr.Set.
            get { return string.Format("{0}.{1}", Group, Key); }
        }
    }

    public static List<Entry> ParseJson(string json)
    {
        // Expects a JSON array of objects, each holding key, group, text, context and max_len as
        // strings, and unescapes every field.
        return (from it in JSONArray.Parse(json) select it.Obj)
            .Select(obj => new Entry
            {
                Key = JSONValue.UnEscape(obj.GetValue("key").Str),
                Group = JSONValue.UnEscape(obj.GetValue("group").Str),
                Text = JSONValue.UnEscape(obj.GetValue("text").Str),
                Context = JSONValue.UnEscape(obj.GetValue("context").Str),
                MaxLen = JSONValue.UnEscape(obj.GetValue("max_len").Str)
            }).ToList();
    }

    public static string GenerateJson(List<Entry> l)
    {
        var builder = new StringBuilder();

        builder.Append("[\n");
        var first = true;

        // Sorts the caller's list in place by Group.Key, so the caller also sees the list
        // reordered.
        l.Sort((a, b) =>
        {
            var s1 = a.Group + "." + a.Key;
            var s2 = b.Group + "." + b.Key;
            return s1.CompareTo(s2);
        });

        foreach (var it in l)
        {
            // Entries after the first start with a comma, giving one object per line with leading
            // separators.
            if (!first)
                builder.Append(", ");
            else
                builder.Append("  ");
            first = false;
            builder.AppendFormat("{{\"key\": \"{0}\", \"text\": \"{1}\", \"group\": \"{2}\", \"context\": \"{3}\", \"max_len\": \"{4}\"}}",
                JSONValue.Escape(it.Key),
                JSONValue.Escape(it.Text),
                JSONValue.Escape(it.Group),
                JSONValue.Escape(it.Context),
                it.MaxLen);
            builder.Append("\n");
        }
        builder.Append("]");

        return builder.ToString();
    }

    public static List<Entry> LoadJson(string file)
    {
        // Reads a plain file path directly, not through Storage.
        var doc = File.ReadAllText(file);
        return ParseJson(doc);
    }

    public static void SaveJson(string file, List<Entry> l)
    {
        File.WriteAllText(file, GenerateJson(l));
    }

    private void RefreshMissingText()
    {
        // Runs every five seconds but does nothing unless something changed since the last write.
        if (DontSaveMissing || !isMissingDirty)
            return;
        isMissingDirty = false;

        // find my UI translation that are related to missing text
        var dict = new Dictionary<string, UITranslateAbstract>();
        // Maps keys to scene UITranslateAbstract objects so missing entries can carry their master
        // text, group, context and length limit. When keys are duplicated, the last object found
        // wins.
        foreach (UITranslateAbstract t in FindObjectsOfType(typeof(UITranslateAbstract)))
            if (!string.IsNullOrEmpty(t.Key))
                dict[t.Key] = t;

        var builder = new StringBuilder();

        builder.Append("[\n");
        var first = true;

        foreach (var key in missingKeySet)
        {
            if (!first)
                builder.Append(", ");
            else
                builder.Append("  ");
            first = false;

            // Without a matching scene object, the key itself is the text, the length limit is 0,
            // and group and context are written empty.
            var text = key;

            // defaults
            var maxLength = 0;
            string context = null;
            string group = null;
            UITranslateAbstract gameObj;

            if (dict.TryGetValue(key, out gameObj))
            {
                maxLength = gameObj.MaxLength;
                context = gameObj.Context;
                group = gameObj.Group;
                text = gameObj.MasterText;
            }

            // Argument {4} is the key; {0} to {3} are text, group, context and length.
            builder.AppendFormat("{{\"key\": \"{4}\", \"text\": \"{0}\", \"group\": \"{1}\", \"context\": \"{2}\", \"max_len\": \"{3}\"}}",
                JsonEscape(text),
                JsonEscape(group),
                JsonEscape(context),
                maxLength,
                JsonEscape(key));
            builder.Append("\n");
        }
        builder.Append("]");

        // Rewrites the whole file with every key currently in the set, overwriting the previous
        // dump.
        File.WriteAllText(Application.persistentDataPath + "/missing.json", builder.ToString());
    }

    private static string JsonEscape(string s)
    {
        // Null becomes an empty string, so an absent group or context is written as an empty
        // quoted value.
        if (s == null)
            return "";
        return JSONValue.Escape(s);
    }

    private string GetSystemLanguage()
    {
        // The result is not checked against AvailableLanguages, so it, es-ES and pt-BR name files
        // that were never seeded from bundled copies.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.German: return "de";
            case SystemLanguage.French: return "fr";
            case SystemLanguage.Russian: return "ru";
            case SystemLanguage.Italian: return "it";
            case SystemLanguage.Spanish: return "es-ES";
            case SystemLanguage.Portuguese: return "pt-BR";
            case SystemLanguage.English: return "en";
            default:
                // just do englisch as default
                return "en";
        }
    }

    private void Tr_EvTranslationChanged(string key, string value)
    {
        if (log.IsDebugEnabled)
            log.DebugFormat("{0} -> {1}", key, value);
        // Relays each Tr change as a translation.changed message carrying the key and new value,
        // which AddTranslationListener subscribers filter by key.
        UKMessenger.Broadcast("translation.changed", key, value);
    }

    private IEnumerator CoDownloadAndSaveLanguage(string file, string language)
    {
        // Replaces the _BRANCH_ and _LANG_ placeholders in the configured URL template.
        var url = UKUnitySingletonManuallyCreated<ClientConfig>.Instance.UrlTranslations
            .Replace("_BRANCH_", TalGame.Common.BuildInfo.BRANCH_OR_MASTER)
            .Replace("_LANG_", language);
        Debug.LogFormat("download translation {0} from {1}", language, url);
        var req = new HTTPRequest(new Uri(url));
        req.Send();

        // Polls once per frame until the request leaves the initial, queued and processing states.
        while (req.State == HTTPRequestStates.Initial || (req.State == HTTPRequestStates.Processing || req.State == HTTPRequestStates.Queued))
            yield return null;

        // On failure the stored file is left as it was, so CoLoadLanguage uses the older copy if
        // one exists.
        if (!req.IsEverythingFine())
        {
            if (log.IsErrorEnabled)
                log.ErrorFormat("failed to download {0}: {1}", url, req.ReadableError());
        }
        else
            Storage.Instance.SaveText(file, req.Response.DataAsText);
    }

    private IEnumerator CoLoadLanguageWithFallback(string language, string fallbackLanguage, bool noDownload)
    {
        // If the languages match, there is one non-fallback load. Otherwise the fallback load
        // clears and fills Tr, and the requested language is laid over it. Keys the requested file
        // lacks keep their fallback text.
        if (language == fallbackLanguage)
        {
            yield return StartCoroutine(CoLoadLanguage(language, false, noDownload));
        }
        else
        {
            // load fallback first, so there is something to display
            yield return StartCoroutine(CoLoadLanguage(fallbackLanguage, true, noDownload));
            yield return StartCoroutine(CoLoadLanguage(language, false, noDownload));
        }
    }

    private string GenerateLanguageFilename(string language)
    {
        return string.Format("lang_{0}.json", language);
    }


    private IEnumerator CoLoadLanguage(string language, bool isFallback, bool noDownload)
    {
        // Clearing the set and marking it dirty makes the next dump rewrite missing.json for the
        // new language.
        missingKeySet.Clear();
        isMissingDirty = true;

        var file = GenerateLanguageFilename(language);

        // so ETAG/if-modified-since caching works inside of best http
        if (!DontDownload && !noDownload || !Storage.Instance.Exists(file))
        {
            // Reached when downloads are allowed, or whenever no stored copy exists even with
            // DontDownload or noDownload set, since && binds before ||.
            yield return StartCoroutine(CoDownloadAndSaveLanguage(file, language));
        }

        if (Storage.Instance.Exists(file))
        {
            var text = Storage.Instance.LoadText(file);
            var parsed = JSONArray.Parse(text);

            // Even a fallback load sets currentLanguage and lang.config. The following requested
            // load overwrites both, unless its file is missing.
            currentLanguage = language;

            Storage.Instance.SaveText("lang.config", language);

            // Only the fallback pass clears Tr, so the requested pass adds to it instead of
            // replacing it.
            if (isFallback)
                Tr.Clear();

            foreach (var itRaw in parsed)
            {
                var it = itRaw.Obj;
                var group = JSONValue.UnEscape(it.GetValue("group").Str);
                var key = JSONValue.UnEscape(it.GetValue("key").Str);
                var text1 = JSONValue.UnEscape(it.GetValue("text").Str);

                Tr.Set(string.Format("{0}.{1}", group, key), text1);
            }

            // Tr's cache is cleared once, after the whole file is applied.
            Tr.ClearCache();

            // Only the requested language broadcasts translation.language, so a switch with a
            // fallback announces itself once, after the overlay is done.
            if (!isFallback)
                UKMessenger.Broadcast("translation.language", currentLanguage);
        }
        else
        {
            if (log.IsErrorEnabled)
                log.ErrorFormat("missing translation file {0} in stoage", file);
        }
    }

    public void LoadLanguage(string language, bool noDownload)
    {
        Debug.LogFormat("load language {0} no download {1}", language, noDownload);

        // Stops any load still running on this component, so only the latest request keeps filling
        // Tr.
        StopAllCoroutines();

        if (!string.IsNullOrEmpty(FallbackLanguage))
            StartCoroutine(CoLoadLanguageWithFallback(language, FallbackLanguage, noDownload));
        else
            StartCoroutine(CoLoadLanguage(language, true, noDownload));
    }

    public void CycleLanguage()
    {
        for (int i = 0; i < AvailableLanguages.Length; i++)
        {
            if (currentLanguage == AvailableLanguages[i])
            {
                // Steps to the next entry with wraparound, so ru, the last entry, goes to de. A
                // current language not in the list does nothing.
                LoadLanguage(AvailableLanguages[(i + 1) % AvailableLanguages.Length], false);
                return;
            }
        }
    }

    public static void AddTranslationListener(string completeKey, GameObject gameObjectScope,
        Action<string, string> keyTranslationCallback)
    {
        // initial
        keyTranslationCallback(completeKey, Tr._(completeKey));
        // Later changes re-read the text through Tr._ for the matching key rather than using the
        // broadcast value; the listener is registered with gameObjectScope.
        UKMessenger.AddListener<string, string>("translation.changed", gameObjectScope, delegate(string k, string v)
        {
            if (k == completeKey)
                keyTranslationCallback(completeKey, Tr._(completeKey));
        });
    }
}
