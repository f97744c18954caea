/*
 * Tracks zerg sightings received as "zerg.notification" messages. Each one is stamped with its
 * arrival time and announced with "zerg.create" together with its lifetime. Once a second, entries
 * older than that lifetime are dropped and announced with "zerg.destroy". It also supplies each
 * entry's position to the marker HUD.
 */
using System.Collections;
using System.Collections.Generic;

using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using UnityEngine;

public class ZergManager : UKUnitySingletonManuallyCreated<ZergManager>, UnityUIMarkerHUD.IPositionProvider {

    public List<ZergInfo> Zergs = new List<ZergInfo>();

    public int MarkerCount { 
        get { 
            if (Zergs == null) return 0;
            return Zergs.Count;
        } 
    }

    private void Start() {
        // RemoveOld is invoked by name, first after one second and then every second.
        InvokeRepeating("RemoveOld", 1.0f, 1.0f);

        UKMessenger.AddListener<ZergInfo>("zerg.notification", gameObject, OnZergNotification);
    }

    private void NotifyCreate(ZergInfo zi, float duration) {
        UKMessenger.Broadcast("zerg.create", zi, duration);
    }
    private void NotifyDestroy(ZergInfo zi) {
        UKMessenger.Broadcast("zerg.destroy", zi);
    }

    /// <summary>
    /// Lifetime is the balancing detection timeout plus one second, for example 10 gives 11.
    /// Without balancing it is 5 seconds.
    /// </summary>
    private float Timeout() {
        const float additionalTimeout = 1.0f;
        if (GlobalBalancing.Instance == null) return 5.0f;

        return GlobalBalancing.Instance.Balancing.ZergDetectionTimeout + additionalTimeout;
    }

    private void RemoveOld() {
        float timeout = Timeout();
        
        if (Zergs != null) {
            for (int i = 0; i < Zergs.Count; i++) {
                // For example, with an 11 s lifetime, an entry stamped at 20 s is removed at the
                // first check after 31 s.
                if (Time.time - Zergs[i].TimeOfLastUpdate > timeout) {
                    var zi = Zergs[i];
                    Zergs.RemoveAt(i);
                    // Steps back so the element that shifted into slot i is still checked.
                    i--;
                    NotifyDestroy(zi);
                }
            }
        }
    }

    private void OnZergNotification(ZergInfo zi) {
        if (Zergs != null) {
            zi.TimeOfLastUpdate = Time.time;
            // Every notification is appended as a new entry; nothing looks for an existing one.
            Zergs.Add(zi);
            NotifyCreate(zi, Timeout());
        }
    }

    /// <summary>
    /// Yields positions lazily, in list order.
    /// </summary>
    public IEnumerable<Vec2> EnumMarkerPositions() {
        foreach (var item in Zergs) {
            yield return item.Position;
        }
        yield break;
    }
}
