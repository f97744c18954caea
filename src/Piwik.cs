/*
 * Picks Piwik settings for the current build environment and sends page-view and event hits to a
 * Piwik server as HTTP GET requests. PiwikTrackingConfigFromBuildInfo copies one named entry from
 * its Configs list into the required PiwikTracking component during Awake and sets IsEnabled, so
 * the singleton already has its URLs when its Start sends the startup and version hits. Later hits
 * go through the static Track or _TrackEvent, and both return silently while IsEnabled is false.
 * Each hit runs as a coroutine that builds the query string, stores its URL as LastUrl for the
 * next hit's referrer, and waits on the request.
 */
using System.Text;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(PiwikTracking))]
public class PiwikTrackingConfigFromBuildInfo : MonoBehaviour
{
    [Serializable]
    public struct PiwikConfig
    {
        public string Name; // environemnt name
        public string PiwikUrl;
        public string IdSite;
        public string BaseUrl;
    }

    /// <summary>
    /// Entries are matched by Name against "live", "staging", "dev" or "local", and only the first
    /// entry with a matching name is used.
    /// </summary>
    public List<PiwikConfig> Configs;

    private void Awake()
    {
        var config = this.GetComponent<PiwikTracking>();
        PiwikConfig? activeConfig = null;

        // find an appropriate config
        if (TalGame.Common.BuildInfo.IS_BUILD_SERVER == true &&
            TalGame.Common.BuildInfo.IsLive())
        {
            activeConfig = Configs
                .Where(it => it.Name == "live")
                .FirstOrDefault();
        }
        else if (TalGame.Common.BuildInfo.IS_BUILD_SERVER == true &&
            TalGame.Common.BuildInfo.IsStaging())
        {
            // This is tested before the dev branch, so a staging build that would also pass the
            // IsLive() == false test gets "staging".
            activeConfig = Configs
                .Where(it => it.Name == "staging")
                .FirstOrDefault();
        }
        else if (TalGame.Common.BuildInfo.IS_BUILD_SERVER == true &&
            TalGame.Common.BuildInfo.IsLive() == false)
        {
            activeConfig = Configs
                .Where(it => it.Name == "dev")
                .FirstOrDefault();
        }
        else // local development
        {
            activeConfig = Configs
                .Where(it => it.Name == "local")
                .FirstOrDefault();
        }

        // When nothing matches, FirstOrDefault on a list of structs returns a default struct
        // rather than null, so HasValue is true here. A null Name is what marks "no entry found"
        // and leaves tracking disabled.
        if (activeConfig.HasValue && activeConfig.Value.Name != null)
        {
            config.PiwikUrl = activeConfig.Value.PiwikUrl;
            config.IdSite = activeConfig.Value.IdSite;
            config.BaseUrl = activeConfig.Value.BaseUrl;
            config.IsEnabled = true;
        }
        else
        {
            config.IsEnabled = false;
        }
    }
}

public class PiwikTracking : UKUnitySingletonManuallyCreated<PiwikTracking> {
    public string PiwikUrl;
    public string IdSite;
    public string BaseUrl;

    public string UniqueUserId;
    public string LastUrl;
    public bool IsEnabled = false;

    /// <summary>
    /// Hashes the device identifier to 32 bits and returns exactly 16 lowercase hex characters.
    /// </summary>
    public static string CalculateUniqueId()
    {
        // Retrieve the unique device identifier.
        string deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;

        // Convert the identifier to a 32-bit unsigned integer.
        UInt32 toBeHashed = TalGameCommon.Utils.HashCalculator.Instance.Hash(Encoding.UTF8.GetBytes(deviceUniqueIdentifier));

        // Convert the identifier back to a string to produce a hashed version of the original identifier.
        string hashedDeviceIdentifier = toBeHashed.ToString("X").ToLower();

        // Ensure the identifier has at least 16 characters by prefixing it with 0's.
        string result = "";
        // The hex text has no leading zeros, so its length varies. It is repeated rather than
        // padded: "abc" is repeated six times to 18 characters and cut to "abcabcabcabcabca",
        // while an 8-digit hash appears exactly twice.
        while (result.Length < 16)
            result += hashedDeviceIdentifier;

        return result.Substring(0, 16);
    }

    private void Start()
    {
        UniqueUserId = CalculateUniqueId();

        // Only this first hit carries new_visit=1.
        _Track("/startup", "", isNewVisit: true);
        _Track("/version/" + TalGame.Common.BuildInfo.ID, "");
    }

    public static void Track(string relativeUrl, string actionName)
    {
        // Without a singleton instance, the hit is dropped with a warning.
        if (UKUnitySingletonManuallyCreated<PiwikTracking>.Instance == null)
        {
            Debug.LogWarning(string.Format("failed to track {0}, no piwik instance", relativeUrl));
        }
        else
        {
            UKUnitySingletonManuallyCreated<PiwikTracking>.Instance._Track (relativeUrl, actionName);    
        }
    }

    public void _Track(string relativeUrl, string actionName, bool isNewVisit = false)
    {
        if (!IsEnabled)
            return;
        this.StartCoroutine(UKUnitySingletonManuallyCreated<PiwikTracking>.Instance.CoTrack(relativeUrl, actionName, isNewVisit));
    }

    private IEnumerator CoTrack(string relativeUrl, string actionName, bool isNewVisit = false, Dictionary<string, string> additionalParameters = null)
    {
        // Trimming both sides of the join leaves exactly one slash, e.g. BaseUrl "game/" and
        // "/startup" give "game/startup".
        string url = string.Format("{0}/{1}", BaseUrl.TrimEnd ('/'), relativeUrl.TrimStart('/'));

        StringBuilder builder = new StringBuilder();
        // rand is an integer from 0 to 999999, so repeated hits with identical values still
        // produce different request URLs.
        builder.AppendFormat("{0}?idsite={1}&rec=1&url={2}&action_name={3}&_id={4}&rand={5}&apiv=1",
            PiwikUrl, IdSite, WWW.EscapeURL(url), actionName, UniqueUserId, UnityEngine.Random.Range(0, 1000000));

        // LastUrl still holds the previous hit's URL at this point, so urlref names the page
        // tracked before this one.
        builder.AppendFormat("&urlref={0}", WWW.EscapeURL(LastUrl));
        builder.AppendFormat("&res={0}x{1}", Screen.width, Screen.height);
        builder.AppendFormat("&h={0}&m={1}&s={2}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

        if (isNewVisit)
        {
            builder.AppendFormat("&new_visit=1");
        }

        // Describes the engine version, OS, CPU count with the device model directly after it,
        // device type and graphics device, and is sent escaped as ua.
        StringBuilder uaBuilder1 = new StringBuilder();
        uaBuilder1.Append("UnityPlayer/");
        uaBuilder1.Append(Application.unityVersion);
        uaBuilder1.Append(" (");
        uaBuilder1.Append(SystemInfo.operatingSystem);
        uaBuilder1.Append("; ");
        uaBuilder1.Append(SystemInfo.processorCount);
        uaBuilder1.Append(SystemInfo.deviceModel);
        uaBuilder1.Append("; ");
        uaBuilder1.Append(SystemInfo.deviceType);
        uaBuilder1.Append("; ");
        uaBuilder1.Append(SystemInfo.graphicsDeviceID);
        uaBuilder1.Append("; ");
        uaBuilder1.Append(SystemInfo.graphicsDeviceName);
        uaBuilder1.Append("; ");
        uaBuilder1.Append(SystemInfo.graphicsDeviceVendor);
        uaBuilder1.Append("; ");
        uaBuilder1.Append(SystemInfo.graphicsDeviceVersion);
        uaBuilder1.Append(")");

        builder.AppendFormat("&ua={0}", WWW.EscapeURL(uaBuilder1.ToString()));

        if (additionalParameters != null)
        {
            foreach(var kv in additionalParameters)
            {
                builder.AppendFormat("&{0}={1}", kv.Key, WWW.EscapeURL(kv.Value));
            }
        }

        // This is set before the request is sent, so the next hit uses this URL as its referrer
        // even if this request has not finished.
        LastUrl = url;

        string trackUrl = builder.ToString();
        var www = new WWW(trackUrl);
        yield return www;
    }

    public void _TrackEvent(string category, string action, string name, float val)
    {
        if (!IsEnabled)
            return;
        // Each event sends two hits: one to "/custom_event" with e_c, e_a, e_n and e_v parameters,
        // and one whose path encodes the same values, e.g. "/event/ui/click/start/1".
        this.StartCoroutine(UKUnitySingletonManuallyCreated<PiwikTracking>.Instance.CoTrack("/custom_event", "custom", false, new Dictionary<string, string>
        {
            { "e_c", category },
            { "e_a", action },
            { "e_n", name },
            { "e_v", val.ToString() }
        }));

        // legacy. keep this
        this.StartCoroutine(UKUnitySingletonManuallyCreated<PiwikTracking>.Instance.CoTrack("/event/" + category + "/" + action + "/" + name + "/" + val.ToString(), "custom"));
    }
}
