/*
 * Asks the server for the clan's judgement history and shows only entries that are not in the
 * future. The raw operation reply is wrapped in a typed promise, and a failed request rejects it
 * so the table is left untouched. The list loads once at Start and again when RefreshAll or
 * RefreshHistory is called.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Promises;
using PrilaRia;
using TalGameCommon.Data;
using TalGameCommon.Utils;
using UnityEngine;
using System.Linq;

public class UnityUIClanDefenseHistory : MonoBehaviour
{
    private Promise<List<ClanJudgementHistoryEntry>> PromQueryClanJudgementHistory()
    {
        Deferred<List<ClanJudgementHistoryEntry>> deferred = new Deferred<List<ClanJudgementHistoryEntry>>();
        InGameState.Instance.DeferredSendQueryClanJudgementHistory(UKUnitySingletonManuallyCreated<Game>.Instance).Done(delegate(OperationResponse r)
        {
            deferred.Resolve(r.Payload<List<ClanJudgementHistoryEntry>>());
        }).Fail(delegate
        {
            deferred.Reject();
        });
        return deferred;
    }

    private void Start()
    {
        this.RefreshAll();
    }

    public void RefreshAll()
    {
        this.RefreshHistory();
    }

    public void RefreshHistory()
    {
        // Nothing is shown if the request fails or ContainerRespect is unassigned.
        this.PromQueryClanJudgementHistory().Done(delegate(List<ClanJudgementHistoryEntry> l)
        {
            if (this.ContainerRespect != null)
            {
                this.ContainerRespect.List.Set = (from it in l
                where !it.IsInFuture
                select it).ToList<ClanJudgementHistoryEntry>();
            }
        });
    }

    public UnityUIClanDefenseList ContainerRespect;

    public int HistoryLength = 20;
}
