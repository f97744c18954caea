/*
 * Drives one visual link between two bodies. The ids come from EffectLinkMananger, and this
 * component resolves them through BodyManager into the From and To transforms of
 * LinkBetweenTransforms. Once both ends are bound, it checks every frame that both bodies still
 * list this link id. If not, it tells the manager and returns itself to the object recycler.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(LinkBetweenTransforms))]
public class EffectLink : MonoBehaviour
{
    // id of the link
    public int LinkId;
    
    // body id of the FROM
    public int FromId;

    // body id of the TO
    public int ToId;

    public string Asset;

    [HideInInspector] public EffectLinkMananger EffectLinkMananger;

    /// <summary>
    /// Each flag stays true once its end is bound, so a lookup is not repeated after that end has
    /// been found.
    /// </summary>
    private bool isToReady;
    private bool isFromReady;

    private LinkBetweenTransforms link;
    
    void Awake()
    {
        link = GetComponent<LinkBetweenTransforms>();
    }

    /// <summary>
    /// Clears every id, the asset name, both transforms and the manager back to their unset state.
    /// </summary>
    private void OnRestart()
    {
        this.LinkId = 0;
        this.FromId = 0;
        this.ToId = 0;
        this.Asset = null;
        this.link.From = null;
        this.link.To = null;
        this.isToReady = false;
        this.isFromReady = false;
        this.EffectLinkMananger = null;
    }

    void Update()
    {
        // Only positive ids are looked up, and an end whose body has not spawned yet is retried on
        // later frames.
        if (!isToReady && link.To == null && ToId > 0)
        {
            var to = UKUnitySingletonManuallyCreated<BodyManager>.Instance.FindByEntityId(ToId);

            if (to != null)
            {
                link.To = to.GameObject.transform;
                isToReady = true;
            }
        }

        if (!isFromReady && link.From == null && FromId > 0)
        {
            var from = UKUnitySingletonManuallyCreated<BodyManager>.Instance.FindByEntityId(FromId);

            if (from != null)
            {
                link.From = from.GameObject.transform;
                isFromReady = true;
            }
        }

        // also destroy when TO is gone

        if (isToReady && isFromReady)
        {
            // Example: the link has LinkId 7. It stays alive only while the From body's outgoing
            // list and the To body's incoming list both contain 7. Dropping it from either list
            // tears the link down.
            if (link == null || link.To == null || link.From == null || !HasBodyLink(LinkId, FromId, false) || !HasBodyLink(LinkId, ToId, true))
            {
                // destroy, something is wrong
                EffectLinkMananger.NotifyLinkDestroyed(LinkId);
                UKObjectRecycler.DepositObject(gameObject);
            }
        }
    }

    /// <summary>
    /// Returns false when the body is unknown or has no recent data, which counts as the link being
    /// gone.
    /// </summary>
    bool HasBodyLink(int linkId, int bodyId, bool isIncoming)
    {
        var bodyContainer = UKUnitySingletonManuallyCreated<BodyManager>.Instance.FindByEntityId(bodyId);
        if (bodyContainer != null && bodyContainer.MostRecentBodyData != null)
        {
            var body = bodyContainer.MostRecentBodyData;
            
            var list = isIncoming ? body.IncomingEntityIdLinks : body.OutgoingEntityIdLinks;

            return list != null && list.Contains(linkId);
        }

        return false;
    }
}
