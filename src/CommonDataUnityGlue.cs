using TalGameCommon.Data.Core;
using UnityEngine;

/// <summary>
/// Conversions between the shared data types (TalGameCommon.Data.Core) and the engine's types.
/// Plain component copies; the mapping of the ground plane (game X/Y to Unity x/z) lives in
/// <see cref="InGameUnits"/>.
/// </summary>
public static class CommonDataUnityGlue
{
    /// <summary>
    /// (X, Y) as a Vector2.
    /// </summary>
    public static Vector2 ToVector2(this Vec2 v)
    {
        return new Vector2(v.X, v.Y);
    }

    /// <summary>
    /// (X, Y, 0) as a Vector3.
    /// </summary>
    public static Vector3 ToVector3(this Vec2 v)
    {
        return new Vector3(v.X, v.Y, 0f);
    }

    /// <summary>
    /// (X, Y, Z) as a Vector3, e.g. a rotation in Euler degrees or a scale.
    /// </summary>
    public static Vector3 ToVector3(this Vec3 v)
    {
        return new Vector3(v.X, v.Y, v.Z);
    }

    /// <summary>
    /// The colour as an engine Color.
    /// </summary>
    public static Color ToColor(this Col4 c)
    {
        return new Color(c.R, c.G, c.B, c.A);
    }
}
