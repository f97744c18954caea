/*
 * Resolves global entity names to integer ids through the in-game state service. It keeps one
 * promise per name in a cache that is emptied on every InGame entry and on the debug cache-clear
 * message.
 */
using TalGameCommon.Utils;
using Promises;
using System.Collections.Generic;
using TalGame.Common;
using PrilaRia;

public class DataServiceGlobalEntityIds : UKUnitySingletonManuallyCreated<DataServiceGlobalEntityIds> {
  /// <summary>
  /// Last successful id per name. Unlike the promise cache it is never cleared, so synchronous
  /// lookups can still see ids from earlier sessions.
  /// </summary>
  private Dictionary<string, int> lastFoundEntityId = new Dictionary<string, int>();
  private CachePromise<string, int> cacheNameEntityId = new CachePromise<string, int>(
    name => {
      Deferred<int> d = new Deferred<int>();
      if (Game.Instance == null) {
        d.Reject();
      }
      InGameState.Instance
        .DeferredSendGetEntityByGlobalName(Game.Instance, name)
        .Done((r) => {
          // A non-OK return code rejects without touching lastFoundEntityId.
          if (!r.Returns(ReturnCode.OK)) {
            d.Reject();
            return;
          }

          var t = r.Payload<int>();
          Instance.lastFoundEntityId[name] = t;
          d.Resolve(t);
        })
        .Fail(() => {
          d.Reject();
        });

      return d;
    }
  );

  private void Start() {
    UKMessenger.AddListener<GameState>("state.enter", gameObject, (gameState) => {
      if (gameState == GameState.InGame) {
        cacheNameEntityId.Clear();
      }
    });

    UKMessenger.AddListener("debug.clear_caches", gameObject, () => {
      cacheNameEntityId.Clear();
    });
  }

  public Promise<int> GetEntityId(string name) {
    return cacheNameEntityId.Get(name);
  }

  public int GetEntityIdSyncIfThere(string name) {
    int entityId = 0;
    lastFoundEntityId.TryGetValue(name, out entityId);
    // Returns 0 when the name has never resolved.
    return entityId;
  }
}
