/*
 * Sends tracking hits to Unity Analytics as custom events named by the relative URL.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class TrackingUnityAnalytics : MonoBehaviour{

    public void TrackCustom(string relativeUrl, Dictionary<string, string> param) {
        // Copies the values into an object-valued dictionary because CustomEvent takes object
        // values; a null param makes the loop throw.
        var dic = new Dictionary<string, object>();
        foreach(var p in param){
            dic[p.Key] = p.Value;
        }
        Analytics.CustomEvent(relativeUrl, dic);
    }

    public void Track(string relativeUrl, string actionName) {
        // The action name is sent as the only parameter, under the key 'actionName'.
        Analytics.CustomEvent(relativeUrl, new Dictionary<string, object>{
            {"actionName", actionName}
        });
    }
}
