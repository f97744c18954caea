/*
 * Fetches the server list from the server-list API through a timed promise cache under the single
 * key "servers", then turns it into ordered entries with ping and liveness. Start builds the API
 * client and the cache and fetches twice, a second apart. After that, every five seconds while not
 * in game, it asks DataServicePing for each server's ping so that later conversions find cached
 * values. GetServers and the lookups by cluster or app id all go through the same cache and
 * conversion, and each conversion also refreshes the app-id-to-name map.
 */
using System.Collections.Generic;
using System.Linq;
using Promises;
using TalGame.Common.Api;
using TalGameCommon.Utils;
using UnityEngine;

public class DataServiceServers : UKUnitySingletonManuallyCreated<DataServiceServers> {
  public struct Entry {
    public string Id;
    public string Name;
    public int Ping;
    public int Queue;
    public int Load;
    public string Address;
    public string AppId;
    public string PrimeTime;
    public string Group;
    public string ClusterId;
    public bool IsAlive;
  }

  private ApiServers apiServers;
  /// <summary>
  /// TimeoutServerInactive marks an entry as not alive and TimeoutServerDead drops it entirely,
  /// both compared with SinceLastHeartbeat. A server last heard from 200 seconds ago therefore
  /// stays listed but counts as dead.
  /// </summary>
  public int TimeoutRequest = 60;
  public int TimeoutServerInactive = 120;
  public int TimeoutServerDead = 60 * 60 * 12;
  private CacheTimedPromise<string, List<TalGame.Common.Api.ApiServersSync.Server>> cache;

  private Dictionary<string, string> serverAppIdNameMap = new Dictionary<string, string>();

  private System.Collections.IEnumerator Start() {
    UKMessenger.AddListener("debug.clear_caches", gameObject, () => {
      cache.Clear();
    });

    apiServers = new ApiServers(ClientConfig.Instance.ServerListUrl, null);
    cache = new CacheTimedPromise<string, List<TalGame.Common.Api.ApiServersSync.Server>>(
      key => apiServers.GetServers(),
      TimeoutRequest
    );

    // Each conversion requests pings, so repeating the call a second later can pick up pings that
    // finished in the meantime.
    GetServers(true, false);
    yield return new WaitForSeconds(1.0f);
    GetServers(true, false);

    while (true) {
      if (
        PrilaRia.Game.Instance == null
        || PrilaRia.Game.Instance.State != PrilaRia.GameState.InGame
      ) {
        cache.Get("servers")
          .Done((List<TalGame.Common.Api.ApiServersSync.Server> servers) => {
            if (servers != null) {
              foreach(var server in servers) {
                DataServicePing.Instance.GetPing(DataServicePing.GetIp(server.Address));
              }
            }
          })
        ;
      }

      yield return new WaitForSeconds(5.0f);
    }
  }

  List<Entry> ConvertAndExtendServers(List<TalGame.Common.Api.ApiServersSync.Server> l) {
    var list = l
      .Where(it => it.SinceLastHeartbeat < TimeoutServerDead) // only servers that were alive at least once in the last 12 hours
      .Select(it => new Entry {
        Id = it.Id,
        Name = it.Name,
        Address = it.Address,
        AppId = it.AppId,
        PrimeTime = it.PrimeTime,
        Queue = it.Queue,
        Load = it.Load,
        Group = it.Group,
        ClusterId = it.Cluster,
        Ping = DataServicePing.Instance.GetPing(DataServicePing.GetIp(it.Address)),
        IsAlive = it.SinceLastHeartbeat < TimeoutServerInactive,
      })
      .ToList()
    ;

    // build cache
    foreach (var server in l) {
      // The map covers every server in the response, including those filtered out as dead. A later
      // entry with the same AppId overwrites the earlier name.
      serverAppIdNameMap[server.AppId] = server.Name;
    }

    return list;
  }

  public Promise<List<Entry>> GetServersByCluster(string clusterId, bool includeDead, bool orderByLoad) {
    Deferred<List<Entry>> d = new Deferred<List<Entry>>();

    GetServers(includeDead, orderByLoad)
      .Done(l => {
        // Filtering after GetServers keeps its alive-first ordering within the cluster.
        d.Resolve(l.Where(it => it.ClusterId == clusterId).ToList());
      })
      .Fail(() => { d.Reject(); })
    ;

    return d;
  }

  /// <summary>
  /// With load ordering, load dominates and ping breaks ties, e.g. load 3 and ping 40 weigh 300040;
  /// unknown ping counts as 99999.
  /// </summary>
  int OrderWeight(Entry it, bool orderByLoad) {
    if (orderByLoad) return it.Load * 100000 + (it.Ping <= 0 ? 99999 : it.Ping);

    if (it.Ping > 0) return it.Ping;
    return 99999;
  }

  public Promise<List<Entry>> GetServers(bool includeDead, bool orderByLoad) {
    Deferred<List<Entry>> d = new Deferred<List<Entry>>();

    if (cache == null) {
      // Before Start has built the cache, requests are rejected rather than queued.
      d.Reject();
      return d;
    }

    cache.Get("servers")
      .Done((List<TalGame.Common.Api.ApiServersSync.Server> servers) => {
        if (servers == null) {
          d.Resolve(new List<DataServiceServers.Entry>());
          return;
        }

        var list = ConvertAndExtendServers(servers);

        // There are three groups, each sorted by OrderWeight: alive with no queue, alive with a
        // queue, then not alive. Without load ordering, entries with a ping of 0 or below weigh
        // 99999 and sort to the end of their group.
        var alive = list.Where(it => it.Queue <= 0 && it.IsAlive).OrderBy((it) => OrderWeight(it, orderByLoad));
        var aliveInQueue = list.Where(it => it.Queue > 0 && it.IsAlive).OrderBy((it) => OrderWeight(it, orderByLoad));
        var deadServers = list.Where(it => ! it.IsAlive).OrderBy((it) => OrderWeight(it, orderByLoad));

        if (includeDead) {
          // Union keeps the group order and yields an entry equal to an earlier one only once.
          d.Resolve(alive.Union(aliveInQueue).Union(deadServers).ToList());
          return;
        }

        d.Resolve(alive.Union(aliveInQueue).ToList());
      })
      .Fail(() => { d.Reject(); })
    ;

    return d;
  }

  public Promise<string> GetServerNameByAppId(string appId) {
    Deferred<string> d = new Deferred<string>();

    string serverName = appId;
    // A hit in the map filled by an earlier conversion resolves at once without fetching.
    if (appId != null && serverAppIdNameMap.TryGetValue(appId, out serverName)) {
      d.Resolve(serverName);
      return d;
    }

    GetServers(true, false)
      .Done((l) => {
        try {
          var matches = l.Where(it => it.AppId == appId);
          if (matches.Count() >= 1) {
            d.Resolve(matches.First().Name);
          } else {
            // An unknown app id resolves to the id itself rather than rejecting, and so does any
            // exception.
            d.Resolve(appId);
          }
        } catch {
          d.Resolve(appId);
        }
      })
      .Fail(() => { d.Reject(); })
    ;

    return d;
  }

  public Promise<Entry> GetServerByAppId(string appId) {
    Deferred<Entry> d = new Deferred<Entry>();
    GetServers(true, false)
      .Done((l) => {
        try {
          var matches = l.Where(it => it.AppId == appId);
          if (matches.Count() >= 1) {
            d.Resolve(matches.First());
          } else {
            // Unlike the name lookup, an app id with no match rejects.
            d.Reject();
          }
        } catch {
          d.Reject();
        }
      })
      .Fail(() => { d.Reject(); })
    ;

    return d;
  }
}
