/*
 * Every Timeout seconds, replaces the sibling BodyState's weapon and armor with newly built
 * entries. Their names are picked at random from the SkinnedMeshFactory singleton's weapon and
 * armor lists, and this repeats for as long as the component lives.
 */
using System.Collections;
using TalGameCommon.Data;
using UnityEngine;

[RequireComponent(typeof(BodyState))]
public class BodyStateRandomEquipment : MonoBehaviour
{
    public float Timeout = 1f;
    
    // Use this for initialization
    private IEnumerator Start()
    {
        var bodyState = GetComponent<BodyState>();
        while (true)
        {
            // Waiting at the top of the loop means the first swap happens only after one Timeout
            // has passed.
            yield return new WaitForSeconds(Timeout);
            var armorDb = UKUnitySingletonManuallyCreated<SkinnedMeshFactory>.Instance.Armors;
            var weaponDb = UKUnitySingletonManuallyCreated<SkinnedMeshFactory>.Instance.Weapons;
            bodyState.Weapon = new Weapon {Name = UKRandomHelper.PickRandom(weaponDb.Weapons).Name};
            bodyState.Armor = new Armor {Name = UKRandomHelper.PickRandom(armorDb.Armors).Name};
        }
    }
}
