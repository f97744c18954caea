/*
 * Turns off every collider found by EnumComponentsDeep while the BodyState reports death, and
 * turns them back on after revival, touching colliders only when that state changes.
 */
using UnityEngine;

[RequireComponent(typeof(BodyState))]
public class DisableCollidersOnDead : MonoBehaviour
{
    BodyState bs;

    /// <summary>
    /// Starts as true, so nothing is toggled while the body stays alive.
    /// </summary>
    bool currentColliderState = true;

    void Awake()
    {
        bs = GetComponent<BodyState>();
    }

    void Update()
    {
        var shouldBeEnabled = !bs.IsDead;

        if (shouldBeEnabled != currentColliderState)
        {
            SetColliderEnabled(shouldBeEnabled);
        }
    }

    void SetColliderEnabled(bool enabled)
    {
        currentColliderState = enabled;

        foreach (var collider in gameObject.EnumComponentsDeep<Collider>())
        {
            collider.enabled = enabled;
        }
    }
}
