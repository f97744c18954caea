/*
 * Converts between alphamap cell indices and world positions for a terrain, and draws debug
 * gizmos. Both conversions treat the terrain's transform position as cell (0,0).
 */
using UnityEngine;

[RequireComponent(typeof(Terrain))]
public class TerrainDebug : MonoBehaviour
{
    public float Tmp;

    /// <summary>
    /// Both axes divide by alphamapWidth. With size.x 1000 and alphamapWidth 512, each cell is
    /// 1.953125 units, so x = 256 lands 500 units along x; y comes from the terrain position.
    /// </summary>
    public UnityEngine.Vector3 GetWorldPositionFromLocal(Terrain t, int x, int y)
    {
        float x2 = t.terrainData.size.x / t.terrainData.alphamapWidth;
        float z = t.terrainData.size.z / t.terrainData.alphamapWidth;
        return t.transform.position + new UnityEngine.Vector3(x * x2, 0f, y * z);
    }

    /// <summary>
    /// Takes worldPos relative to the terrain as a fraction of its size, ignoring height, and
    /// floors it into cell indices. An offset of 500 on size 1000 with width 512 gives 256; points
    /// before the start or at or past the far edge throw.
    /// </summary>
    public UKTuple<int, int> GetLocalPositionFromWorld(Terrain t, UnityEngine.Vector3 worldPos)
    {
        var terrainData = t.terrainData;
        UnityEngine.Vector3 v = worldPos - t.transform.position;
        UnityEngine.Vector3 vector = new UnityEngine.Vector3(v.x / terrainData.size.x, 0f, v.z / terrainData.size.z);
        int num = Mathf.FloorToInt(terrainData.alphamapWidth * vector.x);
        int num2 = Mathf.FloorToInt(terrainData.alphamapHeight * vector.z);
        if (num < 0 || num >= terrainData.alphamapWidth || num2 < 0 || num2 >= terrainData.alphamapHeight)
        {
            throw new UnityException("out of terrain area");
        }
        return new UKTuple<int, int>(num, num2);
    }

    /// <summary>
    /// Draws two 10-unit magenta rays from a fixed point, then a red wire box over the terrain
    /// volume, centered at position + size / 2.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        UnityEngine.Vector3 position = new UnityEngine.Vector3(-3.054657f, 0f, -54.90905f);
        UnityEngine.Vector3 v = UnityEngine.Vector3.forward * 10f;
        Gizmos.color = Color.magenta;
        Gizmos.DrawRay(position, v);
        Gizmos.DrawRay(position, UnityEngine.Vector3.right * 10f);

        var size = GetComponent<Terrain>().terrainData.size;
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position + size / 2, size);
    }
}
