using System;
using TalGameCommon.Data;
using UnityEngine;

[Serializable]
public class AssetArmor
{
	public string Name;
	public GameObject Asset;
	public SkinnedMeshRenderer[] SkinnedMeshRenderers;
	public ArmorType Type;
	public bool IsFallback;
}
public class AssetArmorDb : MonoBehaviour
{
	public AssetArmor[] Armors;

	/// <summary>
	/// Returns the first armor with this exact name and throws if there is none.
	/// </summary>
	public AssetArmor FindByName (string name)
	{
		foreach (AssetArmor a in Armors)
		{
			if (a.Name == name) return a;
		}
		throw new TalGameException("armor not found: " + name);
	}
}
