/*
 * Keeps one name-keyed sprite cache and serves sprites from it by name or by URL. Start fills the
 * cache from the inspector Sprites list. GetByName answers synchronously. GetByUrlOrName returns a
 * Deferred that is resolved at once on a cache hit or for a non-URL name. Otherwise a coroutine
 * downloads the URL, stores the new sprite under that URL, and then resolves or rejects the
 * Deferred. All downloads share the FreeDownloadSlots counter, and CheckMissing logs each uncached
 * name at most once when logMissingOnes is set.
 */
using System.Collections;
using System.Collections.Generic;
using Promises;
using UnityEngine;
using UnityEngine.UI;
using log4net;

public class UnityUISprites : UKUnitySingletonManuallyCreated<UnityUISprites> {
    //holds the entire game's sprites dictionary. please refrain from querying it directly and use the API
    private Dictionary<string, Sprite> quickAccess = new Dictionary<string, Sprite>();
    private static readonly ILog log = LogManager.GetLogger(typeof(UnityUISprites));
    /// <summary>
    /// Number of downloads allowed at once. Each download takes a slot after the wait loop and
    /// returns it in finally, so with the default of 1 any further URLs queue in
    /// CoDownloadAndResolve.
    /// </summary>
    public int FreeDownloadSlots = 1;
    public List<Sprite> Sprites;
    public Sprite Fallback;
    public Sprite Loading;
    public Sprite Failed;
    private bool logMissingOnes;

    private void Start() {
        logMissingOnes = TalGame.Common.BuildInfo.IsDev();
        // Null entries are skipped, and when two sprites share a name the later one in the list
        // wins.
        foreach (var sprite in Sprites) {
            if (sprite == null) continue;
            quickAccess[sprite.name] = sprite;
        }
    }
    private bool IsUrl(string name) {
        return !string.IsNullOrEmpty(name) && (name.StartsWith("http://") || name.StartsWith("https://"));
    }

    public void Invalidate(string name) {
        if (quickAccess != null && name != null && quickAccess.ContainsKey(name)) {
            quickAccess.Remove(name);
        }
    }
    public bool IsAvailableInQuickAcccess(string name) {
        return quickAccess != null && name != null && quickAccess.ContainsKey(name);
    }

    public void SetImageByUrlOrName(string name, Image image, Dictionary<string, string> headers = null) {
        if (image == null)
            return;
        var l = image.GetComponent<ImageLoader>();
        if (l == null) {
            // Failed and Loading are copied only when the loader is created here, so an image that
            // already has a loader keeps its own sprites.
            l = image.gameObject.AddComponent<ImageLoader>();
            l.Failed = Failed;
            l.Loading = Loading;
        }

        l.SetSprite(name, headers);
    }

    public Deferred<Sprite> GetByUrlOrName(string name, Dictionary<string, string> headers = null)
    {
        var d = new Deferred<Sprite>();
        CheckMissing(name);
        Sprite sprite = null;
        // The cache is checked before IsUrl, so a URL downloaded earlier resolves from the cache
        // instead of being fetched again. A null name falls through to Fallback.
        if (quickAccess != null && name != null && quickAccess.TryGetValue(name, out sprite))
        {
            d.Resolve(sprite);
        }
        else if (IsUrl(name))
        {
            StartCoroutine(CoDownloadAndResolve(name, d, headers));
        }
        else
        {
            //full fallback
            d.Resolve(Fallback);
        }
        return d;
    }
    IEnumerator CoDownloadAndResolve(string url, Deferred<Sprite> d, Dictionary<string, string> headers = null) {
        // Polls each frame while all slots are in use, and resolves from the cache if the URL was
        // stored in the meantime. Once a slot frees, the download starts without checking the
        // cache again.
        while (FreeDownloadSlots <= 0) {
            if (quickAccess.ContainsKey(url)) {
                d.Resolve(quickAccess[url]);
                yield break;
            }
            yield return null;
        }
        if (log.IsDebugEnabled) log.DebugFormat("download from {0}", url);
        FreeDownloadSlots--;
        var www = new WWW(url, null, headers);
        yield return www;
        try {
            if (string.IsNullOrEmpty(www.error)) {
                var tex = www.texture;
                var spr = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                // Stored under the URL itself, so Invalidate(url) makes the next request for that
                // URL download it again.
                quickAccess[url] = spr;
                d.Resolve(spr);
            }
            else {
                Debug.LogErrorFormat("failed to download {0}: {1}", url, www.error);
                d.Reject();
            }
        } catch {
            d.Reject();
        } finally {
            FreeDownloadSlots++;
        }
    }


    public Sprite GetByName(string name, Sprite fallbackSprite = null) {
        if (string.IsNullOrEmpty(name))
            return Fallback;
        CheckMissing(name);
        Sprite sprite = null;
        if (quickAccess != null && name != null && quickAccess.TryGetValue(name, out sprite)) {
            return sprite;
        }
        if (fallbackSprite != null)
            return fallbackSprite;
        if (log.IsWarnEnabled)
            log.WarnFormat("Image {0} not found!", name);
        // Caching Fallback under the missing name means later calls return it without warning, and
        // HasSpriteByName reports true for it. A supplied fallbackSprite is returned without being
        // cached.
        quickAccess[name] = Fallback;
        return Fallback;
    }

    public bool HasSpriteByName(string name) {
        CheckMissing(name);
        return quickAccess != null && name != null && quickAccess.ContainsKey(name);
    }

    HashSet<string> missingLogged = new HashSet<string>();
    void CheckMissing(string name) {
        // Unlike GetByName, this also runs for a null name, which is skipped since ContainsKey throws on null.
        if (logMissingOnes && name != null && quickAccess != null && !quickAccess.ContainsKey(name) && !missingLogged.Contains(name)) {
            Debug.LogWarningFormat("missing sprite: {0}", name);
            missingLogged.Add(name);
        }
    }
}
