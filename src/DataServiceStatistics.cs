/*
 * Serves leaderboard pages by name, caching each one through a timed promise cache whose loader is
 * FetchData. Start maps the four page names to API page indexes and to whether the player's own
 * row is looked up by entity uid or by clan id. It then waits for ClientConfig before creating the
 * API client, and until then RequestStatistics reports null. FetchData loads Count rows from
 * Offset, then adds the caller's own row when an id is available.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalGame.Common.Api;
using TalGameCommon.Data.Statistics;
using TalGameCommon.Utils;
using UnityEngine;

public class DataServiceStatistics : UKUnitySingletonManuallyCreated<DataServiceStatistics> {
  public int Count = 10;
  public int CacheTimeout = 10;
  public int Offset = 0;

  private ApiLeaderboard api;
  private CacheTimedPromise<string, StatisticsList> cache;

  private Dictionary<string, int> namePageMap = new Dictionary<string, int>();
  private Dictionary<string, bool> isUserPageMap = new Dictionary<string, bool>();

  /// <summary>
  /// Returns the main controlled entity uid for user pages, or the body's clan id otherwise. Any
  /// exception, such as a missing instance, gives 0, which skips the own-row lookup.
  /// </summary>
  long GetUniq(bool isUser) {
    try {
      return isUser
        ? LocalControlledManager.Instance.GetMainControlledEntityUid()
        : LocalControlled.Instance.GetBody().ClanId;
    } catch {
      return 0;
    }
  }

  IEnumerator Start() {
    cache = new CacheTimedPromise<string, StatisticsList>(FetchData, CacheTimeout);

    while (ClientConfig.Instance == null) yield return null;
    api = new ApiLeaderboard(ClientConfig.Instance.UrlApiLeaderboard);

    namePageMap["Respect"] = 1;
    namePageMap["Elegance"] = 2;
    namePageMap["Efficiency"] = 3;
    namePageMap["Respect (Solo)"] = 4;

    isUserPageMap["Respect"] = false;
    isUserPageMap["Elegance"] = false;
    isUserPageMap["Efficiency"] = false;
    isUserPageMap["Respect (Solo)"] = true;
  }

  Promises.Promise<StatisticsList> FetchData(string page) {
    Promises.Deferred<StatisticsList> d = new Promises.Deferred<StatisticsList>();
    int pageIdx;

    if (!namePageMap.TryGetValue(page, out pageIdx)) {
      UnityEngine.Debug.LogErrorFormat("missing page idx for {0}", page);
      d.Reject();
      return d;
    }

    bool isUser;
    isUserPageMap.TryGetValue(page, out isUser);

    api.GetListDesc(NewSession.Instance.ClusterId, pageIdx, Offset, Count)
      .Done(list => {
        var s = new StatisticsList {
          Entries = list
            .Select(it => new StatisticsListEntry {
              Id = 0, // at the moment we don't use the Id anyway ;)
              Rank = it.Position + 1,
              Score = (int)it.Number,
              Text = it.Name,
            })
            .ToList(),
          Self = null,
          UnixTimestampOfLastUpdate = TimeUtils.UnixTimestamp(),
        };

        var uniq = GetUniq(isUser);
        if (uniq > 0) {
          api.GetOne(NewSession.Instance.ClusterId, pageIdx, uniq)
            .Done(e => {
              s.Self = new StatisticsListEntry {
                Id = 0, // at the moment we don't use the Id anyway ;)
                Rank = e.Position + 1,
                Score = (int)e.Number,
                Text = e.Name,
              };
              d.Resolve(s);
            })
            .Fail(() => {
              // A failed own-row lookup still resolves the list, with Self left null.
              d.Resolve(s);
            })
          ;
        } else {
          d.Resolve(s);
        }
      })
      .Fail(() => { d.Reject(); })
    ;
    return d;
  }

  public void RequestStatistics(string page, GameObject go, System.Action<StatisticsList> result) {
    if (api == null) {
      // Before the API client exists, callers get null at once.
      result(null);
      return;
    }

    cache.Get(page)
      .Done((l) => {
        result(l);
      })
      .Fail(() => {
        result(null);
      })
    ;
  }
}
