using UnityEngine;

/*
 * Stores what equipment the PC or NPC is carrying at any given time.
 */
public class EquipmentState : MonoBehaviour
{
    public string Weapon;
    public string Armor;

    /// <summary>
    /// An empty string counts as no weapon.
    /// </summary>
    public bool IsCarryingAWeapon
    {
        get
        {
            return !string.IsNullOrEmpty(Weapon);
        }
    }
}
