/*
 * On each "ev.levelUpAnybody" message, spawns the lvlUpAsset effect at the world origin with Bool
 * true and the levelled entity's id, ignoring amount and info.
 */
using TalGameCommon.Utils;
using UnityEngine;

public class VfxBindings : MonoBehaviour
{
    public string lvlUpAsset = "";
    
    void Start()
    {
        UKMessenger.AddListener<int, float, TalGameCommon.Data.LevelUpInfo>("ev.levelUpAnybody", gameObject, ((entityId, amount, info) =>
        {
            VfxManager.Instance.SpawnFromParameter(Vector3.zero, lvlUpAsset,
                new VfxManager.EffectParameter {Bool = true, EntityId = entityId});
        }));
    }
}
