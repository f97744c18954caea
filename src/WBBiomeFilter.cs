/*
 * Holds a biome value and an AnyBiome flag; no logic.
 */
using UnityEngine;
using TalGameCommon.Data.Map;

public class WBBiomeFilter : MonoBehaviour
{
    public bool AnyBiome;
    public Zone.BiomeType Biome;

}
