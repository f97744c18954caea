using UnityEngine;

/// <summary>
/// Sits on a mesh baked by SkinnedMeshFactory and remembers the weapon objects attached to it, so
/// animation can hide and show them (AnimationOverrideController).
/// </summary>
public class CharacterMeshObjectSetup : MonoBehaviour
{
    public GameObject WeaponMain;
    public GameObject WeaponSlotMain;
    public GameObject WeaponOff;
    public GameObject WeaponSlotOff;

    /// <summary>
    /// Forgets all weapon objects, for a mesh baked without equipment.
    /// </summary>
    public void Clear()
    {
        WeaponMain = null;
        WeaponSlotMain = null;
        WeaponOff = null;
        WeaponSlotOff = null;
    }
}
