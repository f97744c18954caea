using System;
using static TalGameCommon.Data.Map.Zone;
using UnityEngine;

[Serializable]
public class AssetBiome
{
	/// <summary>
	/// Per-biome visual settings; which one applies is looked up by biome type or by name.
	/// </summary>
	[Serializable]
	public class CharacterSettingsType
	{
		public Color GroundReflectionColor = Color.yellow;
		public Color SkyColor = Color.cyan;
	}
	[Serializable]
	public class FOWSettingsType
	{
		public Color UnexploredColor;
		public Color ExploredColor;
		public float ExploredAlpha;
		public float ExploredDesaturate;
		public Texture2D Tex0;
		public Texture2D Tex1;
	}
	[Serializable]
	public class AssetSettingsType
	{
		public float Strength;
		public float Contrast;
		public float AssetContrast;
		public float AssetSaturation;
		public Color Color;
		public Color Color2;
		public float Cutoff;
	}
	[Serializable]
	public class FootstepSettingsType
	{
		public Color Color;
	}

	public string Name;
	public BiomeType Type;
	public CharacterSettingsType CharacterSettings;
	public FOWSettingsType FOWSettings;
	public AssetSettingsType AssetSettings;
	public FootstepSettingsType FootstepSettings;
	public string AudioEnterTriggerReceiver;
}
public class AssetBiomeDb : MonoBehaviour
{
    public AssetBiome[] Biomes;

    /// <summary>
    /// Returns the first biome of this type; throws when no biome matches.
    /// </summary>
    public AssetBiome FindByType(BiomeType Biome)
    {
        foreach (var a in Biomes)
        {
            if (a.Type == Biome) return a;
        }
        throw new TalGameException("Biome not found: " + Biome);
    }
    /// <summary>
    /// Matches the name exactly; throws when no biome matches.
    /// </summary>
    public AssetBiome FindByName(string name)
    {
        foreach (var a in Biomes)
        {
            if (a.Name == name) return a;
        }
        throw new TalGameException("Biome not found: " + name);
    }
}
