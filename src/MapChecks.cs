/*
 * Scans every loaded scene object for map problems and returns them as Problem entries, each
 * pairing a message with the GameObject to select. Four passes run in turn: Polygon2DCollider
 * hulls that intersect themselves, PrefabGroups not at zero rotation and unit scale, prefab
 * instances whose world height leaves the -2 to 3 band, and construction_refinery entities with no
 * refinery_flag within 50 units. Nothing is merged, so a group is listed once for each of its
 * offending instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class MapChecks
{
    public class Problem{
        public string Text;
        public GameObject GameObject;

        public Problem(string text, GameObject gameObject)
        {
            Text = text;
            GameObject = gameObject;
        }
    }
    public static List<Problem> FindProblems()
    {
        List<Problem> problems = new List<Problem>();
        string errorDesc = "intersection in collider";
        foreach (var item in UnityEngine.Object.FindObjectsOfType<Polygon2DCollider>())
        {
            if(item.HasIntersections())
                problems.Add(new Problem(errorDesc, item.gameObject));
        }

        // all prefab groups should have 0 as rot and scale, because made generated scene set that
        errorDesc = "non 0 prefab groups";
        foreach (var item in UnityEngine.Object.FindObjectsOfType<PrefabGroup>())
        {
            // The comparisons are exact: any rotation at all, or a scale such as (1, 1, 1.001),
            // flags the group.
            if((item.transform.localRotation.eulerAngles.magnitude > 0) || ((item.transform.localScale - Vector3.one).magnitude > 0))
                problems.Add(new Problem(errorDesc, item.gameObject));
        }

        foreach (var item in UnityEngine.Object.FindObjectsOfType<PrefabGroup>())
        {
            if(item.Prefabs == null)
                continue;
            foreach (var pi in item.Prefabs)
            {
                if(pi.Instances == null)
                    continue;
                foreach (var ins in pi.Instances)
                {
                    // The instance is placed through the group's transform, so a moved or tilted
                    // group shifts the height tested here.
                    var p = ins.TransformIntoWorldSpace(item.transform).Position;
                    if(p.y < -2 || p.y > 3){
                        errorDesc = $"prefab groups with flying asset ({(pi.Prefab != null ? pi.Prefab.name : "missing prefab")}) at {p}";
                        problems.Add(new Problem(errorDesc, item.gameObject));
                    }
                }
            }
        }

        // refinery without flag
        errorDesc = $"refinery withouth flag";
        var allWB = UnityEngine.Object.FindObjectsOfType<WBEntity>();
        foreach (var wbEntity in allWB.Where(it => it.Template == "construction_refinery"))
        {
            // Each refinery scans the whole entity array again, and the distance is full 3D
            // between transform positions.
            if(!allWB.Any(it => it.Template == "refinery_flag" && Vector3.Distance(wbEntity.transform.position, it.transform.position) < 50))
            {
                problems.Add(new Problem(errorDesc, wbEntity.gameObject));
            }
        }
        
        return problems;
    }
}
