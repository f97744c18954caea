/*
 * Measures the round-trip ping to an IP and caches it per IP for RecheckTimeout. GetPing returns
 * the cached value, or -1 when none is cached. The loader handed to the cache starts CoPing as a
 * coroutine to fill the entry.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using TalGameCommon.Utils;

public class DataServicePing : UKUnitySingletonManuallyCreated<DataServicePing> {
  public class PingValue {
    public int Ping;
  }

  public int RecheckTimeout = 10;
  public  CacheTimedAsync<string, PingValue> _cache;

  public static string GetIp(string address) {
    if (address != null && address.Contains(":")) {
      // "host:5055" yields "host"; null or an address without a colon passes through unchanged.
      return address.Split(':')[0];
    }
    return address;
  }

  public int GetPing(string ip) {
    if (_cache == null) {
      _cache = new CacheTimedAsync<string, PingValue>((key, c) => {
        StartCoroutine(CoPing(key, c));
      }, RecheckTimeout);
    }

    var val = _cache.Get(ip);
    if (val == null) return -1;
    return val.Ping;
  }

  private IEnumerator CoPing(string ip, CacheTimedAsync<string, PingValue> c) {
    var p = new Ping(ip);
    var watch = Stopwatch.StartNew();
    var cantReachTimeoutInMs = 10000;
    while (!p.isDone && watch.ElapsedMilliseconds < cantReachTimeoutInMs) {
      yield return null;
    }

    // A ping still unfinished after ten seconds is stored as -1, the same value GetPing uses for
    // no result.
    if (watch.ElapsedMilliseconds >= cantReachTimeoutInMs) {
      c.Set(ip, new PingValue { Ping = -1 });
    } else {
      c.Set(ip, new PingValue { Ping = p.time });
    }

    p.DestroyPing();
  }
}
