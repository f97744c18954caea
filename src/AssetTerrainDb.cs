using UnityEngine;

/// <summary>
/// The ground types (terrains) of the map: looked up by ground id, by texture or by texture name.
/// </summary>
public class AssetTerrainDb : MonoBehaviour
{
    public AssetTerrain[] Terrains;

    /// <summary>
    /// Returns the first terrain with this ground id; throws when none matches.
    /// </summary>
    public AssetTerrain FindByGroundId(int groundId)
    {
        foreach (var t in Terrains)
        {
            if (t.GroundId == groundId) return t;
        }
        throw new TalGameException("Terrain not found: ground id " + groundId);
    }

    /// <summary>
    /// Returns the first terrain whose texture has this name; throws when none matches.
    /// </summary>
    public AssetTerrain FindByName(string name)
    {
        foreach (var t in Terrains)
        {
            if (t.Tex != null && t.Tex.name == name) return t;
        }
        throw new TalGameException("Terrain not found: " + name);
    }

    /// <summary>
    /// Returns the first terrain with this texture; throws when none matches.
    /// </summary>
    public AssetTerrain FindByTex(Texture2D tex)
    {
        foreach (var t in Terrains)
        {
            if (t.Tex == tex) return t;
        }
        throw new TalGameException("Terrain not found: " + (tex != null ? tex.name : "null"));
    }
}
