/*
 * Sets the required Polygon2DCollider's hull from an area's world points, turned into this
 * object's local space using its current transform, keeping x and z.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Polygon2DCollider))]
public class PolygonFromMapGeneratedArea : FromMapGenerated
{
    public void InitArea(UKImageVectorization.Area area)
    {
        GetComponent<Polygon2DCollider>().HullInLocalSpace = area.Points.Select(it => transform.InverseTransformPoint(it)).Select(it => new Vector2(it.x, it.z)).ToList();
    }

    public override void MapGeneratorInitArea(UKImageVectorization.Area area)
    {
        InitArea(area);
    }
}
