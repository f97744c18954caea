/*
 * Shows or hides map zones based on distance from a focus object. When the focus moves more than
 * RecalcDistance, every zone is queued nearest first. A coroutine started from Start then updates
 * up to ZonesPerFrame zones each frame, spreading the visibility changes over several frames.
 */
using System.Collections;
using System.Collections.Generic;

using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine;

public class ZoneCulling : MonoBehaviour {
    public float RecalcDistance = 10;
    public List<MapZone> Zones;
    public float CullingDistance;
    public int ZonesPerFrame = 5;
    public GameObject ViewFocus;

    /// <summary>
    /// Starting at the lowest float values makes the first distance check exceed RecalcDistance, so
    /// the first frame with a focus queues a recheck.
    /// </summary>
    private Vector3 lastRecalcPosition = new Vector3(float.MinValue, float.MinValue, float.MinValue);
    private Queue<MapZone> todoZones = new Queue<MapZone>();

    private void Update() {
        if (ViewFocus != null) {
            Vector3 currentPos = ViewFocus.transform.position;
            if (Vector3.Distance(currentPos, lastRecalcPosition) > RecalcDistance) {
                lastRecalcPosition = currentPos;
                TriggerRecheck();
            }
        }
    }

    private void TriggerRecheck() {
        if (ViewFocus == null || Zones == null) 
            return;

        Vec2 ingamePos = InGameUnits.UnityToInGame(ViewFocus.transform.position);
        // Zones still pending from an earlier recheck are dropped and requeued in the new order.
        todoZones.Clear();
        // Sorted by squared distance from zone center to focus, so the zones nearest the viewer
        // update first.
        foreach (var z in Zones.OrderBy(it => it.Zone.AABB.Center.SqDistTo(ingamePos))) {
            todoZones.Enqueue(z);
        }
    }

    bool IsVisible(MapZone zone) {
        if (ViewFocus == null) {
            return true;
        }

        Vec2 pos = InGameUnits.UnityToInGame(ViewFocus.transform.position);
        // The zone is treated as a circle whose radius is its largest AABB extent. For example,
        // extents (30,50) with CullingDistance 100 make it visible when its center is closer than
        // 150.
        float maxRadius = zone.Zone.AABB.Extents.Max();
        bool inRange = zone.Zone.AABB.Center.DistTo(pos) < maxRadius + CullingDistance;

        return inRange;
    }

    IEnumerator Start(){

        // Waits until Zones is set; ViewFocus may still be null, in which case every zone counts
        // as visible.
        while(Zones == null) {
            yield return null;
        }

        // The first pass sets every zone at once, ignoring ZonesPerFrame.
        foreach (var zone in Zones) {
            bool isVisible = IsVisible(zone);
            zone.SetVisible(false);
            zone.SetVisible(isVisible);
        }        

        TriggerRecheck();

        while (true) {
            // Queued zones wait while there is no focus.
            if (todoZones.Count > 0 && ViewFocus != null) {
                // view point has changed: update the visibility of queued zones within culling distance
                int left = ZonesPerFrame;
                // The counter is checked after each zone, so a ZonesPerFrame of 0 or less still
                // handles one zone per frame; with 5, five zones are handled per frame.
                while (todoZones.Count > 0) {
                    MapZone zone = todoZones.Dequeue();
                    bool isVisible = IsVisible(zone);
                    --left;
                    zone.SetVisible(isVisible);
                    if (left <= 0) {
                        break;
                    }
                }
            }
            yield return null;
        }
    }
}
