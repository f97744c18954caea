/*
 * When its area is initialized, deletes every PrefabGroup record whose world position lies inside
 * this object's polygon. It searches from the WBRoot above it and keeps only WBZone objects whose
 * Area intersects the polygon's world bounds, which is a cheap first filter. It then tests each
 * record of the PrefabGroups under those zones against the polygon.
 */
using System.Linq;
using UnityEngine;
using static UKImageVectorization;

[RequireComponent(typeof(Polygon2DCollider))]
public class WBRemoveContent : FromMapGenerated
{
    public override void MapGeneratorInitArea(Area area)
    {
        var polyCol = GetComponent<Polygon2DCollider>();
        var bounds = polyCol.CalculateBoundsInWorldSpace();

        var prefabGroups = transform
            .GetComponentInParent<WBRoot>()
            .gameObject
            .EnumComponentsDeep<WBZone>()
            .Where(it => it.Area.Intersects(bounds))
            .SelectMany(it => it.gameObject.EnumComponentsDeep<PrefabGroup>());
        foreach (var child in prefabGroups)
        {
            foreach (var prefab in child.Prefabs)
            {
                if (prefab.Instances != null)
                {
                    for (int i = 0; i < prefab.Instances.Count; i++)
                    {
                        var instance = prefab.Instances[i];
                        var pos = child.transform.TransformPoint(instance.Position);
                        if (polyCol.ContainsPoint(pos))
                        {
                            // Removing at i and then decrementing i re-tests the record that moved
                            // into slot i.
                            prefab.Instances.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }
        }
    }
}
