using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A line on the ground, e.g. a road part, river or border: its points are (x, z) offsets in the
/// object's local space, closed into a ring when IsLooping.
/// </summary>
public class PathTool : MonoBehaviour
{
    public List<Vector2> Points = new List<Vector2>();
    public bool IsLooping;

    /// <summary>
    /// The box around the points in world space, flat at the object's height.
    /// </summary>
    public Bounds Area
    {
        get
        {
            var bounds = new Bounds(transform.position, Vector3.zero);
            for (int i = 0; i < Points.Count; i++)
            {
                Vector3 p = transform.TransformPoint(Points[i].SwizzleX0Y());
                if (i == 0)
                {
                    bounds = new Bounds(p, Vector3.zero);
                }
                else
                {
                    bounds.Encapsulate(p);
                }
            }
            return bounds;
        }
    }

    /// <summary>
    /// Points along the line every delta (its points included), as (x, z) ground positions in
    /// world space.
    /// </summary>
    public IEnumerable<Vector2> Rasterize(float delta)
    {
        foreach (Vector2 local in EnumSamples(delta))
        {
            yield return transform.TransformPoint(local.SwizzleX0Y()).SwizzleXZ();
        }
    }

    /// <summary>
    /// Whether a point of the line, sampled every delta, lies within distance of localPoint on
    /// the ground plane (local space).
    /// </summary>
    public bool IsPointNear(Vector3 localPoint, float delta, float distance)
    {
        Vector2 p = localPoint.SwizzleXZ();
        foreach (Vector2 sample in EnumSamples(delta))
        {
            if (Vector2.Distance(sample, p) <= distance)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The point of the line, sampled every delta, nearest to localPoint on the ground plane, in
    /// local space at height 0; localPoint itself when the line has no points.
    /// </summary>
    public Vector3 NearestPointOnLine(Vector3 localPoint, float delta)
    {
        Vector2 p = localPoint.SwizzleXZ();
        Vector3 nearest = localPoint;
        float nearestDistance = float.MaxValue;
        foreach (Vector2 sample in EnumSamples(delta))
        {
            float d = Vector2.Distance(sample, p);
            if (d < nearestDistance)
            {
                nearestDistance = d;
                nearest = sample.SwizzleX0Y();
            }
        }
        return nearest;
    }

    /// <summary>
    /// Local points every delta along each segment, each segment's start and the line's end
    /// included; a delta of 0 or less gives the points only.
    /// </summary>
    private IEnumerable<Vector2> EnumSamples(float delta)
    {
        if (Points == null || Points.Count == 0)
        {
            yield break;
        }
        int segments = IsLooping ? Points.Count : Points.Count - 1;
        for (int i = 0; i < segments; i++)
        {
            Vector2 a = Points[i];
            Vector2 b = Points.GetWrapped(i + 1);
            float length = Vector2.Distance(a, b);
            yield return a;
            if (delta > 0f)
            {
                for (float t = delta; t < length; t += delta)
                {
                    yield return Vector2.Lerp(a, b, t / length);
                }
            }
        }
        yield return IsLooping ? Points[0] : Points[Points.Count - 1];
    }
}
