/*
 * Shows the respect this character has received in a history table. On Start it requests the
 * newest HistoryLength entries, from the server through InGameState or, with IsTest, from fixed
 * sample data. It hands the list to ContainerRespect when one is assigned.
 */
using System.Collections.Generic;

using Promises;

using UnityEngine;
using UnityEngine.UI;

using TalGame.Common;
using PrilaRia;
using TalGameCommon.Data;

// we have to import ExitGame as a Package in unity
using ExitGames.Client.Photon;
using TMPro;

public class UnityUIRespectEarned : MonoBehaviour
{
	[Tooltip("Container for Respect donations")]
	public UnityUIRespectDonationList ContainerRespect;

	/// <summary>
	/// How many earned Donations to display
	/// </summary>
	public int HistoryLength = 20;
	public bool IsTest = false;

	/// <summary>
	/// Fetches received respect, newest first, from index start up to limit. In test mode the five
	/// sample entries come back regardless of start and limit, and only a failed request rejects.
	/// </summary>
	private Promise<List<RespectHistoryEntry>> PromQueryRespectHistoryOrderByNewestFirst(int start, int limit)
	{
		Deferred<List<RespectHistoryEntry>> defer = new Deferred<List<RespectHistoryEntry>>();
		if (IsTest)
		{
			List<RespectHistoryEntry> points = new List<RespectHistoryEntry>();
			points.Add(new RespectHistoryEntry
			{
				Name = "1.",
				IsPlayer = true,
				Points = 123,
				UnixTimestamp = 1449596956
			});
			points.Add(new RespectHistoryEntry
			{
				Name = "2.",
				IsPlayer = true,
				Points = 333,
				UnixTimestamp = 1449496956
			});
			points.Add(new RespectHistoryEntry
			{
				Name = "3.",
				IsPlayer = false,
				Points = 1,
				UnixTimestamp = 1439596956
			});
			points.Add(new RespectHistoryEntry
			{
				Name = "4.",
				IsPlayer = false,
				Points = 1,
				UnixTimestamp = 1429596956
			});
			points.Add(new RespectHistoryEntry
			{
				Name = "5.",
				IsPlayer = false,
				Points = 1,
				UnixTimestamp = 1419596956
			});

			defer.Resolve(points);
		}
		else
		{
			InGameState.Instance.DeferredSendRespectQueryCharacterHistoryReceived(Game.Instance, start, limit)
			.Done(r => defer.Resolve(r.Payload<List<RespectHistoryEntry>>()))
			.Fail(() => defer.Reject());
		}

		return defer;
	}

	private void Start()
	{
		RefreshAll();
	}

	#region Container

	public void RefreshAll()
	{
		RefreshHistory();
	}

	#endregion


	#region History

	public void RefreshHistory()
	{
		PromQueryRespectHistoryOrderByNewestFirst(0, HistoryLength).Done(l =>
		{
			// Without an assigned container the fetched list is discarded.
			if (ContainerRespect != null)
				ContainerRespect.List.set = l;
		});
	}

	#endregion
}
