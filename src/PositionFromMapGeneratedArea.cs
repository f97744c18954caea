/*
 * Moves its object to the generated area's world-space center.
 */
using UnityEngine;

public class PositionFromMapGeneratedArea : FromMapGenerated
{
    public override void MapGeneratorInitArea(UKImageVectorization.Area area)
    {
        transform.position = area.Center;
    }
}
