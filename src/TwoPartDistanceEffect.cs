/*
 * Places an effect between two points. This object sits at Pos0 facing Pos1, optional children
 * stretch by the distance between the points, and one optional child moves to Pos1.
 */
using UnityEngine;

public class TwoPartDistanceEffect : MonoBehaviour {
    public float ScaleByDistanceFactor = 1;
    public Vector3 ScaleByDistance3Factor = Vector3.one;
    public Transform ScaleZByDistance;
    public Transform PositionAtDestination;
    public Transform ScaleByDistance3;

	public void SetParameter(VfxManager.EffectParameter param) {
        transform.rotation = Quaternion.LookRotation(param.Pos1 - param.Pos0);
        transform.position = param.Pos0;

        // For example, points 4 apart with a factor of 0.5 give a Z scale of 2.
        var distance = (param.Pos0 - param.Pos1).magnitude;
        if (ScaleZByDistance != null) {
            ScaleZByDistance.localScale = new Vector3(1f, 1f, 1f * ScaleByDistanceFactor * distance);
        }
        if (ScaleByDistance3 != null) {
            // All three axes scale by the distance, each weighted by its own factor component.
            ScaleByDistance3.localScale = ScaleByDistance3Factor * distance;
        }
        if (PositionAtDestination != null) {
            PositionAtDestination.position = param.Pos1;
        }
    }
}
