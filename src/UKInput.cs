using UnityEngine;

/// <summary>
/// Reads player input in the shape game code wants it.
/// </summary>
public static class UKInput
{
    /// <summary>
    /// Movement on the ground plane from the "Horizontal" and "Vertical" axes without smoothing:
    /// x is right (+1) or left (-1), z forward (+1) or back (-1), y is always 0. Holding right and
    /// forward gives (1, 0, 1), not normalised.
    /// </summary>
    public static Vector3 GetMovementRaw()
    {
        return new Vector3(Input.GetAxisRaw("Horizontal"), 0f, Input.GetAxisRaw("Vertical"));
    }
}
