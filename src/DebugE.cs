using UnityEngine;

/// <summary>
/// Wire shapes for the scene view drawn with Debug.DrawLine, so they stay visible for a given
/// number of seconds like other debug lines (Gizmos only draw during OnDrawGizmos).
/// </summary>
public static class DebugE
{
    /// <summary>
    /// Three circles of the sphere, one around each local axis.
    /// </summary>
    public static void DrawWireSphere(Vector3 center, Quaternion rotation, float radius, Color color, float duration)
    {
        const int segments = 16;
        for (int axis = 0; axis < 3; axis++)
        {
            Vector3 previous = center + rotation * CirclePoint(axis, 0f, radius);
            for (int i = 1; i <= segments; i++)
            {
                Vector3 next = center + rotation * CirclePoint(axis, i * 2f * Mathf.PI / segments, radius);
                Debug.DrawLine(previous, next, color, duration);
                previous = next;
            }
        }
    }

    /// <summary>
    /// The twelve edges of the box.
    /// </summary>
    public static void DrawWireCube(Vector3 center, Quaternion rotation, Vector3 size, Color color, float duration)
    {
        Vector3 h = size / 2f;
        Vector3[] corners = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            var local = new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
            corners[i] = center + rotation * local;
        }
        for (int i = 0; i < 8; i++)
        {
            // Each corner connects to the corners that differ from it in one axis.
            for (int bit = 1; bit < 8; bit <<= 1)
            {
                if ((i & bit) == 0)
                {
                    Debug.DrawLine(corners[i], corners[i | bit], color, duration);
                }
            }
        }
    }

    private static Vector3 CirclePoint(int axis, float angle, float radius)
    {
        float c = Mathf.Cos(angle) * radius;
        float s = Mathf.Sin(angle) * radius;
        switch (axis)
        {
            case 0:
                return new Vector3(0f, c, s);
            case 1:
                return new Vector3(c, 0f, s);
            default:
                return new Vector3(c, s, 0f);
        }
    }
}
