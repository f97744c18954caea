/*
 * Loads the clan's respect history when the component starts and hands it to ContainerRespect's
 * list. The query wraps its source in a Deferred: a fixed five-item sample when IsTest is set,
 * otherwise a server request for entries start to start+limit. RefreshHistory therefore treats
 * both sources the same way. It always asks for the first HistoryLength entries.
 */
using Promises;
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data;
using UnityEngine;

public class UnityUIClanRespectEarned : MonoBehaviour {
	public int HistoryLength = 20;

	public UnityUIRespectDonationList ContainerRespect;

	public bool IsTest;
	private Promise<List<RespectHistoryEntry>> PromQueryRespectHistoryOrderByNewestFirst(int start, int limit) {
		Deferred<List<RespectHistoryEntry>> promResult = new Deferred<List<RespectHistoryEntry>>();
		if (IsTest)
		{
		    List<RespectHistoryEntry> dummy = new List<RespectHistoryEntry>();
		    dummy.Add(new RespectHistoryEntry {Name = "1.", IsPlayer = true, Points = 123, UnixTimestamp = 1449596956});
		    dummy.Add(new RespectHistoryEntry {Name = "2.", IsPlayer = true, Points = 333, UnixTimestamp = 1449496956});
		    dummy.Add(new RespectHistoryEntry {Name = "3.", IsPlayer = false, Points = 1, UnixTimestamp = 1439596956});
		    dummy.Add(new RespectHistoryEntry {Name = "4.", IsPlayer = false, Points = 1, UnixTimestamp = 1429596956});
		    dummy.Add(new RespectHistoryEntry {Name = "5.", IsPlayer = false, Points = 1, UnixTimestamp = 1419596956});
		    promResult.Resolve(dummy);
		}
        else
		{
            // When the request fails, the deferred is rejected. RefreshHistory attaches no Fail
            // handler, so the list keeps its previous contents.
            InGameState.Instance.DeferredSendRespectQueryClanHistoryReceived(UKUnitySingletonManuallyCreated<Game>.Instance, start, limit)
		        .Done((response) => promResult.Resolve(response.Payload<List<RespectHistoryEntry>>()))
		        .Fail(() => promResult.Reject());
		}
		return promResult;
	}

    void Start()
    {
        RefreshAll();
    }

    public void RefreshAll()
    {
        RefreshHistory();
    }

    public void RefreshHistory()
	{
		PromQueryRespectHistoryOrderByNewestFirst(0, HistoryLength).Done((l) => {
			// A missing container simply drops the result.
			if (ContainerRespect != null) {
				ContainerRespect.List.Set = l;
			}
		});
	}
}
