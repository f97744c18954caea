/*
 * Moves this object onto the local player's main body every frame, and onto NoPlayerPosition when
 * there is no manager or no body.
 */
using UnityEngine;

public class FollowLocalPlayerPosition : UKMonoBehaviour
{
    public Vector3 NoPlayerPosition;

    /// <summary>
    /// Runs in LateUpdate, so it reads the body position after that frame's Update movement.
    /// </summary>
    private void LateUpdate()
    {
        if (UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance != null)
        {
            var testBodyState = UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance.GetMainControlledBodyState();

            if (testBodyState != null)
            {
                CachedTransform.position = testBodyState.CachedTransform.position;
                return;
            }
        }

        CachedTransform.position = NoPlayerPosition;
    }
}
