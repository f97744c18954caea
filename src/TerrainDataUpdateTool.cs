/*
 * Holds a source and a destination TerrainData reference; no logic.
 */
using UnityEngine;

public class TerrainDataUpdateTool : MonoBehaviour
{
    public TerrainData SrcTerrainData;
    public TerrainData DstTerrainData;
}
