/*
 * Answers clan finder queries, for listing clans and reading or setting the player's own clan, and
 * hands each result back as a promise. When IsTesting is set and BuildInfo.IsDevOrElse() returns
 * true, every method resolves at once from static in-memory data. Otherwise it sends a request
 * through InGameState for the current Game and resolves from the response payload. The test data
 * in clanList and myClan is built lazily on the first test-mode call and kept, so later pages and
 * reads see the same data. In test mode ClanSetMy writes into the myClan object that ClanGetMy
 * creates.
 */
using TalGameCommon.Data;
using TalGameCommon.Data.Clan;
using PrilaRia;
using TalGame.Common;
using static TalGame.Common.Api.ApiFinderSync;
using Promises;
using ExitGames.Client.Photon;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ClanEntry = TalGame.Common.Api.ApiFinderSync.ClanEntry;

public static class DataServiceFinder
{
	/// <summary>
	/// Only has an effect when BuildInfo.IsDevOrElse() also returns true; both are checked on each
	/// call.
	/// </summary>
	public static bool IsTesting = false;

	/// <summary>
	/// Gets list of clans, as well as the total number of clans available
	/// </summary>
	/// <param name="offset">Number of clans to skip</param>
	/// <param name="limit">Maximum number of clans to return</param>
	/// <returns>List of clans</returns>
	public static Promise<ClanListResult> ClanGetListAndMaxEntries(int offset, int limit, bool showClosed)
	{
		if (IsTesting && BuildInfo.IsDevOrElse())
		{
			if (clanList == null)
			{
				clanList = new List<ClanEntry>();
				// Builds 1000 random clans with ClanId from 1 to 1000, only once, so paging
				// through the list stays consistent between calls.
				int max = 1000;
				for (int i = 0; i < max; i++)
				{
					clanList.Add(new ClanEntry
					{
						Name = string.Format("{0} (clan {1})", UnityUIHelper.RandomString(UnityEngine.Random.Range(3, 25), "abcdefghijklmnopqrstuvwxyz "), i),
						ClanId = i + 1,
						MainServerId = string.Format("Server {0}", UnityEngine.Random.Range(1, 99)),
						NumberOfActiveChars = UnityEngine.Random.Range(1, 99),
						Languages = string.Format("{0},{1},{2},{3},{4},{5}",
						                          UnityEngine.Random.Range(0f, 1f) >= 0.5f ? "en" : "",
						                          UnityEngine.Random.Range(0f, 1f) >= 0.5f ? "es" : "",
						                          UnityEngine.Random.Range(0f, 1f) >= 0.5f ? "ru" : "",
						                          UnityEngine.Random.Range(0f, 1f) >= 0.5f ? "pt" : "",
						                          UnityEngine.Random.Range(0f, 1f) >= 0.5f ? "fr" : "",
						                          UnityEngine.Random.Range(0f, 1f) >= 0.5f ? "de" : ""),
						PrimeTimeStart = UnityEngine.Random.Range(0, 12),
						PrimeTimeEnd = UnityEngine.Random.Range(13, 24),
						IsRecruiting = UnityEngine.Random.Range(0f, 1f) >= 0.5f,
						Homepage = string.Format("www.{0}.com", UnityUIHelper.RandomString(UnityEngine.Random.Range(3, 32), "abcdefghijklmnopqrstuvwxyz123456789-")),
						Forum = string.Format("forum.{0}.com", UnityUIHelper.RandomString(UnityEngine.Random.Range(3, 32), "abcdefghijklmnopqrstuvwxyz123456789-")),
						VoiceChat = string.Format("ts.{0}.com", UnityUIHelper.RandomString(UnityEngine.Random.Range(3, 32), "abcdefghijklmnopqrstuvwxyz123456789-")),
						About = UnityUIHelper.RandomString(UnityEngine.Random.Range(0, 256), "abcdefghijklmnopqrstuvwxyz        ")
					});
				}
			}
			Deferred<ClanListResult> d = new Deferred<ClanListResult>();
			// Pages with Skip and Take. For example, offset 990 and limit 20 give the last 10
			// clans, and an offset past the end gives an empty list, while Total is always 1000.
			d.Resolve(new ClanListResult
			          {
						List = clanList.Skip(offset).Take(limit).ToList(),
						Total = clanList.Count
			});
			return d;
		}
		else
		{
			Deferred<ClanListResult> d = new Deferred<ClanListResult>();
			// The Deferred resolves with the response's ClanListResult payload, or is rejected
			// with no value if the request fails.
			InGameState.Instance.DeferredSendFinderClanList(Game.Instance, offset, limit, showClosed)
				.Done(delegate(OperationResponse r)
				{
					ClanListResult result = r.Payload<ClanListResult>();
					d.Resolve(result);
				})
				.Fail(() => d.Reject());
			return d;
		}
	}

	/// <summary>
	/// Gets the clan we are in
	/// </summary>
	/// <returns>Clan finder info of our clan</returns>
	public static Promise<ClanFinderInfo> ClanGetMy()
	{
		if (IsTesting && BuildInfo.IsDevOrElse())
		{
			if (myClan == null)
			{
				// A fixed fake clan with id 5 and both flags set to true, created on first use.
				myClan = new ClanFinderInfo
				{
					IsAllowedToSet = true,
					IsDataAvailable = true,
					ClanEntry = new TalGame.Common.Api.ApiFinderSync.ClanEntry
					{
						Name = "my clan",
						ClanId = 5
					}
				};
			}
			Deferred<ClanFinderInfo> d = new Deferred<ClanFinderInfo>();
			d.Resolve(myClan);
			return d;
		}
		else
		{
			Deferred<ClanFinderInfo> d = new Deferred<ClanFinderInfo>();
			InGameState.Instance.DeferredSendFinderClanGet(Game.Instance)
				.Done(delegate(OperationResponse r)
				      {
					ClanFinderInfo result = r.Payload<ClanFinderInfo>();
					d.Resolve(result);
				})
				.Fail(() => d.Reject());
			return d;
		}
	}

	/// <summary>
	/// Sets the clan we are in
	/// </summary>
	/// <param name="data">Data to set</param>
	/// <returns>Empty promise</returns>
	public static Promise ClanSetMy(ClanEntry data)
	{
		if (IsTesting && BuildInfo.IsDevOrElse())
		{
			Deferred d = new Deferred();
			// Replaces the entry on the shared myClan, so the next test-mode ClanGetMy returns
			// this data.
			myClan.ClanEntry = data;
			d.Resolve();
			return d;
		}
		else
		{
			Deferred d = new Deferred();
			InGameState.Instance.DeferredSendFinderClanSet(Game.Instance, data)
				.Done(delegate(OperationResponse r)
				      {
					// The response payload is ignored; resolving only signals that the request
					// finished.
					d.Resolve();
				})
				.Fail(() => d.Reject());
			return d;
		}
	}

	/// <summary>
	/// Test-mode state shared by all calls. It stays null until the first test-mode call that
	/// builds it.
	/// </summary>
	private static List<ClanEntry> clanList;
	private static ClanFinderInfo myClan;
} // DataServiceFinder
