/*
 * Draws a convex hull as a wireframe prism two units tall, shaded from green to blue and shifted
 * horizontally by a position.
 */
using System.Linq;
using TalGameCommon.Data.Core;
using UnityEngine;

public static class GizmoHelper
{
    public static void GizmosDrawConvexHull(Vector3 unityPos, Vec2[] collisionConvexHull)
    {
        var height = 2.0f;
        // Hull points map onto the XZ plane and are shifted by unityPos. Its y is dropped, so the
        // prism always spans world heights 0 to 2.
        var points = (from it in collisionConvexHull
                      select new Vector3(it.X, 0, it.Y) into it
                      select it + unityPos into it
                      select new Vector2(it.x, it.z)).ToList();
        for (var l = 0; l < points.Count; l++)
        {
            Gizmos.color = Color.Lerp(Color.green, Color.blue, UKMathHelper.MapIntoRange(l, 0, points.Count - 1, 0.0f, 1.0f));
            // draw bottom ring and top
            var a = points[l % points.Count];
            // The modulo wraps the last point back to the first, closing the ring.
            var b = points[(l + 1) % points.Count];
            Gizmos.DrawLine(new Vector3(a.x, 0, a.y), new Vector3(b.x, 0, b.y));
            Gizmos.DrawLine(new Vector3(a.x, height, a.y), new Vector3(b.x, height, b.y));

            Gizmos.DrawLine(new Vector3(a.x, 0, a.y), new Vector3(a.x, height, a.y));
            Gizmos.DrawLine(new Vector3(a.x, 0, a.y), new Vector3(b.x, height, b.y));
            Gizmos.DrawLine(new Vector3(a.x, height, a.y), new Vector3(b.x, 0, b.y));
        }
    }
}
