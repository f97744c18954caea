/*
 * Each frame, shows or hides two lists of objects depending on whether the local player's body is
 * a spectator. With no local player or no body, isSpectator is false, so ObjectsToDisable stay
 * active and ObjectsToEnable stay hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableInSpectatorMode : MonoBehaviour
{
    public List<GameObject> ObjectsToDisable;

    public List<GameObject> ObjectsToEnable;

    /// <summary>
    /// Runs Update once so the correct visibility holds before the first frame.
    /// </summary>
    void Start()
    {
        Update();
    }

    void Update()
    {
        var isSpectator = UKUnitySingletonManuallyCreated<LocalControlled>.Instance != null && UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBodyState() != null && UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBodyState().IsSpectator;

        if(ObjectsToDisable != null)
        {
            for(var i = 0; i < ObjectsToDisable.Count; i++)
            {
                var it = ObjectsToDisable[i];

                // SetActive is called only when the state differs, so unchanged objects are left
                // alone.
                if(it.activeSelf != !isSpectator)
                {
                    it.SetActive(!isSpectator);
                }
            }
        }

        if(ObjectsToEnable != null)
        {
            for (var i = 0; i < ObjectsToEnable.Count; i++)
            {
                var it = ObjectsToEnable[i];

                if (it.activeSelf != isSpectator)
                {
                    it.SetActive(isSpectator);
                }
            }
        }
    }
}
