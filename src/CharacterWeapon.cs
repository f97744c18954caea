using UnityEngine;

/// <summary>
/// Marks the root of a weapon prefab attached to a character (an AssetWeapon slot's asset); the
/// weapon's own Animator sits below it (AnimateWeaponOnEvent finds it by this marker).
/// </summary>
public class CharacterWeapon : MonoBehaviour
{
}
