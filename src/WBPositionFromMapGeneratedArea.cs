/*
 * When the map generator initializes an area, moves this object's world position to that area's
 * Center.
 */
using UnityEngine;
using static UKImageVectorization;

public class WBPositionFromMapGeneratedArea : FromMapGenerated
{
    public override void MapGeneratorInitArea(Area area)
    {
        transform.position = area.Center;
    }
}
