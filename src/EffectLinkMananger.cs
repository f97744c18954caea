/*
 * Creates and tracks link effects from body data. On body spawn or a full body update, each
 * incoming or outgoing link id on the body is routed to one EffectLink per id. A new link is
 * pulled from the recycler using the named asset prefab or FallbackPrefab. Incoming links set the
 * link's To end and outgoing links set its From end, and the EffectLink removes its own map entry
 * through NotifyLinkDestroyed.
 */
using System.Collections.Generic;
using TalGameCommon;
using TalGameCommon.Data;
using UnityEngine;

public class EffectLinkMananger : MonoBehaviour
{
    /// <summary>
    /// Maps link id to its live effect, so the second body reporting the same id fills in the other
    /// end instead of spawning a duplicate.
    /// </summary>
    private Dictionary<int, EffectLink> linkMap = new Dictionary<int, EffectLink>();

    void Start()
    {
        UKMessenger.AddListener<int, BodyGameObjectContainer>("body.spawn", gameObject, (bodyId, container) =>
        {
            NotifyBodyChange(container.MostRecentBodyData);
        });

        UKMessenger.AddListener<Body>("ui.body.updateAll", gameObject, NotifyBodyChange);
    }

    /// <summary>
    /// Assumes each asset list is parallel to its id list: the asset at index i belongs to the link
    /// id at index i.
    /// </summary>
    private void NotifyBodyChange(Body body)
    {
        if (body.IncomingEntityIdLinks != null && body.IncomingEntityIdLinks.Count > 0)
        {
            for (int i = 0; i < body.IncomingEntityIdLinks.Count; i++)
            {
                var linkId = body.IncomingEntityIdLinks[i];
                var asset = body.IncomingEntityIdLinkAssets[i];
                NotiyLinkTo(linkId, body.Id, asset, true);
            }
        }
        if (body.OutgoingEntityIdLinks != null && body.OutgoingEntityIdLinks.Count > 0)
        {
            for (int i = 0; i < body.OutgoingEntityIdLinks.Count; i++)
            {
                var linkId = body.OutgoingEntityIdLinks[i];
                var asset = body.OutgoingEntityIdLinkAssets[i];
                NotiyLinkTo(linkId, body.Id, asset, false);
            }
        }
    }

    private void NotiyLinkTo(int linkId, int bodyId, string asset, bool isIncomming)
    {
        EffectLink effectLink = null;

        if (!linkMap.TryGetValue(linkId, out effectLink))
        {
            // The asset only picks the prefab when the link is first created, so a later report
            // with a different asset does not replace it.
            effectLink = UKObjectRecycler.Instance.GetObject(UKUnitySingletonManuallyCreated<InGamePrefabDb>.Instance.FindPrefabByNameCached(asset, FallbackPrefab)).GetComponent<EffectLink>();
            linkMap[linkId] = effectLink;
            effectLink.Asset = asset;
            effectLink.LinkId = linkId;
            effectLink.FromId = 0;
            effectLink.ToId = 0;
            effectLink.EffectLinkMananger = this;
        }

        if (isIncomming)
        {
            effectLink.ToId = bodyId;
        }
        else
        {
            effectLink.FromId = bodyId;
        }
    }

    public string FallbackPrefab = "FallbackLink";

    /// <summary>
    /// Called by EffectLink just before it recycles itself, so a later report of the same id
    /// creates a fresh effect.
    /// </summary>
    public void NotifyLinkDestroyed(int linkId)
    {
        linkMap.Remove(linkId);
    }
}
