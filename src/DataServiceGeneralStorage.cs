/*
 * Stores and loads serialized values by string key through the in-game state service, but only
 * once the session is in game and has a controlled body. Write and Read each first wait on
 * PromWaitForReady, a coroutine that polls every frame, then send the request and settle their own
 * deferred from its outcome.
 */
using UnityEngine;
using TalGameCommon.Data;
using Promises;
using PrilaRia;

public class DataServiceGeneralStorage : UKUnitySingletonManuallyCreated<DataServiceGeneralStorage> {
  /// <summary>
  /// Counts entries into the InGame state, so a wait started under one count is abandoned if the
  /// count changes.
  /// </summary>
  private int ingameStatesCounter = 0;

  private bool IsReady() {
    if (InGameState.Instance == null
      || Instance == null
      || LocalControlledManager.Instance == null
      || Game.Instance == null
      || Game.Instance.State != GameState.InGame
    ) return false;
    return LocalControlledManager.Instance.GetMainControlledBodyState() != null;
  }

  void Start() {
    UKMessenger.AddListener<GameState>("state.enter", gameObject, (gameState) => {
      if (gameState == GameState.InGame) {
        ingameStatesCounter++;
      }
    });
  }

  public Promise Write<T>(string key, T o) {
    Deferred d = new Deferred();
    PromWaitForReady()
      .Fail(() => { d.Reject(); })
      .Done(() => {
        InGameState.Instance
          .DeferredSendGeneralStorageSet(Game.Instance, key, TalGameCommon.Data.Data.Serialize(o))
          .Done((reponse) => {
            d.Resolve();
          })
          .Fail(() => { d.Reject(); });
      })
    ;
    return d;
  }

  private Promise PromWaitForReady() {
    int startCounter = ingameStatesCounter;
    var d = new Deferred();
    StartCoroutine(CoWaitFromReady(startCounter, d));
    return d;
  }

  private System.Collections.IEnumerator CoWaitFromReady(int currentIngameCounter, Deferred d) {
    while (!IsReady()) {
      // Another InGame entry happened while waiting, so the request belongs to an earlier session
      // and is rejected instead of being sent.
      if (currentIngameCounter != ingameStatesCounter) { d.Reject(); yield break; }
      yield return null;
    }
    d.Resolve();
  }

  public Promise<T> Read<T>(string key) {
    Deferred<T> d = new Deferred<T>();
    PromWaitForReady()
      .Fail(() => { d.Reject(); })
      .Done(() => {
        InGameState.Instance
          .DeferredSendGeneralStorageGet(Game.Instance, key)
          .Done((reponse) => {
            try {
              // Any exception while extracting or deserializing the payload rejects the read
              // instead of escaping the callback.
              d.Resolve(TalGameCommon.Data.Data.Deserialize<T>(reponse.Parameters[(byte) 127] as byte[]));
            } catch {
              d.Reject();
            }
          })
          .Fail(() => { d.Reject(); });
      })
    ;
    return d;
  }
}
