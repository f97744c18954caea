/*
 * Registers each terrain tile in a static list with its grid x and y so tiles can find each other.
 * Tiles join the list in Awake and leave it in OnDestroy. On Start, each tile looks up its four
 * grid neighbors and passes them to Terrain.SetNeighbors.
 */
using System.Linq;
using UnityEngine;

public class TerrainPart : MonoBehaviour
{
    /// <summary>
    /// Shared by all tiles; destroyed tiles are removed, so GetByPos never returns them.
    /// </summary>
    public static System.Collections.Generic.List<TerrainPart> parts = new System.Collections.Generic.List<TerrainPart>();

    public int x;

    public int y;

    private UnityEngine.Terrain _terrain;

    private void Awake()
    {
        TerrainPart.parts.Add(this);
        this._terrain = base.GetComponent<UnityEngine.Terrain>();
    }

    private void OnDestroy()
    {
        TerrainPart.parts.Remove(this);
    }

    /// <summary>
    /// Runs after the Awake of every tile loaded together with this one, so they are all
    /// registered; a tile registered later is not linked into tiles that already started.
    /// </summary>
    private void Start()
    {
        this.Stitch();
    }

    /// <summary>
    /// Read by index together with blockedCellsY, which must have at least as many entries; both
    /// hold fractions scaled by the collider size.
    /// </summary>
    public System.Collections.Generic.List<float> blockedCellsX;
    public System.Collections.Generic.List<float> blockedCellsY;
    public UnityEngine.Vector2 blockedCellSize;

    private void OnDrawGizmosSelected()
    {
        if (blockedCellsX == null || blockedCellsY == null)
        {
            return;
        }

        var pos = transform.position;
        // Full size of the collider's world bounds, so a Collider must be present for the gizmo to
        // draw.
        var td = GetComponent<Collider>().bounds.extents * 2f;

        Gizmos.color = Color.red;
        for (int i = 0; i < blockedCellsX.Count; ++i)
        {
            float x = blockedCellsX[i];
            float y = blockedCellsY[i];

            Gizmos.DrawCube(pos + new Vector3(td.x * x + blockedCellSize.x / 2, td.y / 2, td.z * y + blockedCellSize.y / 2), new Vector3(blockedCellSize.x - 0.1f, td.y + 1, blockedCellSize.y - 0.1f));
        }
    }

    /// <summary>
    /// Returns the first registered tile at that grid position, or null when there is none, which
    /// SetNeighbors takes as no neighbor.
    /// </summary>
    public static UnityEngine.Terrain GetByPos(int x, int y)
    {
        TerrainPart terrainPart = TerrainPart.parts.FirstOrDefault((TerrainPart it) => it.x == x && it.y == y);
        if (terrainPart != null)
        {
            return terrainPart._terrain;
        }
        return null;
    }

    private void Stitch()
    {
        UnityEngine.Terrain left = TerrainPart.GetByPos(this.x - 1, this.y);
        UnityEngine.Terrain right = TerrainPart.GetByPos(this.x + 1, this.y);
        UnityEngine.Terrain bottom = TerrainPart.GetByPos(this.x, this.y - 1);
        UnityEngine.Terrain top = TerrainPart.GetByPos(this.x, this.y + 1);
        // Unity's argument order is left, top, right, bottom.
        this._terrain.SetNeighbors(left, top, right, bottom);
    }

    private void Update()
    {
    }
}
