using UnityEngine;

public static class InGameUnits {
    #region Vector conversion
    /// <summary>
    /// Converts a server side position to Unity coords
    /// </summary>
    public static Vector3 InGameToUnity(Vector2 v, float missing = 0) {
        // Unity's XZ ground plane maps to in-game XY, and the height is filled from missing.
        return new Vector3(v.x, missing, v.y);
    }

	/// <summary>
	/// Converts a server side position to Unity coords
	/// </summary>
	public static Vector3 InGameToUnity(this TalGameCommon.Data.Core.Vec2 v, float missing = 0) {
        return new Vector3(v.X, missing, v.Y);
    }

    /// <summary>
    /// Converts a Unity position to the server interface position
    /// </summary>
    public static TalGameCommon.Data.Core.Vec2 UnityToInGame(this Vector3 v) {
        return new TalGameCommon.Data.Core.Vec2(v.x, v.z);
    }
	#endregion

	#region Rect conversion
    public static Rect InGameToUnity(TalGameCommon.Data.Core.Rect2 r) {
        return new Rect(r.Left, r.Top, r.Width, r.Height);
    }

    public static TalGameCommon.Data.Core.Rect2 UnityToInGame(Rect r) {
        // Rect2 is built from min and max corners here, and converted back with Left, Top, Width
        // and Height in InGameToUnity.
        return new TalGameCommon.Data.Core.Rect2(r.xMin, r.yMin, r.xMax, r.yMax);
    }
	#endregion

	#region Color conversion
	public static Color InGameToUnity(TalGameCommon.Data.Core.Col4 c) {
        return new Color(c.R, c.G, c.B, c.A);
    }

    public static TalGameCommon.Data.Core.Col4 UnityToInGame(Color c) {
        return new TalGameCommon.Data.Core.Col4(c.r, c.g, c.b, c.a);
    }
	#endregion
}
