/*
 * Caches per-entity interaction types received from the server in entityIdMap, keyed by entity id.
 * GetInteraction returns the cached value, None until a reply arrives, and sends a new request
 * whenever the last one is older than RequestTimeout; a never-requested entry has LastRequestTime
 * 0, so the first call requests at once. ReceiveInternationInfo stores replies, and the Start
 * coroutine re-triggers entries not updated for AutomaticReRequestTimeout seconds.
 */
using System.Collections;
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data;
using UnityEngine;

/**
 * Fetches entities' interaction types from server.
 *
 * The result is cached. It is requested again when asked for after the request timeout,
 * and automatically when it has not been updated for a longer time.
 */
public class InteractionManager : UKUnitySingletonManuallyCreated<InteractionManager>
{
	/**
	 * Time the request has to be failed, until a re-request is possible.
	 */
	public float RequestTimeout = 0.2f;
	/// <summary>
	/// Seconds without a reply after which the background loop asks again.
	/// </summary>
	public float AutomaticReRequestTimeout = 10;

	public InteractionType GetInteraction(int entityId)
	{
		this.TriggerUpdate(entityId);

		if(this.entityIdMap.ContainsKey(entityId))
		{
			return this.entityIdMap[entityId].Interaction;
		}
		else
		{
			return InteractionType.None;
		}
	}

	void TriggerUpdate(int entityId)
	{
		this.EnsureEntry(entityId);

		// Example: with RequestTimeout 0.2, asking for an entity every frame sends a request about
		// every 0.2 s, whether or not replies arrive.
		if(this.entityIdMap[entityId].TimePassedSinceReRequest > this.RequestTimeout)
		{
			this.SendRequestInteractionInfo(entityId);
		}
	}

	void EnsureEntry(int entityId)
	{
		if(!this.entityIdMap.ContainsKey(entityId))
		{
			this.entityIdMap[entityId] = new InteractionInfo()
			{
				EntityId = entityId,
				LastUpdateTime = 0,
				LastRequestTime = 0,
				Interaction = InteractionType.None
			};
		}
	}

	public void ReceiveInternationInfo(int entityId, InteractionType interaction)
	{
		this.EnsureEntry(entityId);

		InteractionInfo info = this.entityIdMap[entityId];
		info.LastUpdateTime = Time.realtimeSinceStartup;
		info.Interaction = interaction;
		// InteractionInfo is a struct, so the modified copy must be written back into the map; the
		// same holds in SendRequestInteractionInfo.
		this.entityIdMap[entityId] = info;
	}

	/**
	 * Request updated information from server.
	 */
	void SendRequestInteractionInfo(int entityId)
	{
		this.EnsureEntry(entityId);

		InteractionInfo info = this.entityIdMap[entityId];
		info.LastRequestTime = Time.realtimeSinceStartup;
		this.entityIdMap[entityId] = info;

		InGameState.Instance.SendRequestInteractionInfo(UKUnitySingletonManuallyCreated<Game>.Instance, entityId);
	}

	struct InteractionInfo
	{
		public int EntityId;
		public float LastUpdateTime;
		public float LastRequestTime;
		public InteractionType Interaction;

		public float TimePassedSinceUpdate { get { return Time.realtimeSinceStartup - this.LastUpdateTime; } }
		public float TimePassedSinceReRequest { get { return Time.realtimeSinceStartup - this.LastRequestTime; } }
	}


	Dictionary<int, InteractionInfo> entityIdMap = new Dictionary<int, InteractionInfo>();


	IEnumerator Start()
	{
		while(true)
		{
			foreach(KeyValuePair<int, InteractionInfo> kvp in this.entityIdMap)
			{
				InteractionInfo info = kvp.Value;

				if(info.TimePassedSinceUpdate > this.AutomaticReRequestTimeout)
				{
					this.TriggerUpdate(info.EntityId);
					// At most one stale entry is refreshed per 0.1 s pass, and enumeration stops
					// right after TriggerUpdate writes into the map.
					break;
				}
			}

			yield return new WaitForSeconds(0.1f);
		}
	}
}
