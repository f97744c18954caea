/*
 * Each frame, picks the nearest EntityInfo within reach of this object, where reach is the larger
 * of MinRadius and the entity's Radius. It keeps two results: the nearest of all and the nearest
 * that passes the inclusion filter. Both are cleared every frame, so they stay null when nothing
 * is in reach.
 */
using UnityEngine;

public class RaycastToEntity : UKUnitySingletonManuallyCreated<RaycastToEntity>
{
    public float MinRadius = 2;

    public EntityInfo CurrentEntityInfo;

    public EntityInfo UnfilteredNearestEntityInfo;

    public bool IsLocalPlayerIncluded = false;

    public bool IsNothingInteractionIncluded = false;

    private bool IsEntityInfoIncluded(GameObject localPlayerGo, EntityInfo ei)
    {
        // Entities whose interaction is NOTHING are excluded unless IsNothingInteractionIncluded
        // is set; the check is skipped when no InteractionManager exists.
        if (!this.IsNothingInteractionIncluded
            && InteractionManager.Instance != null
            && InteractionManager.Instance.GetInteraction(ei.EntityId) == TalGameCommon.Data.InteractionType.NOTHING)
        {
            return false;
        }
        if (!this.IsLocalPlayerIncluded && localPlayerGo == ei.gameObject)
        {
            return false;
        }
        return true;
    }

    private void Update()
    {
        this.CurrentEntityInfo = null;
        this.UnfilteredNearestEntityInfo = null;
        GameObject localPlayerGo = null;
        // Without a local body state localPlayerGo stays null, so the local player filter excludes
        // nothing.
        if (LocalControlled.Instance != null && LocalControlled.Instance.GetBodyState() != null)
        {
            localPlayerGo = LocalControlled.Instance.GetBodyState().gameObject;
        }
        float minDistance = float.MaxValue;
        float minDistanceIncluded = float.MaxValue;
        foreach (EntityInfo ei in EntityInfo.Instances)
        {
            float dist = Vector3.Distance(transform.position, ei.transform.position);
            // With MinRadius 2, an entity of radius 0.5 at distance 1.8 counts, as does one of
            // radius 4 at distance 3.5.
            if (dist <= Mathf.Max(this.MinRadius, ei.Radius))
            {
                // Strict comparison keeps the first entity found when distances tie.
                if (dist < minDistance)
                {
                    minDistance = dist;
                    this.UnfilteredNearestEntityInfo = ei;
                }
                if (this.IsEntityInfoIncluded(localPlayerGo, ei) && dist < minDistanceIncluded)
                {
                    minDistanceIncluded = dist;
                    this.CurrentEntityInfo = ei;
                }
            }
        }
    }
}
