/*
 * Repeatedly spawns one test body per Spawns entry through the BodyManager singleton, every body
 * sharing one randomly picked weapon and armor name. The dead flag alternates from one spawn point
 * to the next. Every Timeout seconds the previous batch is despawned by its recorded ids before
 * the next batch is built with a fresh weapon and armor pick.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using TalGameCommon.Data;
using UnityEngine;

public class BodyTester : MonoBehaviour
{
    public List<GameObject> Spawns;
    public float Timeout;

    /// <summary>
    /// Ids of the last spawned batch, kept only so the next pass can despawn them; the list is
    /// cleared right after despawning.
    /// </summary>
    private List<int> spawnedIds = new List<int>();

    private IEnumerator Start()
    {
        var weapons = UKUnitySingletonManuallyCreated<SkinnedMeshFactory>.Instance.Weapons.Weapons.Select(it => it.Name).ToList();
        var armors = UKUnitySingletonManuallyCreated<SkinnedMeshFactory>.Instance.Armors.Armors.Select(it => it.Name).ToList();
        var bm = UKUnitySingletonManuallyCreated<BodyManager>.Instance;
        
        while (true)
        {
            var weapon = UKRandomHelper.PickRandom(weapons);
            var armor = UKRandomHelper.PickRandom(armors);
            
            var isDead = false;

            foreach (var spawnedId in spawnedIds)
            {
                bm.DespawnBody(spawnedId);
            }
            spawnedIds.Clear();

            foreach (var s in Spawns)
            {
                // The id is Random.value (0 to 1) times 10000, rounded, so it falls between 0 and
                // 10000.
                var body = new Body
                {
                    Id = Mathf.RoundToInt(UnityEngine.Random.value * 10000), 
                    Position = InGameUnits.UnityToInGame(s.transform.position), 
                    LookAt = InGameUnits.UnityToInGame(new Vector3(0, 0, -10)), 
                    IsDead = isDead,
                    Armor = new Armor { Name = armor },
                    Weapon = new Weapon { Name = weapon },
                    SkillBelt = new SkillBelt
                    {
                        Skills = new List<SkillCastStatus>()
                    }
                };
                spawnedIds.Add(body.Id);
                bm.SpawnBody(body);
                // Looks the body up by the id just spawned and puts its GameObject exactly at the
                // spawn object's Unity position.
                bm.FindByEntityId(body.Id).GameObject.transform.position = s.transform.position;

                // The first spawn point gets a living body, the second a dead one, the third a
                // living one, and so on.
                isDead = !isDead;
            }
            yield return new WaitForSeconds(Timeout);
        }
    }
}
