using System;
using UnityEngine;

[Serializable]
public class AssetOther
{
	public string Name;
	public GameObject Asset;
	public float LevitateHeight;
	public float BendRotation;
}
public class AssetOtherDb : MonoBehaviour
{
	public AssetOther[] Others;

	/// <summary>
	/// Returns the first entry with this exact name and throws if there is none.
	/// </summary>
	public AssetOther FindByName (string name)
	{
		foreach (AssetOther a in Others)
		{
			if (a.Name == name) return a;
		}
		throw new TalGameException("Other not found: " + name);
	}
}
