using UnityEngine;

/// <summary>
/// Put on a pet prefab to give that pet its own movement settings; PetController uses Config in
/// place of its DefaultConfig while the pet is active.
/// </summary>
public class PetConfigOverride : MonoBehaviour
{
	public PetController.PetConfig Config;
}
