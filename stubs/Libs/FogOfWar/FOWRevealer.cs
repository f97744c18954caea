// Stand-in for the fog-of-war package's FOWRevealer (global namespace): the values the client sets on
// it. Nothing is drawn, so the revealer only holds its view.
using UnityEngine;

public class FOWRevealer : MonoBehaviour
{
    /// <summary>
    /// Width of the revealed cone, in degrees (360 reveals all around).
    /// </summary>
    public float fovAngle = 360f;

    /// <summary>
    /// Direction the cone points to, in degrees in the XZ plane from +X toward +Z.
    /// </summary>
    public float viewAngle;
}
