using UnityEngine;

/// <summary>
/// Colours for showing ids, e.g. ground or visibility group ids in gizmos.
/// </summary>
public static class UKColor
{
    /// <summary>
    /// The same colour for the same id, clearly different hues for different ids.
    /// </summary>
    public static Color ById(int id)
    {
        return UKDebug.GetColor(id);
    }
}
