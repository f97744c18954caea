using System;
using TalGameCommon.Data;
using UnityEngine;

[Serializable]
public class AssetWeapon
{
	/// <summary>
	/// What goes into one hand: the weapon prefab and where the hand's slot holds it.
	/// </summary>
	[Serializable]
	public class Slot
	{
		public GameObject Asset;
		public Vector3 LocalPosition;
		public Vector3 LocalEulerAngles;
		public Vector3 LocalScale = Vector3.one;
	}

	public string Name;
	public WeaponType Type;
	public bool IsFallback;
	public Slot Main;
	public Slot Off;
	/// <summary>
	/// Replaces the baked character's animations while this weapon is carried, if set.
	/// </summary>
	public AnimatorOverrideController AnimatorOverrideController;

	/// <summary>
	/// Whether the main (or the off) hand carries something of this weapon.
	/// </summary>
	public bool HasSlot(bool isMainSlot)
	{
		var slot = GetSlot(isMainSlot);
		return slot != null && slot.Asset != null;
	}

	public Slot GetSlot(bool isMainSlot)
	{
		return isMainSlot ? Main : Off;
	}
}

public class AssetWeaponDb : MonoBehaviour
{
	public AssetWeapon[] Weapons;

	/// <summary>
	/// Returns the first weapon with this exact name and throws if there is none.
	/// </summary>
	public AssetWeapon FindByName (string name)
	{
		foreach (AssetWeapon a in Weapons)
		{
			if (a.Name == name) return a;
		}
		throw new TalGameException("weapon not found: " + name);
	}
}
