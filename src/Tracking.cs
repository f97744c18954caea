/*
 * Persistent singleton that forwards page hits, custom hits and value events to a Piwik tracker
 * and a Unity Analytics tracker. The static entry points do nothing when there is no instance or
 * when IsTrackingDisabled is set. The instance methods log at debug level and then send to each
 * backend only if it is assigned and its GameObject is active in the hierarchy. Custom parameters
 * go to Piwik as a JSON string and to Unity Analytics as a dictionary.
 */
using Boomlagoon.JSON;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Analytics;
using log4net;

public class Tracking : UKUnitySingletonPersistent<Tracking> {
    static readonly ILog log = LogManager.GetLogger(typeof(Tracking));

    public PiwikTracking Piwik;
    public TrackingUnityAnalytics UnityAnalytics;

    public bool IsTrackingDisabled;

    public override void Awake(){
        base.Awake();
	}


    public static void Track(string relativeUrl, string actionName = "") {
		if (Instance != null && !Instance.IsTrackingDisabled) {
            Instance._Track(relativeUrl, actionName);
        }
    }
    public static void TrackCustom(string relativeUrl, Dictionary<string, string> param) {
		if (Instance != null && !Instance.IsTrackingDisabled) {
            Instance._TrackCustom(relativeUrl, param);
        }
    }
    /// <summary>
    /// name defaults to null; for Unity Analytics a null name becomes an empty last path segment,
    /// giving '/category/action/'.
    /// </summary>
    public static void TrackEvent(string category, string action, string name = null, float val = 0) {
		if (Instance != null && !Instance.IsTrackingDisabled) {
			Instance._TrackEvent(category, action, name, val);
        }
    }

    void _TrackEvent(string category, string action, string name, float val) {
	    if (log.IsDebugEnabled){
		    log.DebugFormat("track event {0} | {1} | {2} | {3}", category, action, name, val);
	    }

		if (Piwik != null && Piwik.gameObject.activeInHierarchy) {
			Piwik._TrackEvent(category, action, name, val);
		}

		if (UnityAnalytics != null && UnityAnalytics.gameObject.activeInHierarchy) {
			// Unity Analytics gets the event as a custom hit at /category/action/name, with val
			// sent as a string under 'amount'.
			UnityAnalytics.TrackCustom("/"+category+"/"+action+"/"+name, 
				new Dictionary<string, string> {
					{"amount", val.ToString()}
				});
		}
	}

    /// <summary>
    /// Pairs alternating key and value arguments; a repeated key keeps its last value.
    /// </summary>
    public static void TrackCustom(string relativeUrl, params string[] param){
        Dictionary<string, string> p = new Dictionary<string, string>();
        // count drops an odd trailing key: with 3 arguments, count is 3 - 1 = 2, so ('a','1','b')
        // yields only {a: 1}.
        for (int i = 0, count = param.Length - param.Length % 2; i < count; i+=2){
            p[param[i]] = param[i+1];
        }
        TrackCustom(relativeUrl, p);
    }

    /// <summary>
    /// Copies param, which may be null, and then appends override pairs, dropping an odd trailing
    /// key in the same way as above.
    /// </summary>
    string ParamToJsonString(Dictionary<string, string> param, params string[] overideParam){
        JSONObject o = new JSONObject();
        if (param != null) {
            foreach (var p in param) {
                o.Add(p.Key, p.Value);
            }
        }

        for (int i = 0, count = overideParam.Length - overideParam.Length % 2; i < count; i += 2) {
            o.Add(overideParam[i], overideParam[i+1]);
        }

        return o.ToString();
    }



    void _TrackCustom(string relativeUrl, Dictionary<string, string> param) {
	    string jsonParam = ParamToJsonString(param);
	    if (log.IsDebugEnabled){
		    log.DebugFormat("track custom {0} | {1}", relativeUrl, jsonParam);
	    }

		if (Piwik != null && Piwik.gameObject.activeInHierarchy) {
			// Piwik receives the JSON string in the argument position that _Track uses for the
			// action name.
			Piwik._Track(relativeUrl, jsonParam, false);
		}

		if (UnityAnalytics != null && UnityAnalytics.gameObject.activeInHierarchy) {
			UnityAnalytics.TrackCustom(relativeUrl, param);
		}
    }

	/// <summary>
	/// Public, and unlike the static Track it does not check Instance or IsTrackingDisabled.
	/// </summary>
	public void _Track(string relativeUrl, string actionName) {
		if (log.IsDebugEnabled){
			log.DebugFormat("track {0} | {1}", relativeUrl, actionName);
		}

		if (Piwik != null && Piwik.gameObject.activeInHierarchy) {
			Piwik._Track(relativeUrl, actionName, false);
		}

		if (UnityAnalytics != null && UnityAnalytics.gameObject.activeInHierarchy) {
			UnityAnalytics.Track(relativeUrl, actionName);
		}
	}
}
