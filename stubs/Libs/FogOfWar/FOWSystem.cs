// Stand-in for the fog-of-war package's FOWSystem (global namespace): the members the client calls.
// Nothing is drawn, so there is no fog texture and no height grid to rebuild; the system covers a
// square of worldSize units centred on its transform, and maps world points into that square's
// texture space as the fog shader would.
using UnityEngine;

public class FOWSystem : MonoBehaviour
{
    /// <summary>
    /// The system of the loaded scene, or null.
    /// </summary>
    public static FOWSystem instance;

    /// <summary>
    /// Side length of the covered square, in world units.
    /// </summary>
    public int worldSize = 256;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Rebuilds the height grid from the scene's colliders; with no fog drawn there is none.
    /// </summary>
    public void UpdateGrid()
    {
    }

    /// <summary>
    /// Rebuilds the height grid inside the bounds; with no fog drawn there is none.
    /// </summary>
    public static void RebuildArea(Bounds bounds)
    {
    }

    /// <summary>
    /// The point relative to the covered square: x and z run from 0 at its low corner to 1 at its
    /// high corner, y is the height above the system scaled the same way.
    /// </summary>
    public Vector3 TransformPointToFOWTextureSpace(Vector3 worldPoint)
    {
        float size = worldSize;
        Vector3 origin = transform.position - new Vector3(size * 0.5f, 0f, size * 0.5f);
        return (worldPoint - origin) / size;
    }
}
