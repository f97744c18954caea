/*
 * Describes a distance-based sound source that sends Pd, through KalimbaPd, a proximity value and
 * left and right volumes under its Label. Instances register in the listed-behaviour set that
 * AudioDistanceTracker iterates. The tracker passes in the listener position and relative
 * distance, and this class derives the panning and the curve-shaped volumes from them.
 */
using TalGameCommon.Data.Core;
using UnityEngine;


public class AudioDistance : UKListedBehaviour<AudioDistance>
{
    public string Label;
    public float MinDistance;
    public float MaxDistance;
    public float MinValue;
    public float MaxValue = 1f;

    public AnimationCurve CurveFarNearVolume;
    public AnimationCurve CurveNearFar3DStrength;

    string labelLeft;
    string labelRight;

    public override void Awake()
    {
        base.Awake();
        // The channel names are built once, so a Label of "river" gives "river_left" and
        // "river_right".
        labelLeft = Label + "_left";
        labelRight = Label + "_right";
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, MinDistance);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, MaxDistance);
    }

    /**
     * 1 = player is near audio instance
     * 0 = player is far away from audio instance
     **/
    public float CalculateRelativeDistanceTo(Vector3 pos)
    {
        // Maps the distance range MinDistance..MaxDistance onto MaxValue..MinValue, reversed, so
        // with the defaults a listener at MinDistance gets 1 and one at MaxDistance gets 0.
        return UKMathHelper.MapIntoRange(Vector3.Distance(transform.position, pos), MinDistance, MaxDistance, MaxValue, MinValue);
    }

    public float CalculateLeftRightPanning(Vector3 pos)
    {
        // The x offset from pos to the nearest point of the min sphere is mapped from
        // -MaxDistance..MaxDistance onto 1..0; inside the sphere the offset is zero, the middle of
        // the input range.
        return UKMathHelper.MapIntoRange((CalculateNearestPointInMinSphere(pos) - pos).x, -MaxDistance, MaxDistance, 1, 0);
    }

    /** 
     * Locate the nearest position in min-distance sphere of player
     */
    public Vector3 CalculateNearestPointInMinSphere(Vector3 pos)
    {
        // The center is moved to the listener's height, so the sphere test and the nearest point
        // lie in the horizontal plane.
        Vector3 center = transform.position.SetY(pos.y);
        if (Vector3.Distance(pos, center) < MinDistance)
        {
            return pos;
        }
        return center + (pos - center).normalized * MinDistance;
    }

    public void SendRelativeDistanceToPd(Vector3 pos, float r)
    {
        var left = 0f;
        var right = 0f;
        CalculateLeftRightVolume(pos, r, out left, out right);
        KalimbaPd.SendFloat(r, Label);
        KalimbaPd.SendFloat(left, labelLeft);
        KalimbaPd.SendFloat(right, labelRight);
    }

    public void CalculateLeftRightVolume(Vector3 pos, float relativeDistance, out float left, out float right)
    {
        var xoffset = CalculateLeftRightPanning(pos);
        var unsigned_xoffset = 1f - xoffset;

        float volume = CurveFarNearVolume.Evaluate(relativeDistance);
        // The 3D strength curve is read with the inverted distance, so on its x axis 0 is near and
        // 1 is far.
        float strength3D = CurveNearFar3DStrength.Evaluate(1 - relativeDistance);

        // At strength 0 both sides get the full volume; at strength 1 the left side is scaled by
        // the pan value and the right side by its complement.
        left = Mathf.Lerp(volume, volume * xoffset, strength3D);
        right = Mathf.Lerp(volume, volume * unsigned_xoffset, strength3D);
    }
}
