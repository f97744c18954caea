using System;
using UnityEngine;

[Serializable]
public class AssetTerrain
{
	public Texture2D Tex;
	public int GroundId;
	public string AudioSfxName;
	public bool IsShadowVisible;
	public string AudioSfxNameRoad;
	public string AudioSfxNameGrass;

	/// <summary>
	/// Both factors default to 1, the neutral value for a multiplier.
	/// </summary>
	public float SplatWeightFactor = 1.0f;
	public float MovementSpeedModifier = 1.0f;
}
