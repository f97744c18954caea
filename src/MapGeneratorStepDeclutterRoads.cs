/*
 * Removes prefab instances that fall in removed parts of the map. Process runs the static
 * Declutter with only the road check. Other callers can choose the checks and receive a progress
 * callback with each group's name.
 */
using System;
using System.Linq;
using UnityEngine;

public class MapGeneratorStepDeclutterRoads : MapGeneratorStepAbstract
{
    public bool Param_IsDeclutteringEveryPrefabGroup;

    public override bool IsEnabled()
    {
        return true;
    }

    public override void Process()
    {
        Declutter(Param_IsDeclutteringEveryPrefabGroup, null, false, true, false);
    }

    public static void Declutter(bool isDeclutteringEveryPrefGroup, Action<string> funProgress, bool checkRemoveCollider, bool checkRoads, bool checkGras)
    {
        // Only groups under a WBRoot are processed, and a total count of removed instances is
        // logged at the end.
        var prefabGroups = FindObjectsOfType<PrefabGroup>().ToList();
        int removed = 0;
        foreach (var pg in prefabGroups)
        {
            if (funProgress != null)
            {
                funProgress(pg.name);
            }

            if (pg.GetComponentInParent<WBRoot>() == null)
            {
                continue;
            }

            // declutter road prefabs since the road is edited later could lead to wrong declutter
            // e.g eve road prefabs get declutted: the depth array calulation will destroyed since it adds more roads than prefabs were there
            if (isDeclutteringEveryPrefGroup || pg.GetComponentInParent<WBZone>() != null)
            {
                // Nothing is removed until the remove map has been generated.
                if (MapGeneratorStepRemoveMap.IsGenerated() && pg.Prefabs != null)
                {
                    foreach (PrefabGroup.PrefabsInfo info in pg.Prefabs)
                    {
                        if (info.Instances != null)
                        {
                            // Each instance is converted to world space using its group's
                            // transform before testing, so the result depends on where the group
                            // sits.
                            int count = info.Instances.RemoveAll(instance => MapGeneratorStepRemoveMap.IsWorldRemoved(instance.TransformIntoWorldSpace(pg.transform).Position, checkRemoveCollider, checkRoads, checkGras));
                            removed += count;
                        }
                    }
                }
            }
        }

        Debug.LogFormat("removed {0} instances", removed);
    }
}
