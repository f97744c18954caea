/*
 * Stores an integer id for each point of a square grid laid over a terrain area whose corner is
 * this object's position. Setup must run first to size the grid. SetId and GetId then turn world
 * X/Z coordinates into grid indices; SetId ignores points that fall outside the grid, while GetId
 * throws for them.
 */
using UnityEngine;

public class TerrainCollision : UKMonoBehaviour
{
    int[,] ids;
    int gridSize;
    Vector3 terrainDataSize;
    int gridArrayLength;

    public void Setup(int gridSize, float worldSizeX, float worldSizeZ, float worldHeight)
    {
        this.gridSize = gridSize;
        this.terrainDataSize = new Vector3(worldSizeX, worldHeight, worldSizeZ);
        this.gridArrayLength = (gridSize + 1) * (gridSize + 1);
        // One entry per grid point on each axis, so gridSize 4 gives a 5x5 array with indices 0 to
        // 4.
        this.ids = new int[gridSize + 1, gridSize + 1];
    }

    bool IsOutOfBounds(int x, int z)
    {
        return x < 0 || z < 0 || x >= gridSize + 1 || z >= gridSize + 1;
    }
    /// <summary>
    /// The int cast truncates toward zero, so a mapped value of 1.7 picks index 1 and -0.5 gives 0.
    /// </summary>
    void MapToGrid(float worldX, float worldZ, Vector3 root, out int x, out int z)
    {
        x = (int) UKMathHelper.MapIntoRange(worldX, root.x, root.x + terrainDataSize.x, 0f, gridSize);
        z = (int) UKMathHelper.MapIntoRange(worldZ, root.z, root.z + terrainDataSize.z, 0f, gridSize);
    }
    public void SetId(float worldX, float worldZ, int id)
    {
        Vector3 root = CachedTransform.position;
        int x, z;
        MapToGrid(worldX, worldZ, root, out x, out z);
        if (IsOutOfBounds(x, z)) return;
        // The array is indexed row by Z, then column by X.
        ids[z, x] = id;
    }
    public int GetId(float worldX, float worldZ)
    {
        Vector3 root = CachedTransform.position;
        int x, z;
        MapToGrid(worldX, worldZ, root, out x, out z);
        if (IsOutOfBounds(x, z)) throw new System.Exception("OutOfZoneBounds");
        return ids[z, x];
    }
}
