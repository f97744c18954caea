/*
 * Tracks playtime and knockouts per cluster and character pair in a protobuf binary file. Entering
 * InGame loads the file, picks or adds the matching entry and starts a tracking coroutine; any
 * other state saves the file when a session was active. The coroutine waits for the local body,
 * announces the start with a tutorial flag, then adds elapsed time each minute.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Promises;
using ProtoBuf;
using PrilaRia;
using TalGameCommon.Data;
using UnityEngine;

public class SessionStats : MonoBehaviour
{
	private static readonly ILog log = LogManager.GetLogger(typeof(SessionStats));

	#region Serialization

	[ProtoContract]
	public class StatsContainer
	{
		/// <summary>
		/// OverwriteList makes deserializing replace the list rather than append to it.
		/// </summary>
		[ProtoMember(1, OverwriteList = true)]
		public List<Stats> Stats;
	}

	[ProtoContract]
	public class Stats
	{
		/// <summary>
		/// Member numbers identify fields in files already saved, so changing them breaks reading
		/// those files.
		/// </summary>
		[ProtoMember(1)]
		public int PlaytimeInSec;

		[ProtoMember(2)]
		public int Death;

		[ProtoMember(3)]
		public string ClusterId;

		[ProtoMember(4)]
		public string ClusterCharacterId;
	}

	#endregion



	public float InitialTrackSessionWaitTime = 5;
	private readonly string filename = "sessionstats";

	private Stats activeSessíon;
	private StatsContainer stats;

	private void Start()
	{
		UKMessenger.AddListener<GameState>("state.enter", gameObject, (gameState) =>
		{
			if (gameState == GameState.InGame)
			{
				this.StartSession(NewSession.Instance.ClusterId, NewSession.Instance.ClusterCharacterId);
			}
			else
			{
				this.StopSession();
			}
		});

		UKMessenger.AddListener("ko.self", gameObject, () =>
		{
			if (activeSessíon != null)
			{
				activeSessíon.Death++;
				log.InfoFormat("session stats ko {0}", activeSessíon.Death);
				UKMessenger.Broadcast("sessionstats.ko", activeSessíon.Death);
			}
		});
	}

	private void StartSession(string clusterId, string clusterCharacterId)
	{
		// Saves and stops any earlier session first, so only one tracking coroutine runs at a
		// time.
		this.StopSession();

		var storage = Storage.Instance;
		if (storage.Exists(filename))
		{
			this.stats = storage.LoadBinary(filename).Deserialize<StatsContainer>();
		}
		else
		{
			this.stats = new StatsContainer();
		}

		// The first entry matching both ids is reused. Otherwise a new zeroed entry is added, and
		// the list is created if the file had none.
		if (this.stats.Stats != null && this.stats.Stats.Any(it => it.ClusterId == clusterId && it.ClusterCharacterId == clusterCharacterId))
		{
			this.activeSessíon = this.stats.Stats.First(it => it.ClusterId == clusterId && it.ClusterCharacterId == clusterCharacterId);
		}
		else
		{
			this.activeSessíon = new Stats() {ClusterId = clusterId, ClusterCharacterId = clusterCharacterId};

			if (this.stats.Stats == null)
			{
				this.stats.Stats = new List<Stats>();
			}
			this.stats.Stats.Add(this.activeSessíon);
		}

		StartCoroutine(CoTrackSession());
	}

	private IEnumerator CoTrackSession()
	{
		var lastTime = Time.realtimeSinceStartup;

		while(UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null ||  UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null)
		{
			yield return null;
		}

		yield return new WaitForSeconds(InitialTrackSessionWaitTime);

		((Promise)DataServiceServers.Instance.GetServerByAppId(NewSession.Instance.ServerId)
			.Done(server =>
			{
				var isTutorial = server.Group == ClientConfig.Instance.TutorialServerGroup;
				UKMessenger.Broadcast("sessionstats.start", isTutorial);
			}))
			.Fail(()=>
			{
				UKMessenger.Broadcast("sessionstats.start", false);
			});

		while (true)
		{
			yield return new WaitForSeconds(60);

			// Only whole seconds are added, and lastTime advances by the same amount, so the
			// fraction carries over: 60.7 s elapsed adds 60 and leaves 0.7 for the next minute.
			var playtimeInSec = Mathf.FloorToInt(Time.realtimeSinceStartup - lastTime);
			lastTime += playtimeInSec;

			if (this.activeSessíon != null)
			{
				// Example: 3590 s plus 60 gives 3650, so startHour is 0, endHour is 1, and hour 1
				// is broadcast.
				var startHour = Mathf.FloorToInt(this.activeSessíon.PlaytimeInSec/3600.0f);
				this.activeSessíon.PlaytimeInSec += playtimeInSec;
				var endHour = Mathf.FloorToInt(this.activeSessíon.PlaytimeInSec/3600.0f);

				if (endHour > startHour)
				{
					log.InfoFormat("session stats hours {0}", endHour);

					UKMessenger.Broadcast("sessionstats.hours", endHour);
				}
			}
		}
	}

	private void StopSession()
	{
		if (this.activeSessíon != null)
		{
			// Nothing is saved, and no coroutines are stopped, when no session is active; knockout
			// counts reach the file only here.
			this.StopAllCoroutines();
			Storage.Instance.SaveBinary(filename, this.stats.Serialize());
		}

		this.activeSessíon = null;
	}
}
